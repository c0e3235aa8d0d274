/*
 * Drives the player's two hand-held magnets and the claw arms that carry them. Start spawns one
 * magnet per hand, parks it inactive and locks input until EquipClaws. Each frame, Update raycasts
 * from the screen centre for an InteractableObject. A click on a target goes to that object; a
 * click on nothing arms a short per-hand buffer that resolves into a throw (ThrowMagnet, then
 * ThrowSequence) or a recall (ReturnMagnet, then LerpToHand). The in-hand flags, the stored
 * coroutine handles, Magnet.IsBusy and the inspect flags together decide which of throw, recall,
 * skill spin or pole switch a hand may start.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PlayerMagnetController : MonoBehaviour
{
    [Header("Ссылки")]
    public GameObject LeftMagnetPrefab;
    public GameObject RightMagnetPrefab;
    public Transform LeftHand;
    public Transform RightHand;
    /// <summary>
    /// Update returns early while this reports IsHoldingItem, so carrying an item suspends every
    /// magnet and interaction input.
    /// </summary>
    public PickupController2 pickupController;

    [Header("Анимации Клешней")]
    public Animator leftArmAnimator;
    public Animator rightArmAnimator;
    public MagnetClawAnim leftClaw;
    public MagnetClawAnim rightClaw;

    /// <summary>
    /// Set on the first HandleMagnetPickupCatch for that side; only that first catch plays the
    /// inspect sequence.
    /// </summary>
    private bool hasInspectedLeft;
    private bool hasInspectedRight;

    /// <summary>
    /// Seconds left during which a missed click is remembered. With inputBufferDuration 0.2, a
    /// click made while the magnet is still spinning becomes a throw if the spin ends within 0.2 s.
    /// </summary>
    private float leftBufferTimer;
    private float rightBufferTimer;

    [Header("Дебаг")]
    public KeyCode debugGiveMagnetsKey = KeyCode.F1;
    public KeyCode debugChargeMagnetsKey = KeyCode.F2;

    [Header("Звуки Игрока")]
    public AudioSource playerAudioSource;
    public AudioClip throwSound;
    public AudioClip returnSound;
    public AudioClip skillCheckSuccessSound;
    public AudioClip switchPoleSound;
    public AudioClip equipClawSound;

    [Tooltip("Через сколько секунд после клика магнит реально вылетает")]
    public float throwDelay = 0.15f;

    [Header("Настройки")]
    public float ReturnTime = 0.3f;

    [Header("Ручное взаимодействие")]
    public float interactRange = 2.5f;

    [Tooltip("Смещение от центра при одновременном броске двух магнитов")]
    public float comboSpreadOffset = 0.5f;

    [Header("Визуал в руках")]
    public float inHandScale = 0.06f;

    [Header("Осмотр Магнита (Pickup)")]
    [Tooltip("Длина анимации Catch (чтобы заблокировать бросок и сбросить bool)")]
    public float catchAnimDuration = 0.5f;
    [Tooltip("Длина анимации Inspect (чтобы бросок был заблокирован пока мы смотрим)")]
    public float inspectDuration = 2f;

    [Header("Сдвиг при осмотре (Pivot)")]
    public Transform leftArmPivot;
    public Transform rightArmPivot;
    /// <summary>
    /// Set by InspectLockAndResetRoutine; while true they block buffered throws and recalls, the
    /// skill spin and pole switching for that hand.
    /// </summary>
    [HideInInspector] public bool isInspectingLeft;
    [HideInInspector] public bool isInspectingRight;

    [Tooltip("На сколько сдвинуть клешню при осмотре. Подбирай в инспекторе!")]
    public Vector3 leftInspectOffset = new Vector3(0.15f, 0f, 0.1f);
    public Vector3 rightInspectOffset = new Vector3(-0.15f, 0f, 0.1f);
    public float offsetDuration = 0.4f; // длительность выезда

    /// <summary>
    /// Captured once in Start; the inspect tween moves each pivot between this position and this
    /// position plus the inspect offset.
    /// </summary>
    private Vector3 leftPivotStartPos;
    private Vector3 rightPivotStartPos;

    [Header("Буфер ввода (Тайминги)")]
    [Tooltip("Сколько секунд игра 'помнит' клик")]
    public float inputBufferDuration = 0.2f;

    public ShoulderLaserPro shoulderLaser;

    public Camera PlayerCamera;
    /// <summary>
    /// Set by HideClawsForRespawn (also run from Start) and UnequipClaws, and cleared only by
    /// EquipClaws.
    /// </summary>
    public bool isInputLocked = false;
    public Magnet LeftMagnet => leftMagnet;
    public Magnet RightMagnet => rightMagnet;

    /// <summary>
    /// Instances spawned in Start and kept for the component's lifetime; each stays inactive until
    /// its side is unlocked.
    /// </summary>
    private Magnet leftMagnet;
    private Magnet rightMagnet;

    /// <summary>
    /// A non-null return handle means a recall flight is running; Update and X check it so a second
    /// recall is not started. A non-null spin handle blocks a second skill spin.
    /// </summary>
    private Coroutine leftReturnCoroutine;
    private Coroutine rightReturnCoroutine;
    private Coroutine leftSpinCoroutine;
    private Coroutine rightSpinCoroutine;
    private Coroutine leftThrowCoroutine;
    private Coroutine rightThrowCoroutine;

    /// <summary>
    /// The shown code only ever sets these to true, through UnlockSpecificMagnet.
    /// </summary>
    private bool hasLeftUnlocked = false;
    private bool hasRightUnlocked = false;

    /// <summary>
    /// ThrowSequence clears these at launch; LerpToHand and ResetMagnetsToHands set them back.
    /// </summary>
    private bool leftInHand = true;
    private bool rightInHand = true;

    public bool HasLeft => hasLeftUnlocked;
    public bool HasRight => hasRightUnlocked;

    /// <summary>
    /// Input remains locked after Start because HideClawsForRespawn runs last; EquipClaws must be
    /// called before any magnet input is accepted.
    /// </summary>
    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (leftArmPivot) leftPivotStartPos = leftArmPivot.localPosition;
        if (rightArmPivot) rightPivotStartPos = rightArmPivot.localPosition;

        InitMagnet(ref leftMagnet, LeftMagnetPrefab, LeftHand);
        InitMagnet(ref rightMagnet, RightMagnetPrefab, RightHand);

        HideClawsForRespawn();
    }

    /// <summary>
    /// Owner is assigned because LerpToHand reads magnet.Owner.inHandScale. The collider is
    /// disabled and the object deactivated so the carried magnet neither collides nor shows until
    /// its side is unlocked. Expects the prefab to carry a Magnet component.
    /// </summary>
    private void InitMagnet(ref Magnet magnet, GameObject prefab, Transform hand)
    {
        GameObject instance = Instantiate(prefab, hand.position, Quaternion.identity);
        magnet = instance.GetComponent<Magnet>();
        magnet.Owner = this;
        AttachMagnetToHand(magnet, hand);

        magnet.Deactivate();

        Collider col = instance.GetComponent<Collider>();
        if (col) col.enabled = false;

        instance.SetActive(false);
    }

    private void Update()
    {
        // With the game paused, the buffers do not count down either, so a pending click survives
        // the pause.
        if (Time.timeScale == 0f) return;
        if (pickupController != null && pickupController.IsHoldingItem) return;
        if (isInputLocked) return;

        // Буферы нажатий
        if (leftBufferTimer > 0) leftBufferTimer -= Time.deltaTime;
        if (rightBufferTimer > 0) rightBufferTimer -= Time.deltaTime;

        // Дебаг кнопки
        if (Input.GetKeyDown(debugGiveMagnetsKey)) DebugGiveMagnets();
        if (Input.GetKeyDown(debugChargeMagnetsKey)) DebugChargeMagnets();

        // --- Обнаружение интерактивных объектов ---
        InteractableObject targetObj = null;
        bool hasTarget = false;

        // Casts through the viewport centre, which matches the crosshair, and ignores trigger
        // colliders.
        Ray ray = PlayerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        if (Physics.Raycast(ray, out RaycastHit hit, interactRange, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            // 1. Берем объект СТРОГО с того коллайдера, в который ударил луч
            targetObj = hit.collider.GetComponent<InteractableObject>();

            // 2. Если по-прямому не нашли, смотрим родителя (для доксов)
            if (targetObj == null)
            {
                // A child collider with no InteractableObject still resolves to the nearest parent
                // that has one.
                targetObj = hit.collider.GetComponentInParent<InteractableObject>();
            }

            if (targetObj != null)
            {
                hasTarget = true;
            }
        }

        // --- ОСНОВНОЙ ИНПУТ И ФИКС ГЛОБАЛЬНОГО КЛИКА ---

        // Обработка клавиши взаимодействия F
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (hasTarget) targetObj.Interact();
        }

        // Левый клик мыши
        if (Input.GetMouseButtonDown(0))
        {
            // A hit never arms the buffer, so clicking an interactable object can never throw a
            // magnet. A miss arms it only for an unlocked hand.
            if (hasTarget)
            {
                targetObj.InteractLeft(); // Попали в предмет -> Дед стучит
            }
            else if (hasLeftUnlocked)
            {
                leftBufferTimer = inputBufferDuration; // Промазали -> магнит
            }
        }

        // Правый клик мыши
        if (Input.GetMouseButtonDown(1))
        {
            if (hasTarget)
            {
                targetObj.InteractRight(); // Попали в предмет -> Дед стучит
            }
            else if (hasRightUnlocked)
            {
                rightBufferTimer = inputBufferDuration; // Промазали -> магнит
            }
        }

        // ОЖИДАНИЕ ВЫЛЕТА (Буфер)
        if (leftBufferTimer > 0)
        {
            // The same button both throws and recalls. A magnet that is in hand and idle is
            // thrown; a magnet that is out, not already returning and not IsLocked is recalled. If
            // neither holds, the buffer keeps counting down and simply expires.
            if (leftInHand && !leftMagnet.IsBusy && !isInspectingLeft)
            {
                leftBufferTimer = 0;
                ThrowMagnet(leftMagnet, LeftHand, ref leftReturnCoroutine, ref leftSpinCoroutine);
            }
            else if (!leftInHand && leftReturnCoroutine == null && !leftMagnet.IsLocked && !isInspectingLeft)
            {
                // Если в буфере вылет, а магнит уже фактически зацепился — возвращаем
                leftBufferTimer = 0;
                ReturnMagnet(leftMagnet, LeftHand, ref leftReturnCoroutine);
            }
        }

        if (rightBufferTimer > 0)
        {
            // Right-hand mirror of the left buffer resolution above.
            if (rightInHand && !rightMagnet.IsBusy && !isInspectingRight)
            {
                rightBufferTimer = 0;
                ThrowMagnet(rightMagnet, RightHand, ref rightReturnCoroutine, ref rightSpinCoroutine);
            }
            else if (!rightInHand && rightReturnCoroutine == null && !rightMagnet.IsLocked && !isInspectingRight)
            {
                rightBufferTimer = 0;
                ReturnMagnet(rightMagnet, RightHand, ref rightReturnCoroutine);
            }
        }

        // --- ВОЗВРАТ МАГНИТОВ ---
        if (Input.GetKeyDown(KeyCode.X))
        {
            // X recalls each unlocked magnet independently; a magnet that is IsLocked or already
            // flying back is left alone.
            if (hasLeftUnlocked && !leftInHand && leftReturnCoroutine == null && !leftMagnet.IsLocked)
                ReturnMagnet(leftMagnet, LeftHand, ref leftReturnCoroutine);

            if (hasRightUnlocked && !rightInHand && rightReturnCoroutine == null && !rightMagnet.IsLocked)
                ReturnMagnet(rightMagnet, RightHand, ref rightReturnCoroutine);
        }

        // --- ЛОГИКА СКИЛЛ-ЧЕКА ---
        if (Input.GetKeyDown(KeyCode.CapsLock))
        {
            // Only a magnet that is in hand, idle, not already spinning and not being inspected
            // starts a skill spin; both hands can start on the same press.
            if (hasLeftUnlocked && leftInHand && !leftMagnet.IsBusy && leftSpinCoroutine == null && !isInspectingLeft)
            {
                leftSpinCoroutine = StartCoroutine(ChaoticSkillSpin(leftMagnet, true));
            }
            if (hasRightUnlocked && rightInHand && !rightMagnet.IsBusy && rightSpinCoroutine == null && !isInspectingRight)
            {
                rightSpinCoroutine = StartCoroutine(ChaoticSkillSpin(rightMagnet, false));
            }
        }

        // --- ПЕРЕКЛЮЧЕНИЕ ПОЛЮСА ---
        if (hasLeftUnlocked && Input.GetKeyDown(KeyCode.Q) && !isInspectingLeft)
        {
            // No in-hand check is made here, so the pole also switches on a magnet that is out of
            // the hand.
            leftMagnet.SwitchPole();
            if (playerAudioSource && switchPoleSound) playerAudioSource.PlayOneShot(switchPoleSound);
        }
        if (hasRightUnlocked && Input.GetKeyDown(KeyCode.E) && !isInspectingRight)
        {
            rightMagnet.SwitchPole();
            if (playerAudioSource && switchPoleSound) playerAudioSource.PlayOneShot(switchPoleSound);
        }
    }

    /// <summary>
    /// Unlocks left first, then right; returns false once both are already unlocked.
    /// </summary>
    public bool EquipNextMagnet()
    {
        if (!hasLeftUnlocked)
        {
            UnlockSpecificMagnet(true);
            return true;
        }
        else if (!hasRightUnlocked)
        {
            UnlockSpecificMagnet(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Repeated calls for an already unlocked side do nothing, so callers may invoke it freely.
    /// </summary>
    public void UnlockSpecificMagnet(bool isLeft)
    {
        if (isLeft && !hasLeftUnlocked)
        {
            hasLeftUnlocked = true;
            leftMagnet.gameObject.SetActive(true);
            if (leftClaw != null) leftClaw.CloseClaw();
        }
        else if (!isLeft && !hasRightUnlocked)
        {
            hasRightUnlocked = true;
            rightMagnet.gameObject.SetActive(true);
            if (rightClaw != null) rightClaw.CloseClaw();
        }
    }

    /// <summary>
    /// Cancelling a running spin restores the identity local rotation and clears IsBusy before the
    /// new throw sets it again. Any pending recall is stopped so it cannot pull the magnet back
    /// mid-throw.
    /// </summary>
    private void ThrowMagnet(Magnet magnet, Transform hand, ref Coroutine returnCoroutine, ref Coroutine spinCoroutine)
    {
        // Очищаем таймеры
        if (spinCoroutine != null)
        {
            StopCoroutine(spinCoroutine);
            magnet.transform.localRotation = Quaternion.identity;
            magnet.IsBusy = false;
            spinCoroutine = null;
        }

        if (returnCoroutine != null)
        {
            StopCoroutine(returnCoroutine);
            returnCoroutine = null;
        }

        // The side is decided by reference comparison with leftMagnet; the handle is kept so
        // ResetMagnetsToHands can cancel a throw still in its delay.
        Coroutine throwCoroutine = StartCoroutine(ThrowSequence(magnet, magnet == leftMagnet));
        if (magnet == leftMagnet) leftThrowCoroutine = throwCoroutine; else rightThrowCoroutine = throwCoroutine;
    }

    private IEnumerator ThrowSequence(Magnet magnet, bool isLeft)
    {
        // Marked busy at once, so during throwDelay the magnet stays in hand but no buffered click
        // or skill spin can act on it.
        magnet.IsBusy = true;

        // --- 1. ПРИЦЕЛИВАНИЕ ---
        Transform hitTransform = null;
        // The aim point is stored in the hit object's local space and passed together with that
        // transform, so it is expressed relative to the object rather than the world.
        Vector3 localHitOffset = Vector3.zero;
        Vector3 fallbackWorldPoint = Vector3.zero;

        // Берем точку прицела
        if (shoulderLaser != null && shoulderLaser.crosshairSprite != null)
            fallbackWorldPoint = shoulderLaser.crosshairSprite.position;
        else
            fallbackWorldPoint = PlayerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).GetPoint(100f);

        // Запоминаем объект под прицелом и точку относительно него
        if (Physics.Raycast(PlayerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)), out RaycastHit aimHit, 100f))
        {
            hitTransform = aimHit.transform;
            // Without the crosshair the aim point is the hit itself, not the ray's far end.
            if (shoulderLaser == null || shoulderLaser.crosshairSprite == null) fallbackWorldPoint = aimHit.point;
            // Computed from whichever aim point was finally chosen, either the crosshair sprite or
            // the raw hit point.
            localHitOffset = hitTransform.InverseTransformPoint(fallbackWorldPoint);
        }

        // ФИКС ДОКСОВ: Если другой магнит уже летит — заставляем второй магнит целиться слегка в другую сторону
        if ((isLeft && rightMagnet != null && rightMagnet.IsBusy) || (!isLeft && leftMagnet != null && leftMagnet.IsBusy))
        {
            // With comboSpreadOffset 0.5, throwing left while the right magnet is busy moves the
            // aim 0.5 units to the camera's left. The local offset is recomputed so both
            // representations stay consistent.
            Vector3 offsetDir = PlayerCamera.transform.right * (isLeft ? -comboSpreadOffset : comboSpreadOffset);
            fallbackWorldPoint += offsetDir; // Сдвигаем точку в сторону
            if (hitTransform != null) localHitOffset = hitTransform.InverseTransformPoint(fallbackWorldPoint);
        }

        // --- 2. ПЛАВНОЕ ОТКРЫТИЕ КЛЕШНИ ---
        if (isLeft)
        {
            if (leftArmAnimator)
            {
                // Pending Return or Catch triggers are cleared so they cannot fire after the
                // throw; Play restarts the Throw state from time 0.
                leftArmAnimator.ResetTrigger("Return");
                leftArmAnimator.ResetTrigger("Catch");
                leftArmAnimator.Play("Throw", 0, 0f);
            }
            if (leftClaw != null) leftClaw.OpenClaw();
        }
        else
        {
            if (rightArmAnimator)
            {
                rightArmAnimator.ResetTrigger("Return");
                rightArmAnimator.ResetTrigger("Catch");
                rightArmAnimator.Play("Throw", 0, 0f);
            }
            if (rightClaw != null) rightClaw.OpenClaw();
        }

        // --- 3. ЗАДЕРЖКА ВЫСТРЕЛА (Магнит остается в руке и уменьшается вместе с ней) ---
        yield return new WaitForSeconds(throwDelay);

        // --- 4. ВЫСТРЕЛ ---
        Collider col = magnet.GetComponent<Collider>();
        // The collider is switched on only at launch, so the magnet does not collide while it is
        // held during the delay.
        if (col) col.enabled = true;

        // Передаем выбранный позиционный хит для ReturnTrigger
        magnet.LaunchToTarget(hitTransform, localHitOffset, fallbackWorldPoint, isLeft);

        // The hand counts as empty only after launch; Update therefore recalls it only once it has
        // actually flown.
        if (isLeft) leftInHand = false; else rightInHand = false;

        if (playerAudioSource && throwSound) playerAudioSource.PlayOneShot(throwSound);
    }

    /// <summary>
    /// Order matters here: physics is stopped and the magnet detached and deactivated before
    /// LerpToHand starts. The coroutine handle is written back through the ref so Update can see a
    /// recall is in progress.
    /// </summary>
    private void ReturnMagnet(Magnet magnet, Transform hand, ref Coroutine returnCoroutine)
    {
        // Включаем анимации отдачи
        if (magnet == leftMagnet && leftArmAnimator)
        {
            leftArmAnimator.ResetTrigger("Throw");
            leftArmAnimator.ResetTrigger("Catch");
            leftArmAnimator.Play("Idle", 0, 0f);
            leftArmAnimator.SetTrigger("Return");
        }
        else if (magnet == rightMagnet && rightArmAnimator)
        {
            rightArmAnimator.ResetTrigger("Throw");
            rightArmAnimator.ResetTrigger("Catch");
            rightArmAnimator.Play("Idle", 0, 0f);
            rightArmAnimator.SetTrigger("Return");
        }

        // Очищаем слот при его притягивании
        var slots = FindObjectsOfType<MagnetSlot>();
        foreach (var slot in slots)
        {
            if (slot.InsertedMagnet == magnet)
            {
                slot.ClearSlot();
                break;
            }
        }

        SquashedFlag squashed = magnet.GetComponent<SquashedFlag>();
        if (squashed != null)
        {
            Destroy(squashed);
        }

        // ЗВУК: Возвращение магнита в руку
        if (playerAudioSource && returnSound) playerAudioSource.PlayOneShot(returnSound);

        // Zeroing the velocity and making the body kinematic keeps physics from fighting the
        // scripted flight.
        if (magnet.RigidBody)
        {
            magnet.RigidBody.linearVelocity = Vector3.zero;
            magnet.RigidBody.angularVelocity = Vector3.zero;
            magnet.RigidBody.isKinematic = true;
        }

        magnet.Detach();

        // Прячем визуал и тушим звук РОВНО в момент возврата
        magnet.HideVFXFadeOut();
        magnet.Deactivate();

        Collider col = magnet.GetComponent<Collider>();
        if (col) col.enabled = false;

        returnCoroutine = StartCoroutine(LerpToHand(magnet.transform, hand, magnet, col));
    }

    /// <summary>
    /// Flies the magnet to the hand's current position over ReturnTime while spinning it, shrinking
    /// it and tuning its flight sound, then reattaches it. It also restores the in-hand state that
    /// Update relies on.
    /// </summary>
    private IEnumerator LerpToHand(Transform magnetTrans, Transform hand, Magnet magnet, Collider col)
    {
        magnet.IsBusy = true;

        Vector3 startPos = magnetTrans.position;

        // Эффект чуть "скручивает" полет по пути обратно (случайная ось вращения на время полета)
        Vector3 spinAxis = Random.onUnitSphere;

        // --- Срезание звука быстрым сдвигом Minimum Distance ---
        float startMinDist = 0f, startMaxDist = 0f;
        float targetMinDist = 0f, targetMaxDist = 0f;

        if (magnet.flightAudioSource != null)
        {
            // Example: if idleMinDistance is 1 and flightMinDistance is 5, a magnet 20 units away
            // gets 20 × 0.3 = 6, clamped to 5; a magnet 10 units away gets 3.
            startMinDist = magnet.flightAudioSource.minDistance;
            startMaxDist = magnet.flightAudioSource.maxDistance;

            // Замеряем дистанцию до руки. Чем ближе магнит, тем меньше радиус срезается!
            float distToHand = Vector3.Distance(startPos, hand.position);

            // Зажимаем: минимальный радиус = 30% от дистанции, но НЕ больше длины полета!
            targetMinDist = Mathf.Clamp(distToHand * 0.3f, magnet.idleMinDistance, magnet.flightMinDistance);
            targetMaxDist = magnet.flightMaxDistance;

            if (!magnet.flightAudioSource.isPlaying)
                magnet.flightAudioSource.Play();

            // --- ИДЕАЛЬНЫЙ ШУМ И ПИТЧ ---
            // Теперь возврат звучит достаточно контрастно: от 0.9 до 1.2
            magnet.flightAudioSource.pitch = Random.Range(0.9f, 1.2f);
        }

        // Timer overshoot can push the last progress value slightly past 1; the AttachMagnetToHand
        // call after the loop snaps to the exact pose regardless.
        float timer = 0f;
        while (timer < ReturnTime)
        {
            timer += Time.deltaTime;
            float progress = timer / ReturnTime;

            // --- 1. Полет, поворот и уменьшение в руке (Плавный Easing) ---
            // Используем Синус для абсолютно мягкого старта и финиша полета
            float smoothMove = Mathf.Sin(progress * Mathf.PI * 0.5f);

            // This is a sine ease-out: at half the time, smoothMove ≈ 0.707, so about 71% of the
            // distance is covered. hand.position is read every frame, so a moving player is
            // tracked.
            magnetTrans.position = Vector3.Lerp(startPos, hand.position, smoothMove);
            magnetTrans.localScale = Vector3.Lerp(Vector3.one * 0.5f, Vector3.one * magnet.Owner.inHandScale, smoothMove);

            // --- 2. МОЛНИЕНОСНЫЙ ДОВОРОТ В РУКЕ ---
            if (progress < 0.85f)
            {
                // Большую часть пути крутится в случайную сторону
                magnetTrans.Rotate(spinAxis, 1000f * Time.deltaTime);
            }
            else
            {
                // Последние 15% времени АГРЕССИВНО доворачиваем до идеального угла.
                float alignProgress = (progress - 0.85f) / 0.15f;
                // Each frame lerps from the already rotated pose, so alignment converges faster
                // than linear. At progress 0.925, alignProgress is 0.5.
                magnetTrans.rotation = Quaternion.Lerp(magnetTrans.rotation, hand.rotation, alignProgress);
            }

            // --- 3. Срезание звука внутри цикла ---
            if (magnet.flightAudioSource != null)
            {
                // 1. Плавно меняем дистанции за первые 20% пути (малиновый звон)
                if (progress < 0.2f)
                {
                    // Over the first 20% of the flight the distances blend toward their targets;
                    // at progress 0.1 they are halfway.
                    magnet.flightAudioSource.minDistance = Mathf.Lerp(startMinDist, targetMinDist, progress / 0.2f);
                    magnet.flightAudioSource.maxDistance = Mathf.Lerp(startMaxDist, targetMaxDist, progress / 0.2f);
                }
                // 2. Жестко замораживаем дистанции после 20% пути
                else
                {
                    magnet.flightAudioSource.minDistance = targetMinDist;
                    magnet.flightAudioSource.maxDistance = targetMaxDist;
                }

                // В самом конце, когда юла почти влетела в руку (последние 15% времени) — плавно спадаем до 0.
                if (progress > 0.85f)
                {
                    // At progress 0.925 the fade is 0.5, so the volume is half of flightVolume; it
                    // reaches 0 at the end.
                    float fade = (progress - 0.85f) / 0.15f;
                    magnet.flightAudioSource.volume = Mathf.Lerp(magnet.flightVolume, 0f, fade);
                }
                else
                {
                    magnet.flightAudioSource.volume = magnet.flightVolume;
                }
            }

            yield return null;
        }

        // Snapping to the hand, disabling the collider and making the body kinematic put the
        // magnet back in its carried state before IsBusy is cleared and the hand is marked full.
        AttachMagnetToHand(magnet, hand);

        if (col) col.enabled = false;
        if (magnet.RigidBody) magnet.RigidBody.isKinematic = true;

        if (magnet.flightAudioSource != null)
        {
            magnet.flightAudioSource.volume = 0f;
            magnet.flightAudioSource.Stop();
        }

        magnet.IsBusy = false;

        if (magnet == leftMagnet)
        {
            if (leftArmAnimator) leftArmAnimator.SetTrigger("Catch");
            leftInHand = true;
            leftReturnCoroutine = null;
            if (leftClaw != null) leftClaw.CloseClaw(); // Закрыли клешню
        }
        else
        {
            if (rightArmAnimator) rightArmAnimator.SetTrigger("Catch");
            rightInHand = true;
            rightReturnCoroutine = null;
            if (rightClaw != null) rightClaw.CloseClaw();
        }

        if (magnet == leftMagnet) { leftInHand = true; leftReturnCoroutine = null; }
        else { rightInHand = true; rightReturnCoroutine = null; }
    }

    // --- СКИЛЛ-ЧЕК С ОДИНОЧНЫМ КЛИКОМ ---
    private IEnumerator ChaoticSkillSpin(Magnet magnet, bool isLeft)
    {
        // Detaches the magnet and keeps it on the hand's position while it spins at 1500°/s for
        // 0.5 s. Each CapsLock press after the first 30% of the window (0.15 s) restarts the timer
        // with a new axis; without a press the spin ends, blends back to the hand's rotation over
        // 0.15 s and reattaches.
        magnet.IsBusy = true;
        Transform t = magnet.transform;
        Transform hand = t.parent;

        t.parent = null;
        // With no parent, localScale is the world scale, so the spinning magnet keeps its in-hand
        // size.
        t.localScale = Vector3.one * inHandScale;

        Vector3 currentAxis = Random.onUnitSphere;

        float duration = 0.5f;
        float timer = 0f;

        while (true)
        {
            // The position is set before the exit check so the final frame still follows the hand.
            t.position = hand.position;

            if (timer >= duration)
            {
                break;
            }

            timer += Time.deltaTime;
            t.Rotate(currentAxis, 1500f * Time.deltaTime);

            // The 30% threshold keeps the press that started the spin from counting as a success
            // on its first frame. Update's spinCoroutine check stops that same press from starting
            // a second spin.
            if (timer > duration * 0.3f && Input.GetKeyDown(KeyCode.CapsLock))
            {
                timer = 0f;
                currentAxis = Random.onUnitSphere;
                // ЗВУК: Успешный батч (успел в полоске клика)
                if (playerAudioSource && skillCheckSuccessSound) playerAudioSource.PlayOneShot(skillCheckSuccessSound);
            }

            yield return null;
        }

        // --- ПЛАВНЫЙ ВОЗВРАТ В РУКУ ---
        float recoveryDuration = 0.15f;
        float recoveryTimer = 0f;
        // The rotation is frozen at the moment the spin ends and blended linearly toward the hand
        // over recoveryDuration.
        Quaternion endRot = t.rotation;

        while (recoveryTimer < recoveryDuration)
        {
            recoveryTimer += Time.deltaTime;
            t.position = hand.position;
            t.rotation = Quaternion.Lerp(endRot, hand.rotation, recoveryTimer / recoveryDuration);
            yield return null;
        }

        AttachMagnetToHand(magnet, hand);
        magnet.IsBusy = false;

        if (isLeft) leftSpinCoroutine = null; else rightSpinCoroutine = null;
    }

    /// <summary>
    /// The return coroutines are stopped first so a running LerpToHand cannot reparent the magnet
    /// after this reset, and the throw coroutines so a pending throw cannot launch it.
    /// </summary>
    public void ResetMagnetsToHands()
    {
        if (leftThrowCoroutine != null) StopCoroutine(leftThrowCoroutine);
        if (rightThrowCoroutine != null) StopCoroutine(rightThrowCoroutine);
        if (leftReturnCoroutine != null) StopCoroutine(leftReturnCoroutine);
        if (rightReturnCoroutine != null) StopCoroutine(rightReturnCoroutine);

        // Each magnet's ForceReset runs before it is reparented to its hand.
        if (leftMagnet != null) leftMagnet.ForceReset(); // Вырубаем физику
        if (rightMagnet != null) rightMagnet.ForceReset(); // Вырубаем физику

        ResetSingleMagnet(leftMagnet, LeftHand);
        ResetSingleMagnet(rightMagnet, RightHand);

        // Both hands are marked full and the recall handles cleared, so Update treats both magnets
        // as ready to throw.
        leftInHand = true;
        rightInHand = true;
        leftReturnCoroutine = null;
        rightReturnCoroutine = null;
    }

    /// <summary>
    /// A null magnet is ignored. Removing SquashedFlag, reattaching, making the body kinematic,
    /// disabling the collider and clearing IsBusy return the magnet to its carried state.
    /// </summary>
    private void ResetSingleMagnet(Magnet magnet, Transform hand)
    {
        if (magnet == null) return;

        // ПОЛНОСТЬЮ ОЧИЩАЕМ СКВОШ-ФЛАГИ У МАГНИТА ПРИ ПЕРЕЗАХОДЕ!
        SquashedFlag squashed = magnet.GetComponent<SquashedFlag>();
        if (squashed != null)
        {
            Destroy(squashed);
        }

        AttachMagnetToHand(magnet, hand);
        if (magnet.RigidBody) magnet.RigidBody.isKinematic = true;
        Collider col = magnet.GetComponent<Collider>();
        if (col) col.enabled = false;

        magnet.IsBusy = false; // Разбанили
    }

    /// <summary>
    /// Entry point for other components: recalls the given magnet only if it is one of this
    /// controller's, out of hand and not IsLocked; any other magnet is ignored.
    /// </summary>
    public void ForceReturnMagnet(Magnet magnet)
    {
        if (magnet == leftMagnet && !leftInHand && !leftMagnet.IsLocked)
            ReturnMagnet(leftMagnet, LeftHand, ref leftReturnCoroutine);
        else if (magnet == rightMagnet && !rightInHand && !rightMagnet.IsLocked)
            ReturnMagnet(rightMagnet, RightHand, ref rightReturnCoroutine);
    }

    /// <summary>
    /// Zeroes the local position and rotation and divides out the hand's world scale so the
    /// magnet's world size equals inHandScale. Expects a non-zero hand scale on every axis.
    /// </summary>
    private void AttachMagnetToHand(Magnet magnet, Transform hand)
    {
        Transform t = magnet.transform;
        t.parent = hand;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity; // Ось Y всегда идеально параллельна Y руки
                                               // Коррекция масштаба: компенсируем масштаб родителя
        t.localScale = new Vector3(
            inHandScale / hand.lossyScale.x,
            inHandScale / hand.lossyScale.y,
            inHandScale / hand.lossyScale.z
        );
    }

    /// <summary>
    /// Also locks input, so no throw or interaction is possible until EquipClaws.
    /// </summary>
    public void HideClawsForRespawn()
    {
        isInputLocked = true;
        if (leftArmAnimator) leftArmAnimator.Play("Hidden", 0, 0f);
        if (rightArmAnimator) rightArmAnimator.Play("Hidden", 0, 0f);
    }

    /// <summary>
    /// Claws are closed only for sides already unlocked; a locked side keeps its current pose.
    /// </summary>
    public void EquipClaws()
    {
        isInputLocked = false; 

        // ЗВУК: Клешни выезжают (Пожарное депо)
        if (playerAudioSource && equipClawSound) playerAudioSource.PlayOneShot(equipClawSound);

        if (leftArmAnimator) leftArmAnimator.SetTrigger("Equip");
        if (rightArmAnimator) rightArmAnimator.SetTrigger("Equip");

        if (HasLeft && leftClaw != null) leftClaw.CloseClaw();
        if (HasRight && rightClaw != null) rightClaw.CloseClaw();
    }

    /// <summary>
    /// With both animators present, each side has a 50% chance. Otherwise whichever animator exists
    /// is used, and nothing plays if neither does. Pending triggers are cleared so they cannot fire
    /// after the Interact state.
    /// </summary>
    public void PlayRandomInteractAnimation()
    {
        Animator anim = null;
        MagnetClawAnim clawAnim = null;

        if (leftArmAnimator != null && rightArmAnimator != null)
        {
            bool isLeft = Random.value < 0.5f;
            anim = isLeft ? leftArmAnimator : rightArmAnimator;
            clawAnim = isLeft ? leftClaw : rightClaw;
        }
        else if (leftArmAnimator != null) { anim = leftArmAnimator; clawAnim = leftClaw; }
        else if (rightArmAnimator != null) { anim = rightArmAnimator; clawAnim = rightClaw; }

        if (anim != null)
        {
            anim.ResetTrigger("Throw"); anim.ResetTrigger("Return");
            anim.ResetTrigger("Catch"); anim.ResetTrigger("Climb");
            anim.Play("Interact", 0, 0f);

            // ЗВУК: Звон за кадром при нажатии F (использует специфичный звук выбивания)
            if (clawAnim != null) clawAnim.PlayInteractSound();
        }
    }

    /// <summary>
    /// Sets the trigger on every assigned animator; nothing else changes.
    /// </summary>
    public void PlayLedgeClimbAnimation()
    {
        if (leftArmAnimator) leftArmAnimator.SetTrigger("Climb");
        if (rightArmAnimator) rightArmAnimator.SetTrigger("Climb");
    }

    /// <summary>
    /// Unlocks whichever sides are still locked, going through the normal unlock path.
    /// </summary>
    public void DebugGiveMagnets()
    {
        if (!hasLeftUnlocked) UnlockSpecificMagnet(true);
        if (!hasRightUnlocked) UnlockSpecificMagnet(false);
        Debug.Log("[DEBUG] Магниты получены!");
    }

    /// <summary>
    /// Only unlocked magnets are charged.
    /// </summary>
    public void DebugChargeMagnets()
    {
        if (hasLeftUnlocked && leftMagnet != null) leftMagnet.isCharged = true;
        if (hasRightUnlocked && rightMagnet != null) rightMagnet.isCharged = true;
        Debug.Log("[DEBUG] Магниты заряжены!");
    }

    /// <summary>
    /// The hand is always unlocked. Only the first catch per side sets DoInspect and starts the
    /// timed inspect lock; later catches play Catch with DoInspect off.
    /// </summary>
    public void HandleMagnetPickupCatch(bool isLeft)
    {
        Animator anim = isLeft ? leftArmAnimator : rightArmAnimator;
        Magnet magnet = isLeft ? leftMagnet : rightMagnet;

        bool wasInspected = isLeft ? hasInspectedLeft : hasInspectedRight;
        if (isLeft) hasInspectedLeft = true; else hasInspectedRight = true;

        // РАЗБЛОКИРУЕМ РУКУ ВСЕГДА (даже если авто-трясется для осмотра)
        UnlockSpecificMagnet(isLeft);

        if (anim != null)
        {
            if (!wasInspected)
            {
                anim.SetBool("DoInspect", true);
                anim.SetTrigger("Catch");

                float lockDuration = catchAnimDuration + inspectDuration;
                StartCoroutine(InspectLockAndResetRoutine(magnet, anim, lockDuration, isLeft));
            }
            else
            {
                anim.SetBool("DoInspect", false);
                anim.SetTrigger("Catch");
            }
        }
    }

    /// <summary>
    /// Timeline with catchAnimDuration 0.5 and inspectDuration 2: the pivot tweens out over
    /// offsetDuration, DoInspect turns off at 0.6 s, and at 2.5 s the tween back starts. The flags
    /// clear immediately, without waiting for the tween to finish.
    /// </summary>
    private IEnumerator InspectLockAndResetRoutine(Magnet magnet, Animator anim, float totalDuration, bool isLeft)
    {
        magnet.IsBusy = true;
        if (isLeft) isInspectingLeft = true; else isInspectingRight = true;

        Transform pivot = isLeft ? leftArmPivot : rightArmPivot;
        Vector3 startPos = isLeft ? leftPivotStartPos : rightPivotStartPos;
        Vector3 offset = isLeft ? leftInspectOffset : rightInspectOffset;

        // 1. Выезжаем вперед к камере для осмотра
        if (pivot != null) pivot.DOLocalMove(startPos + offset, offsetDuration).SetEase(Ease.InOutSine);

        // Ждем, пока анимация хвата завершится
        yield return new WaitForSeconds(catchAnimDuration + 0.1f);

        // ВЫКЛЮЧАЕМ ДВИЖЕНИЕ АНИМАТОРА
        if (anim != null) anim.SetBool("DoInspect", false);

        // This equals inspectDuration − 0.1. If inspectDuration is under 0.1, the wait is
        // non-positive and ends almost at once.
        yield return new WaitForSeconds(totalDuration - catchAnimDuration - 0.1f);

        // 2. Съезжаем обратно в руку
        if (pivot != null) pivot.DOLocalMove(startPos, offsetDuration).SetEase(Ease.InOutSine);

        magnet.IsBusy = false;
        if (isLeft) isInspectingLeft = false; else isInspectingRight = false;
    }

    /// <summary>
    /// Plays only on the left side; used when a left click hits an interactable object.
    /// </summary>
    public void PlayLeftInteractAnimation()
    {
        if (leftArmAnimator)
        {
            leftArmAnimator.ResetTrigger("Throw"); leftArmAnimator.ResetTrigger("Return");
            leftArmAnimator.ResetTrigger("Catch"); leftArmAnimator.ResetTrigger("Climb");
            leftArmAnimator.Play("Interact", 0, 0f);
        }
        if (leftClaw != null) leftClaw.PlayInteractSound(); // Отдельный звук левой клешни
    }

    /// <summary>
    /// Right-hand counterpart, used for right clicks on an interactable object.
    /// </summary>
    public void PlayRightInteractAnimation()
    {
        if (rightArmAnimator)
        {
            rightArmAnimator.ResetTrigger("Throw"); rightArmAnimator.ResetTrigger("Return");
            rightArmAnimator.ResetTrigger("Catch"); rightArmAnimator.ResetTrigger("Climb");
            rightArmAnimator.Play("Interact", 0, 0f);
        }
        if (rightClaw != null) rightClaw.PlayInteractSound(); // Отдельный звук правой клешни
    }

    /// <summary>
    /// Input is locked and the magnets are pulled back before the Unequip trigger. Stale Throw,
    /// Return and Catch triggers are cleared so they cannot fire after it.
    /// </summary>
    public void UnequipClaws()
    {
        isInputLocked = true;
        ResetMagnetsToHands(); // Возвращаем в руки, если они болтались

        if (leftArmAnimator) { leftArmAnimator.ResetTrigger("Throw"); leftArmAnimator.ResetTrigger("Return"); leftArmAnimator.ResetTrigger("Catch"); leftArmAnimator.SetTrigger("Unequip"); }
        if (rightArmAnimator) { rightArmAnimator.ResetTrigger("Throw"); rightArmAnimator.ResetTrigger("Return"); rightArmAnimator.ResetTrigger("Catch"); rightArmAnimator.SetTrigger("Unequip"); }
    }
}
