/*
 * Runs the player's wake-up and death cinematics. It holds movement and look control, closes UI
 * eyelid images and darkens post exposure. It then tweens the camera from a lying pose back to
 * standing with a DOTween sequence, and finally hands physics and control back. Awake disables the
 * walker and camera controller. Start caches the camera rig's default transforms and exposure,
 * which every later sequence restores. PlayDeath tumbles the camera, shuts the lids and then calls
 * back for teleporting. PlayRespawn reruns the wake-up at a faster timeScale.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using DG.Tweening;
using System.Collections;
using CMF;

public class WakeUpCinema : MonoBehaviour
{
    [Header("UI Веки")]
    public RectTransform topLid;
    public RectTransform bottomLid;
    public GameObject uiContainer;

    [Header("Volume (Яркость)")]
    public Volume globalVolume;
    [Tooltip("Насколько темно в начале (-10 = ночь, -2 = сумерки)")]
    public float darkExposure = -4f;

    [Header("Тайминги и Скорость")]
    public float standUpDuration = 7f;
    public float finalOpenDuration = 3f;
    public float blinkSpeedMultiplier = 1f;
    [Tooltip("Во сколько раз ускорять анимацию при респавне")]
    public float respawnSpeedMultiplier = 1.5f;

    [Header("Поза")]
    public float lyingHeight = 0.5f;
    public Vector3 lyingRotation = new Vector3(15f, 0f, 90f);

    [Header("Ссылки")]
    public CMF.AdvancedWalkerController walker;
    public CMF.CameraController cameraControl;
    public HUDCONTROLLER hudController;

    [Header("Аудио")]
    public AudioSource playerAudioSource;
    [Tooltip("Звук падения/смерти")]
    public AudioClip deathSound;
    [Tooltip("Массив звуков резкого вдоха (Gasp)")]
    public AudioClip[] gaspSounds;

    /// <summary>
    /// If this is true at Awake and Start, controls stay on and Start skips the cinematic, only
    /// restoring the rig and hiding the lids; WakeUpSequence sets it true, and PlayRespawn clears
    /// it.
    /// </summary>
    public bool hasPlayed = false;
    private Transform controlsTrans;
    private Transform shakeTrans;
    private Transform camTrans;
    private float defaultY;
    private Vector3 defaultShakePos;
    /// <summary>
    /// Set only by PlayRespawn; it picks respawnSpeedMultiplier as the wake-up timeScale.
    /// </summary>
    private bool isRespawn = false;

    private ColorAdjustments colorAdj;
    private float defaultExposure;

    private Rigidbody rb;
    private CharacterController cc;

    void Awake()
    {
        if (walker == null)
            walker = GetComponent<CMF.AdvancedWalkerController>();

        if (cameraControl == null)
            cameraControl = GetComponentInChildren<CMF.CameraController>();

        rb = GetComponent<Rigidbody>();
        cc = GetComponent<CharacterController>();

        // Control is switched off here, before Start builds the cinematic, so the player cannot
        // move or look during it.
        if (!hasPlayed)
        {
            if (walker != null) walker.enabled = false;
            if (cameraControl != null) cameraControl.enabled = false;
        }
    }

    void Start()
    {
        // Кэшируем исходные позиции и наклоны камеры до начала сцены.
        if (cameraControl != null)
        {
            controlsTrans = cameraControl.transform;

            // Родитель камеры считается отдельной обёрткой тряски,
            // если он не совпадает с controlsTrans.
            Camera cam = GetComponentInChildren<Camera>();
            if (cam != null)
            {
                camTrans = cam.transform;
                shakeTrans = cam.transform.parent;
                if (shakeTrans == controlsTrans) shakeTrans = null;
            }

            // The standing height that the stand-up tween returns to, read before WakeUpSequence
            // overwrites localPosition with the lying pose.
            defaultY = controlsTrans.localPosition.y;
            if (shakeTrans != null) defaultShakePos = shakeTrans.localPosition;
        }

        // If the profile has no ColorAdjustments, colorAdj stays null and every exposure step is
        // skipped.
        if (globalVolume != null && globalVolume.profile.TryGet(out colorAdj))
        {
            defaultExposure = colorAdj.postExposure.value;
        }

        if (hasPlayed)
        {
            ForceFixAllRotations();
            DisableUI();
            return;
        }

        if (!hasPlayed && hudController != null)
            hudController.SetCinematicMode(true, true);

        SnapToGround();

        // This claw callback runs only after the first wake-up completes; PlayRespawn passes its
        // own callback instead.
        StartCoroutine(WakeUpSequence(() => {
            PlayerMagnetController pm = GetComponent<PlayerMagnetController>();
            if (pm != null) pm.EquipClaws();
        }));
    }

    /// <summary>
    /// Stops the Rigidbody and disables the CharacterController so the teleport in SnapToGround is
    /// not pushed back; ForceFixAllRotations turns both back on.
    /// </summary>
    void FreezePhysics()
    {
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.isKinematic = true;
        }
        if (cc != null)
        {
            cc.enabled = false;
        }
    }

    void SnapToGround()
    {
        FreezePhysics();

        // The ray starts 2 units above the pivot and reaches 100 units down on all layers, so
        // ground from 2 above to 98 below the player is found.
        RaycastHit[] hits = Physics.RaycastAll(
            transform.position + Vector3.up * 2.0f,
            Vector3.down,
            100f,
            ~0,
            QueryTriggerInteraction.Ignore);

        float closestDist = float.MaxValue;
        Vector3 groundPos = transform.position;
        bool foundGround = false;

        // RaycastAll gives hits in no set order, so the nearest valid one is chosen by hand,
        // skipping the player's own hierarchy and triggers.
        foreach (var hit in hits)
        {
            if (hit.collider.transform.root == transform.root) continue;
            if (hit.collider.isTrigger) continue;

            if (hit.distance < closestDist)
            {
                closestDist = hit.distance;
                groundPos = hit.point;
                foundGround = true;
            }
        }

        // With no ground hit the position is kept, but physics stays frozen until the sequence
        // ends.
        if (foundGround)
        {
            transform.position = groundPos;

            // Pushes the moved transform into the physics scene at once, so queries this frame see
            // the new position.
            Physics.SyncTransforms();
        }
    }

    IEnumerator WakeUpSequence(System.Action onComplete = null)
    {
        hasPlayed = true;
        if (shakeTrans != null) { shakeTrans.localPosition = defaultShakePos; shakeTrans.localRotation = Quaternion.identity; }
        if (camTrans != null) camTrans.localRotation = Quaternion.identity;
        // Lying pose: the controls transform is lowered and tilted, while the shake wrapper and
        // camera are reset so only this pose shows.
        controlsTrans.localPosition = new Vector3(0, lyingHeight, 0);
        controlsTrans.localRotation = Quaternion.Euler(lyingRotation);

        if (uiContainer) uiContainer.SetActive(true);
        // Lid Y scale 1 means shut and 0 means open.
        topLid.localScale = Vector3.one;
        bottomLid.localScale = Vector3.one;

        if (colorAdj != null)
        {
            colorAdj.postExposure.value = darkExposure;
        }

        yield return new WaitForSeconds(1.0f);

        // ---------------------------------------------------------
        // ЗВУК ВДОХА
        // ---------------------------------------------------------
        if (playerAudioSource != null && gaspSounds != null && gaspSounds.Length > 0)
        {
            // The int overload excludes the maximum, so the index runs from 0 to Length - 1.
            int randomIndex = UnityEngine.Random.Range(0, gaspSounds.Length);
            AudioClip randomGasp = gaspSounds[randomIndex];
            playerAudioSource.PlayOneShot(randomGasp);
        }

        Sequence seq = DOTween.Sequence();
        seq.timeScale = isRespawn ? respawnSpeedMultiplier : 1f;

        // Divides only the blink steps: m = 2 turns 0.6 s and 0.8 s into 0.3 s and 0.4 s.
        float m = blinkSpeedMultiplier;

        seq.Append(topLid.DOScaleY(0.5f, 0.6f / m).SetEase(Ease.OutCubic));
        seq.Join(bottomLid.DOScaleY(0.5f, 0.6f / m).SetEase(Ease.OutCubic));
        seq.Append(topLid.DOScaleY(0.9f, 0.8f / m).SetEase(Ease.InOutSine));
        seq.Join(bottomLid.DOScaleY(0.9f, 0.8f / m).SetEase(Ease.InOutSine));

        seq.AppendInterval(0.2f);
        // With m = 1: 0.6 + 0.8 + 0.2 gives openStart = 1.6 s, where lids, exposure and stand-up
        // all begin together.
        float openStart = seq.Duration();

        seq.Insert(openStart, topLid.DOScaleY(0f, finalOpenDuration).SetEase(Ease.InOutQuad));
        seq.Insert(openStart, bottomLid.DOScaleY(0f, finalOpenDuration).SetEase(Ease.InOutQuad));

        if (colorAdj != null)
        {
            // Lasts finalOpenDuration + 1 (4 s by default), so the image keeps brightening after
            // the lids are open.
            seq.Insert(openStart, DOTween.To(() => colorAdj.postExposure.value,
                x => colorAdj.postExposure.value = x,
                defaultExposure,
                finalOpenDuration + 1f).SetEase(Ease.InOutSine));
        }

        seq.Insert(openStart, controlsTrans.DOLocalMoveY(defaultY, standUpDuration).SetEase(Ease.InOutCubic));
        // Defaults: height runs 1.6–8.6 s, rotation 2.8–8.8 s and the punch 2.1–9.1 s, so the
        // whole sequence is 9.1 s before timeScale.
        seq.Insert(openStart + 1.2f, controlsTrans.DOLocalRotate(Vector3.zero, standUpDuration - 1.0f).SetEase(Ease.InOutCubic));

        if (shakeTrans != null)
        {
            seq.Insert(openStart + 0.5f, shakeTrans.DOPunchRotation(new Vector3(0, 0, 5f), standUpDuration, 0, 0).SetEase(Ease.InOutSine));
        }

        // The coroutine ends right after building the sequence; this completion work runs only
        // when the last tween finishes.
        seq.OnComplete(() =>
        {
            ForceFixAllRotations();
            DisableUI();
            onComplete?.Invoke();
        });
    }

    /// <summary>
    /// Called after the wake-up and by Start when it is skipped. It restores rotations and exposure
    /// but not controlsTrans height, which the stand-up tween has already returned to defaultY.
    /// </summary>
    private void ForceFixAllRotations()
    {
        if (colorAdj != null) colorAdj.postExposure.value = defaultExposure;

        // Возвращаем камеру к позициям, закэшированным в Start.
        if (shakeTrans != null) { shakeTrans.localPosition = defaultShakePos; shakeTrans.localRotation = Quaternion.identity; }
        if (controlsTrans != null) controlsTrans.localRotation = Quaternion.identity;
        if (camTrans != null) camTrans.localRotation = Quaternion.identity;

        // Включаем физику
        if (rb != null) rb.isKinematic = false;
        if (cc != null) cc.enabled = true;

        // Включаем управление
        if (cameraControl != null)
        {
            // Zero angles match the identity rotations just applied to the rig.
            cameraControl.SetRotationAngles(0, 0);
            cameraControl.enabled = true;
        }

        if (walker != null)
        {
            walker.ResetFallHeight(); // Сброс счётчика высоты падения
            walker.SetMomentum(Vector3.zero);
            walker.enabled = true;
        }

        if (hudController != null)
            hudController.SetCinematicMode(false, false);
    }

    private void DisableUI()
    {
        if (uiContainer) uiContainer.SetActive(false);
    }

    public void PlayDeath(System.Action onTeleportPhase)
    {
        if (hudController != null)
            hudController.SetCinematicMode(true, false);

        PlayerMagnetController pm = GetComponent<PlayerMagnetController>();
        // Magnet input is locked here.
        if (pm != null) pm.isInputLocked = true;

        StartCoroutine(DeathRoutine(onTeleportPhase));
    }

    IEnumerator DeathRoutine(System.Action onTeleportPhase)
    {
        // Look control is off so mouse input does not fight the fall tweens.
        if (cameraControl != null) cameraControl.enabled = false;

        Sequence seq = DOTween.Sequence();

        if (shakeTrans != null)
        {
            // Drops 1.2 units in 0.4 s while rolling to 75° with a bounce; the death sound is
            // scheduled at 0.4 s, when the drop ends.
            seq.Append(shakeTrans.DOLocalMoveY(defaultShakePos.y - 1.2f, 0.4f).SetEase(Ease.InCubic));
            seq.Join(shakeTrans.DOLocalRotate(new Vector3(15f, 0, 75f), 0.55f, RotateMode.Fast).SetEase(Ease.OutBounce));

            if (playerAudioSource != null && deathSound != null)
            {
                seq.InsertCallback(0.4f, () => playerAudioSource.PlayOneShot(deathSound));
            }
        }

        if (uiContainer)
        {
            uiContainer.SetActive(true);
            // The lids shut from 0.15 s to 0.45 s into the fall.
            seq.Insert(0.15f, topLid.DOScaleY(1f, 0.3f).SetEase(Ease.InSine));
            seq.Insert(0.15f, bottomLid.DOScaleY(1f, 0.3f).SetEase(Ease.InSine));
        }

        // The sequence has no OnComplete, so this wait times the callback: 0.55 s with the shake
        // wrapper, 0.45 s without, plus 0.1 s.
        yield return new WaitForSeconds(seq.Duration() + 0.1f);
        onTeleportPhase?.Invoke();
    }

    /// <summary>
    /// Clears hasPlayed and marks a respawn, then snaps to ground wherever the transform is at this
    /// call and replays the wake-up at respawn speed.
    /// </summary>
    public void PlayRespawn(System.Action onComplete = null)
    {
        hasPlayed = false;
        isRespawn = true;

        if (hudController != null)
            hudController.SetCinematicMode(true, true);

        SnapToGround();

        StartCoroutine(WakeUpSequence(onComplete));
    }
}
