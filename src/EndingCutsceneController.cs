/*
 * Plays a scripted ending in which the player walks forward, the camera turns to a distant
 * colossus and zooms in, the player walks again, and a giant foot drops before the screen fades to
 * black. EndingRoutine is the single timeline: it freezes player control, then starts parallel
 * coroutines (storm fade, player walk, colossus walk, foot drop) and DOTween tweens on the main
 * camera, and spaces them with waits. The helper coroutines share state through fields:
 * currentWalkSpeed is tweened by the timeline and read each frame by the walk, and baseStormRates
 * must be filled by CacheStormEmission before FadeStorm can do anything. With default values the
 * whole sequence lasts about 8 seconds.
 */
using CMF;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndingCutsceneController : MonoBehaviour
{
    public float walkSpeed = 2.2f;
    public float playerTurnSpeed = 4f;
    public float bobbingAmount = 0.06f;
    public float bobbingSpeed = 0.4f;

    [Tooltip("Сколько секунд игрок идет прямо, прежде чем заметит колосса")]
    public float walkStraightTime = 2.0f;
    public float distantObservationTime = 2.5f;
    public float lookUpTime = 1.4f;

    [Range(0f, 1f)] public float stormEndFactor = 0.25f;
    public float stormFadeDuration = 3f;

    [Header("Player")]
    public Transform playerRoot;
    public AdvancedWalkerController playerController;
    public CameraController cameraController;
    public Camera mainCamera;
    public PlayerMagnetController magnetController;
    public ShoulderLaserPro shoulderLaser;
    public GameObject hudRoot;

    [Header("Walk & Headbob")]
    public Transform walkTarget;

    [Header("Camera Look Targets")]
    public Transform distantColossusLookTarget;
    public Transform giantLookUpTarget;

    [Header("Storm")]
    public ParticleSystem[] stormParticles;

    [Header("Distant Colossus")]
    public GameObject distantColossus;
    public Animator distantColossusAnimator;

    [Header("Distant Colossus Movement")]
    [Tooltip("Скорость движения дальнего колосса (units/sec)")]
    public float distantColossusWalkSpeed = 1.2f;
    [Tooltip("Точка откуда начинает идти дальний колосс")]
    public Transform distantColossusPointA;
    [Tooltip("Точка куда идёт дальний колосс")]
    public Transform distantColossusPointB;

    [Header("Distant Colossus VFX")]
    [Tooltip("Система частиц пара на спине (привязанная к кости/точке модельки)")]
    public ParticleSystem distantColossusBackSteam;

    [Header("Walk Resume")]
    [Tooltip("Сколько секунд идёт перед падением ноги")]
    public float walkResumeTime = 2.2f;
    [Tooltip("Вторая точка — куда идёт игрок после зума")]
    public Transform walkTarget2;

    [Header("Giant Foot")]
    public Transform giantFoot;
    public Transform footStartPoint;
    public Transform footImpactPoint;

    public float footDropDuration = 0.65f;

    public AnimationCurve footDropCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    public ParticleSystem footImpactParticles;
    public AudioSource footImpactAudio;

    [Header("Black Screen")]
    public CanvasGroup blackScreen;
    public float cameraShakeDuration = 0.35f;
    public float cameraShakeStrength = 0.5f;
    public float blackFadeDuration = 0.12f;

    [Header("Cinematic Zoom")]
    [Tooltip("FOV при зуме на колосса (меньше = телескопичнее). Стандарт ~60")]
    public float colossusZoomFov = 22f;
    [Tooltip("Длительность плавного вхождения в зум")]
    public float zoomInDuration = 1.6f;
    [Tooltip("Скорость возврата FOV перед ногой (≤ 0.4 — паузе тишины)")]
    public float zoomOutDuration = 0.35f;
    [Tooltip("Амплитуда покачивания по X во время наблюдения. 0 = выкл")]
    public float handheldSwayAmount = 0.04f;
    [Tooltip("Скорость одного покачивания (сек)")]
    public float handheldSwaySpeed = 1.4f;

    [Tooltip("Скорость при наблюдении за колоссом")]
    public float walkSlowSpeed = 1.5f;

    [Tooltip("Машина / объект который раздавит нога — игрок бросает на него взгляд после колосса")]
    public Transform crushTargetLookTarget;
    [Tooltip("Длительность перевода взгляда на машину")]
    public float crushGlanceDuration = 1.0f;

    private Quaternion cameraBobStartLocalRot;
    private float currentWalkSpeed;
    private bool isPlaying;
    private Vector3 cameraBobStartLocalPos;
    private float initialFov;
    private ParticleSystem.MinMaxCurve[] baseStormRates;

    /// <summary>
    /// EndingRoutine sets isPlaying on its first step, before any yield, so a second call in the
    /// same frame is already rejected; nothing shown resets it, so each component plays the ending
    /// at most once.
    /// </summary>
    public void PlayEnding()
    {
        if (isPlaying)
        {
            return;
        }

        StartCoroutine(EndingRoutine());
    }

    [ContextMenu("DEBUG: Телепортировать колосса в точку A")]
    void Debug_SnapColossusToA()
    {
        if (distantColossus && distantColossusPointA)
        {
            distantColossus.transform.position = distantColossusPointA.position;
            distantColossus.transform.rotation = distantColossusPointA.rotation;
            Debug.Log("[Cutscene] Колосс → Point A");
        }
    }

    [ContextMenu("DEBUG: Запустить движение колосса (Play Mode)")]
    void Debug_StartColossusWalk()
    {
        if (!Application.isPlaying)
        {
            Debug.LogWarning("Только в Play Mode!");
            return;
        }
        if (distantColossus && distantColossusPointA)
        {
            distantColossus.transform.position = distantColossusPointA.position;
            distantColossus.transform.rotation = distantColossusPointA.rotation;
        }
        StartCoroutine(WalkDistantColossusToTarget());
        Debug.Log("[Cutscene] Колосс пошёл!");
    }

    private IEnumerator EndingRoutine()
    {
        isPlaying = true;
        // Must run before FadeStorm starts, because FadeStorm exits at once if baseStormRates is
        // still null.
        CacheStormEmission();
        LockPlayer();

        // The start pose is the reference every later tween returns to: x after the sway, y after
        // the bob, and the whole local position after the shake.
        cameraBobStartLocalPos     = mainCamera.transform.localPosition;
        cameraBobStartLocalRot     = mainCamera.transform.localRotation;
        currentWalkSpeed       = walkSpeed;
        initialFov             = mainCamera.fieldOfView;

        if (blackScreen)
        {
            // Activated at alpha 0 so FadeToBlack later fades up from fully transparent.
            blackScreen.gameObject.SetActive(true);
            blackScreen.alpha = 0f;
        }

        if (distantColossusAnimator)
        {
            // Plays the colossus animation at 45% speed.
            distantColossusAnimator.speed = 0.45f;
        }

        if (giantFoot)
        {
            // Hidden until DropGiantFoot activates it at the start point.
            giantFoot.gameObject.SetActive(false);
        }

        if (distantColossusBackSteam)
        {
            distantColossusBackSteam.gameObject.SetActive(true);
            distantColossusBackSteam.Play();
        }

        // Runs alongside the timeline and scales every storm emitter from its full cached rate
        // down to stormEndFactor of it; with 0.25 and a base of 40 particles/s, an emitter ends at
        // 10 particles/s after 3 s.
        StartCoroutine(FadeStorm(1f, stormEndFactor, stormFadeDuration));

        Coroutine playerWalkRoutine = null;
        if (walkTarget)
        {
            playerWalkRoutine = StartCoroutine(WalkPlayerToTarget(walkTarget));
        }

        // Покачивание: свой tween вертикали, чтобы не конфликтовать
        float bobbingY = cameraBobStartLocalPos.y;
        // Because bobbingSpeed is passed as the tween duration, each rise or fall lasts that many
        // seconds (0.4 by default), so a larger value bobs more slowly; only local y is written,
        // which leaves x to the sway tween.
        Tween bobTween  = DOTween
            .To(() => bobbingY,
                y => { bobbingY = y; Vector3 p = mainCamera.transform.localPosition; p.y = y; mainCamera.transform.localPosition = p; },
                cameraBobStartLocalPos.y + bobbingAmount,
                bobbingSpeed)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);

        // Дыхание камеры (FOV breathing): FOV медленно пульсирует
        Tween breatheTween = mainCamera
            .DOFieldOfView(initialFov + 1.5f, 1.5f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);

        // The player walks at full walkSpeed during this first wait.
        yield return new WaitForSeconds(walkStraightTime);

        // Замедление для наблюдения
        DOTween.To(() => currentWalkSpeed, x => currentWalkSpeed = x, walkSlowSpeed, 1.0f).SetEase(Ease.InOutSine);

        // The infinite breathing loop is killed before new FOV tweens begin, and FOV is brought
        // back to its starting value within 0.15 s.
        breatheTween.Kill();
        mainCamera.DOFieldOfView(initialFov, 0.15f);

        Tween colossusLookTween = null;
        if (distantColossusLookTarget)
        {
            // The look target's position is read once here, so the camera turns toward where the
            // target stands at this moment, not where it moves later.
            colossusLookTween = mainCamera
                .transform
                .DODynamicLookAt(distantColossusLookTarget.position, 0.9f, AxisConstraint.None)
                .SetEase(Ease.OutCubic);
            // Two yoyo loops of 0.15 s push FOV up by 3 and back again.
            mainCamera.DOFieldOfView(initialFov + 3f, 0.15f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
        }

        // === КУЛЬМИНАЦИЯ: Колосс идёт + Зум + Покачивание ===
        StartCoroutine(WalkDistantColossusToTarget());
        // The zoom toward colossusZoomFov starts in the same frame as the colossus walk.
        mainCamera.DOFieldOfView(colossusZoomFov, zoomInDuration).SetEase(Ease.InOutCubic);

        // Покачивание по X — handheld sway
        Tween swayTween = null;
        // With handheldSwayAmount at 0 the sway tween is never created and stays null, which is
        // why it is killed with the null-conditional operator after the observation.
        if (handheldSwayAmount > 0f)
        {
            swayTween = mainCamera
                .transform
                .DOLocalMoveX(cameraBobStartLocalPos.x + handheldSwayAmount, handheldSwaySpeed, false)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        // The slowdown, look-at, zoom and sway all play during this wait.
        yield return new WaitForSeconds(distantObservationTime);

        swayTween?.Kill();
        colossusLookTween?.Kill();

        // Speed, sway offset and FOV are all eased back over about half a second as the walk
        // resumes.
        DOTween.To(() => currentWalkSpeed, x => currentWalkSpeed = x, walkSpeed, 0.5f).SetEase(Ease.OutSine);
        mainCamera.transform.DOLocalMoveX(cameraBobStartLocalPos.x, 0.5f).SetEase(Ease.OutCubic);
        mainCamera.DOFieldOfView(initialFov, 0.4f).SetEase(Ease.OutSine);

        // Stop the first walk so that two coroutines never move playerRoot at the same time.
        // Without a second walk point, the player stands still from here on.
        if (playerWalkRoutine != null) StopCoroutine(playerWalkRoutine);
        playerWalkRoutine = StartCoroutine(WalkPlayerToTarget(walkTarget2));
        if (crushTargetLookTarget)
        {
            // Like the colossus look, this reads the crush target's position once, at the moment
            // it is called.
            mainCamera.transform.DODynamicLookAt(crushTargetLookTarget.position, 1f, AxisConstraint.None).SetEase(Ease.OutSine);
        }

        yield return new WaitForSeconds(walkResumeTime);

        // The bob is stopped and y is eased back over 0.25 s; the matching 0.25 s wait below lets
        // the camera settle before the foot falls.
        bobTween.Kill();
        mainCamera.transform.DOLocalMoveY(cameraBobStartLocalPos.y, 0.25f).SetEase(Ease.OutSine);

        yield return new WaitForSeconds(0.25f);

        // Нога падает
        StartCoroutine(DropGiantFoot());

        // --- РЕФЛЕКС ИГРОКА ---
        float reactionTimeOffset = 0.15f;
        // With footDropDuration 0.65 this waits 0.5 s, so the look-up begins 0.15 s before the
        // foot lands.
        yield return new WaitForSeconds(footDropDuration - reactionTimeOffset);

        // OutBack overshoots the rotation slightly before it settles, while FOV widens by 8
        // degrees over the same 0.45 s.
        if (giantLookUpTarget)
        {
            mainCamera
                .transform
                .DODynamicLookAt(giantLookUpTarget.position, 0.45f, AxisConstraint.None)
                .SetEase(Ease.OutBack);
            mainCamera.DOFieldOfView(initialFov + 8f, 0.45f).SetEase(Ease.OutCubic);
        }

        // Ждём ещё совсем чуть-чуть, чтобы нога долетела
        yield return new WaitForSeconds(reactionTimeOffset);

        // Тряска
        mainCamera.transform
            .DOShakePosition(cameraShakeDuration, cameraShakeStrength, 20)
            .OnComplete(() => mainCamera.transform.localPosition = cameraBobStartLocalPos);

        // With strength 0.5 the rotation shake reaches about 7.5, 7.5 and 2.5 degrees on x, y and
        // z, with vibrato 20.
        mainCamera.transform.DOShakeRotation(
            cameraShakeDuration,
            new Vector3(15f, 15f, 5f) * cameraShakeStrength,
            20);

        // Only 80% of the shake is awaited, so with a 0.35 s shake the fade starts after 0.28 s
        // and overlaps the end of the shake.
        yield return new WaitForSeconds(cameraShakeDuration * 0.8f);
        // Yielding the IEnumerator runs FadeToBlack as a nested coroutine, so EndingRoutine ends
        // only when the screen is fully black.
        yield return FadeToBlack();
    }

    /// <summary>
    /// Momentum is zeroed before the walker is disabled, and the body is made kinematic so that
    /// physics forces do not fight the direct position writes in WalkPlayerToTarget; playerRoot
    /// must be assigned, because it is used without a check.
    /// </summary>
    void LockPlayer()
    {
        if (playerController)
        {
            playerController.SetMomentum(Vector3.zero);
            playerController.enabled = false;
        }

        Rigidbody rb = playerRoot.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        if (cameraController)
        {
            cameraController.enabled = false;
        }

        if (magnetController)
        {
            magnetController.UnequipClaws();
        }

        if (shoulderLaser)
        {
            shoulderLaser.enabled = false;
            if (shoulderLaser.sourceLaser)
            {
                shoulderLaser.sourceLaser.enabled = false;
            }
            if (shoulderLaser.targetLaser)
            {
                shoulderLaser.targetLaser.enabled = false;
            }
            if (shoulderLaser.crosshairSprite)
            {
                shoulderLaser.crosshairSprite.gameObject.SetActive(false);
            }
        }

        if (hudRoot)
        {
            hudRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Speed is read from currentWalkSpeed on every frame, so tweens on that field change the pace
    /// mid-walk; at 2.2 units/s and 60 fps each step is about 0.037 units, and the loop stops
    /// within 0.05 units of the target without snapping.
    /// </summary>
    private IEnumerator WalkPlayerToTarget(Transform target)
    {
        if (!playerRoot || !target)
        {
            yield break;
        }

        while (Vector3.Distance(playerRoot.position, target.position) > 0.05f)
        {
            playerRoot.position = Vector3.MoveTowards(playerRoot.position, target.position, currentWalkSpeed * Time.deltaTime);

            yield return null;
        }
    }

    /// <summary>
    /// The destination is captured once, and the position snaps exactly onto it after the loop ends
    /// within 0.1 units.
    /// </summary>
    private IEnumerator WalkDistantColossusToTarget()
    {
        if (!distantColossus || !distantColossusPointA || !distantColossusPointB)
        {
            yield break;
        }

        Transform t = distantColossus.transform;
        Vector3 targetPos = distantColossusPointB.position;
        while (Vector3.Distance(t.position, targetPos) > 0.1f)
        {
            t.position = Vector3.MoveTowards(t.position, targetPos, distantColossusWalkSpeed * Time.deltaTime);
            yield return null;
        }
        t.position = targetPos;
    }

    /// <summary>
    /// The curve is evaluated on clamped time, and LerpUnclamped lets curve values outside 0..1
    /// carry the foot past its points; for example, 1.1 overshoots the impact point by 10%. Slerp
    /// clamps, so rotation never overshoots.
    /// </summary>
    private IEnumerator DropGiantFoot()
    {
        if (!giantFoot || !footStartPoint || !footImpactPoint)
        {
            yield break;
        }

        giantFoot.gameObject.SetActive(true);
        giantFoot.position = footStartPoint.position;
        giantFoot.rotation = footStartPoint.rotation;

        float timer = 0f;

        while (timer < footDropDuration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(timer / footDropDuration);
            float eased = footDropCurve.Evaluate(t);

            giantFoot.position = Vector3.LerpUnclamped(
                footStartPoint.position,
                footImpactPoint.position,
                eased);

            giantFoot.rotation = Quaternion.Slerp(
                footStartPoint.rotation,
                footImpactPoint.rotation,
                eased);

            yield return null;
        }

        // Гарантированно завершаем точно в финальной точке.
        giantFoot.position = footImpactPoint.position;
        giantFoot.rotation = footImpactPoint.rotation;

        // Impact effects fire only after the foot has snapped onto the impact point.
        if (footImpactParticles)
        {
            footImpactParticles.Play();
        }

        if (footImpactAudio)
        {
            footImpactAudio.Play();
        }
    }

    /// <summary>
    /// GetComponentsInChildren includes the object's own system, so each entry contributes itself
    /// plus its child emitters, and a system listed both directly and as a child of another entry
    /// appears twice; the public array is replaced by this flattened list.
    /// </summary>
    void CacheStormEmission()
    {
        if (stormParticles == null || stormParticles.Length == 0)
        {
            return;
        }

        // Топ-левел element может быть контейнером с детьми-эмиттерами (туман),
        // поэтому подбираем каждый PS вкл. дочерние
        List<ParticleSystem> all = new List<ParticleSystem>();
        foreach (ParticleSystem ps in stormParticles)
        {
            if (ps != null)
            {
                all.AddRange(ps.GetComponentsInChildren<ParticleSystem>());
            }
        }

        stormParticles = all.ToArray();
        // Base rates are stored once, so each fade step scales the original rate rather than a
        // rate already reduced.
        baseStormRates = new ParticleSystem.MinMaxCurve[stormParticles.Length];

        for (int i = 0; i < stormParticles.Length; i++)
        {
            baseStormRates[i] = stormParticles[i].emission.rateOverTime;
        }
    }

    /// <summary>
    /// Emission is set to the exact end factor after the loop, so the final value does not depend
    /// on frame timing.
    /// </summary>
    private IEnumerator FadeStorm(float from, float to, float duration)
    {
        if (stormParticles == null || baseStormRates == null)
        {
            yield break;
        }

        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(timer / duration);
            float factor = Mathf.Lerp(from, to, t);

            SetStormEmissionFactor(factor);

            yield return null;
        }

        SetStormEmissionFactor(to);
    }

    /// <summary>
    /// MinMaxCurve is a struct, so baseCurve is a copy and the cached base stays unchanged;
    /// constant modes scale their constants, while curve modes scale only curveMultiplier.
    /// </summary>
    void SetStormEmissionFactor(float factor)
    {
        for (int i = 0; i < stormParticles.Length; i++)
        {
            ParticleSystem ps = stormParticles[i];

            if (!ps)
            {
                continue;
            }

            ParticleSystem.EmissionModule emission = ps.emission;
            ParticleSystem.MinMaxCurve baseCurve = baseStormRates[i];

            if (baseCurve.mode == ParticleSystemCurveMode.Constant)
            {
                baseCurve.constant *= factor;
            }
            else if (baseCurve.mode == ParticleSystemCurveMode.TwoConstants)
            {
                baseCurve.constantMin *= factor;
                baseCurve.constantMax *= factor;
            }
            else
            {
                baseCurve.curveMultiplier *= factor;
            }

            // Assigning through the emission module writes straight to the particle system.
            emission.rateOverTime = baseCurve;
        }
    }

    /// <summary>
    /// The fade begins from the current alpha, so it still ends at 1 if the overlay was already
    /// partly visible.
    /// </summary>
    private IEnumerator FadeToBlack()
    {
        if (!blackScreen)
        {
            yield break;
        }

        blackScreen.gameObject.SetActive(true);

        float startAlpha = blackScreen.alpha;
        float timer = 0f;

        while (timer < blackFadeDuration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(timer / blackFadeDuration);
            blackScreen.alpha = Mathf.Lerp(
                startAlpha,
                1f,
                t);

            yield return null;
        }

        blackScreen.alpha = 1f;
    }
}
