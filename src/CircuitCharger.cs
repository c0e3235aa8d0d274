/*
 * Runs a lever-triggered electric pulse along a chain of waypoint Transforms and, if both magnet
 * slots are filled, charges and ejects the magnets. SendElectricalPulse starts RunCircuitRoutine,
 * which locks any inserted magnets and moves the main ball with DOTween. The ball stops at each
 * gap and fails through FailCircuit if the matching slot is empty. Past the second gap it splits
 * into two balls that run their branches in parallel, then hands off to CinematicChargeRoutine.
 * That routine fires the tower lasers at the slot snap points, ejects the magnets as charged,
 * clears isRunning and raises onChargeComplete. OnDrawGizmos draws the same route in the editor.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.Events; // Для событий при завершении цепи

public class CircuitCharger : MonoBehaviour
{
    [Header("Слоты магнитов")]
    public MagnetSlot slot1;
    public MagnetSlot slot2;

    [Header("Визуал шариков тока")]
    public Transform mainBallVisual;
    public Transform leftBallVisual;
    public Transform rightBallVisual;

    [Header("Настройки скорости")]
    public float ballSpeed = 10f;
    /// <summary>
    /// Seconds per gap jump; jump tweens are not speed-based, so each jump lasts this long however
    /// wide the gap is.
    /// </summary>
    public float jumpDuration = 0.15f;

    [Header("Маршрут 1: От рычага до прыжков")]
    public Transform startPoint;
    [Tooltip("Точки кабеля между рычагом и первым прыжком")]
    public Transform[] pathToGap;
    public Transform gap1Start;
    public Transform gap1End;
    public Transform gap2Start;
    public Transform gap2End;

    [Header("Маршрут 2: От прыжков до разветвления")]
    [Tooltip("Точки кабеля между вторым прыжком и развилкой")]
    public Transform[] pathToSplit;
    public Transform splitPoint;

    [Header("Маршрут 3: После разветвления (Ветки)")]
    public Transform[] leftBranchPath;
    public Transform[] rightBranchPath;

    [Header("Эффекты (Визуал)")]
    public ParticleSystem fizzleVFX;

    [Header("Аудио Источники")]
    public AudioSource machineAmbientAudio; // Статичный ambient
    public AudioSource centralAudio;
    public AudioSource mainBallAudio;
    public AudioSource leftBallAudio;
    public AudioSource rightBallAudio;
    public AudioSource tower1Audio;
    public AudioSource tower2Audio;

    [Header("Аудио Клипы")]
    public AudioClip steampunkIdleLoop;
    [Space(5)]
    public AudioClip electricityMovingLoop;
    public AudioClip jumpSound;
    public AudioClip fizzleSound;
    public AudioClip laserChargeSound;
    public AudioClip laserFireSound;

    [Header("Башни (VFX Лазеры)")]
    public ParticleSystem laserVFX1;
    public ParticleSystem laserVFX2;
    public Transform tower1EmitPoint;
    public Transform tower2EmitPoint;

    [Header("Тайминги Лазера")]
    public float chargeWindupTime = 1.5f;
    public float laserFiringDuration = 1.5f;

    [Header("События")]
    [Tooltip("Вызывается, когда лазеры отстреляли и магниты зарядились")]
    public UnityEvent onChargeComplete;

    /// <summary>
    /// Set at the start of RunCircuitRoutine and cleared only in FailCircuit or at the end of
    /// CinematicChargeRoutine, so a pulse sent at any point in between is ignored.
    /// </summary>
    private bool isRunning = false;

    private void Start()
    {
        // All balls start hidden; they are shown only while a pulse is on the route.
        mainBallVisual.gameObject.SetActive(false);
        leftBallVisual.gameObject.SetActive(false);
        rightBallVisual.gameObject.SetActive(false);
    }

    /// <summary>
    /// Публичный метод активации электрической цепи.
    /// </summary>
    public void SendElectricalPulse()
    {
        if (isRunning) return;
        StartCoroutine(RunCircuitRoutine());
    }

    private IEnumerator RunCircuitRoutine()
    {
        isRunning = true;

        // Locks only magnets already present, so they stay put during the run; FailCircuit or
        // EjectMagnet unlocks them again.
        if (slot1.IsFilled) slot1.InsertedMagnet.IsLocked = true;
        if (slot2.IsFilled) slot2.InsertedMagnet.IsLocked = true;

        // ==========================================================
        // ЭТАП 1: ДВИЖЕНИЕ ОТ РЫЧАГА К ПЕРВОМУ ПРЫЖКУ
        // ==========================================================
        mainBallVisual.position = startPoint.position;
        mainBallVisual.gameObject.SetActive(true);
        PlayLoopOn(mainBallAudio, electricityMovingLoop);

        // Waypoints are visited in array order and each tween is awaited before the next starts;
        // null entries are skipped, so the ball goes straight on to the next valid point.
        foreach (var point in pathToGap)
        {
            if (point != null)
            {
                yield return mainBallVisual.DOMove(point.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
            }
        }

        if (gap1Start != null)
        {
            yield return mainBallVisual.DOMove(gap1Start.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
        }

        // Slot 1 is checked only once the ball reaches gap1Start, so on failure the fizzle appears
        // at the gap rather than at the lever.
        if (!slot1.IsFilled)
        {
            FailCircuit(mainBallVisual, mainBallAudio);
            yield break;
        }

        // Прыжок 1
        if (mainBallAudio != null && jumpSound != null) mainBallAudio.PlayOneShot(jumpSound);
        
        if (gap1End != null)
        {
            // OutQuad over a fixed duration makes the jump start fast and ease into gap1End.
            yield return mainBallVisual.DOMove(gap1End.position, jumpDuration).SetEase(Ease.OutQuad).WaitForCompletion();
        }

        // Volume is restored to 1 here because every fail or finish fades the ambient source to 0
        // with DOFade and leaves it there; without this a second run would play silently.
        if (machineAmbientAudio != null) machineAmbientAudio.volume = 1f;
        PlayLoopOn(machineAmbientAudio, steampunkIdleLoop);

        // ==========================================================
        // ЭТАП 2: ДВИЖЕНИЕ ОТ ПЕРВОГО ПРЫЖКА КО ВТОРОМУ
        // ==========================================================
        if (gap2Start != null)
        {
            yield return mainBallVisual.DOMove(gap2Start.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
        }

        // Same gap check as slot 1, now at gap2Start; the ambient loop started above keeps running
        // until FailCircuit fades it.
        if (!slot2.IsFilled)
        {
            FailCircuit(mainBallVisual, mainBallAudio);
            yield break;
        }

        // Прыжок 2
        if (mainBallAudio != null && jumpSound != null) mainBallAudio.PlayOneShot(jumpSound);

        if (gap2End != null)
        {
            yield return mainBallVisual.DOMove(gap2End.position, jumpDuration).SetEase(Ease.OutQuad).WaitForCompletion();
        }

        // ==========================================================
        // ЭТАП 3: ДВИЖЕНИЕ ОТ ВТОРОГО ПРЫЖКА К РАЗВЕТВЛЕНИЮ (SplitPoint)
        // ==========================================================
        foreach (var point in pathToSplit)
        {
            if (point != null)
            {
                yield return mainBallVisual.DOMove(point.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
            }
        }

        if (splitPoint != null)
        {
            yield return mainBallVisual.DOMove(splitPoint.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
        }

        // ==========================================================
        // ЭТАП 4: АВТОМАТИЧЕСКОЕ РАЗДЕЛЕНИЕ ЦЕПИ НА ДВЕ ВЕТКИ
        // ==========================================================
        mainBallVisual.gameObject.SetActive(false);
        if (mainBallAudio != null) mainBallAudio.Stop();

        leftBallVisual.position = splitPoint.position;
        rightBallVisual.position = splitPoint.position;
        leftBallVisual.gameObject.SetActive(true);
        rightBallVisual.gameObject.SetActive(true);

        PlayLoopOn(leftBallAudio, electricityMovingLoop);
        PlayLoopOn(rightBallAudio, electricityMovingLoop);

        // Both branch coroutines are started before either is awaited, so the balls move at the
        // same time and the routine continues only after both have ended.
        Coroutine leftRoutine = StartCoroutine(MoveBallAlongBranch(leftBallVisual, leftBranchPath));
        Coroutine rightRoutine = StartCoroutine(MoveBallAlongBranch(rightBallVisual, rightBranchPath));

        yield return leftRoutine;
        yield return rightRoutine;

        // ==========================================================
        // ЭТАП 5: АКТИВАЦИЯ ЛАЗЕРОВ И СБРОС ШАРИКОВ ТОКА
        // ==========================================================
        if (leftBallAudio != null) leftBallAudio.Stop();
        if (rightBallAudio != null) rightBallAudio.Stop();

        // Charging runs as its own coroutine; isRunning stays true until it completes.
        StartCoroutine(CinematicChargeRoutine());
    }

    /// <summary>
    /// Walks one ball through its branch waypoints at ballSpeed, skipping null entries; used for
    /// both branches at once.
    /// </summary>
    private IEnumerator MoveBallAlongBranch(Transform ball, Transform[] path)
    {
        foreach (var point in path)
        {
            if (point != null)
            {
                yield return ball.DOMove(point.position, ballSpeed).SetSpeedBased().SetEase(Ease.Linear).WaitForCompletion();
            }
        }
    }

    /// <summary>
    /// Resets the run so a new pulse is accepted straight away. The fizzle one-shot always plays on
    /// mainBallAudio, whichever source is stopped. Magnets in filled slots are unlocked, and the
    /// ambient loop fades out over 1 s and then stops.
    /// </summary>
    private void FailCircuit(Transform failedBall, AudioSource sourceToStop)
    {
        isRunning = false;
        failedBall.gameObject.SetActive(false);
        if (sourceToStop != null) sourceToStop.Stop();

        if (mainBallAudio != null && fizzleSound != null) mainBallAudio.PlayOneShot(fizzleSound);

        if (slot1.IsFilled) slot1.InsertedMagnet.IsLocked = false;
        if (slot2.IsFilled) slot2.InsertedMagnet.IsLocked = false;

        if (machineAmbientAudio != null) machineAmbientAudio.DOFade(0f, 1f).OnComplete(() => machineAmbientAudio.Stop());

        if (fizzleVFX != null)
        {
            // The fizzle effect moves to where the ball halted, which is the start of the gap it
            // could not cross.
            fizzleVFX.transform.position = failedBall.position;
            fizzleVFX.Play();
        }

        if (CameraShaker.Instance != null)
        {
            CameraShaker.Instance.Shake(0.2f, 0.1f);
        }
    }

    /// <summary>
    /// Plays the charge one-shot on both towers, waits chargeWindupTime, loops the fire sound and
    /// fires both lasers, waits laserFiringDuration, then tears everything down; with the defaults,
    /// eject comes 1.5 + 1.5 = 3 s after the branches finish.
    /// </summary>
    private IEnumerator CinematicChargeRoutine()
    {
        if (tower1Audio != null && laserChargeSound != null) tower1Audio.PlayOneShot(laserChargeSound);
        if (tower2Audio != null && laserChargeSound != null) tower2Audio.PlayOneShot(laserChargeSound);

        yield return new WaitForSeconds(chargeWindupTime);

        PlayLoopOn(tower1Audio, laserFireSound);
        PlayLoopOn(tower2Audio, laserFireSound);

        if (CameraShaker.Instance != null)
        {
            CameraShaker.Instance.Shake(laserFiringDuration, 0.4f);
        }

        // Each tower aims at its own slot's snapPoint, where the inserted magnet sits.
        FireVFXLaser(laserVFX1, tower1EmitPoint, slot1.snapPoint);
        FireVFXLaser(laserVFX2, tower2EmitPoint, slot2.snapPoint);

        yield return new WaitForSeconds(laserFiringDuration);

        // Lasers are deactivated after stopping; FireVFXLaser reactivates them on the next run.
        if (laserVFX1 != null) { laserVFX1.Stop(); laserVFX1.gameObject.SetActive(false); }
        if (laserVFX2 != null) { laserVFX2.Stop(); laserVFX2.gameObject.SetActive(false); }

        leftBallVisual.gameObject.SetActive(false);
        rightBallVisual.gameObject.SetActive(false);

        if (tower1Audio != null) tower1Audio.Stop();
        if (tower2Audio != null) tower2Audio.Stop();

        // A longer 1.5 s fade than on failure; volume is left at 0 until step 1 of the next run
        // resets it.
        if (machineAmbientAudio != null) machineAmbientAudio.DOFade(0f, 1.5f).OnComplete(() => machineAmbientAudio.Stop());

        EjectMagnet(slot1);
        EjectMagnet(slot2);

        // Cleared before the event fires, so a listener may send a new pulse from its handler.
        isRunning = false;

        // --- УВЕДОМЛЯЕМ ВНЕШНИЙ МИР, ЧТО ВСЁ ГОТОВО ---
        onChargeComplete.Invoke();
    }

    /// <summary>
    /// Skips an empty slot. Otherwise it marks the magnet charged, frees it, hands it back to
    /// physics and kicks it upward; ForceMode.Impulse changes velocity by 7 / mass, so a 1 kg
    /// magnet leaves at 7 units per second.
    /// </summary>
    private void EjectMagnet(MagnetSlot slot)
    {
        if (slot.InsertedMagnet != null)
        {
            slot.InsertedMagnet.isCharged = true; // Магнит считается официально заряженным!
            slot.InsertedMagnet.IsLocked = false;
            slot.InsertedMagnet.IsBusy = false;
            slot.InsertedMagnet.RigidBody.isKinematic = false;
            slot.InsertedMagnet.RigidBody.AddForce(Vector3.up * 7f, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Does nothing if either the source or the clip is null; otherwise it swaps the clip and
    /// restarts it looping from the beginning.
    /// </summary>
    private void PlayLoopOn(AudioSource source, AudioClip clip)
    {
        if (source != null && clip != null)
        {
            source.clip = clip;
            source.loop = true;
            source.Play();
        }
    }

    // ==========================================================
    // ВИЗУАЛИЗАЦИЯ ПУТИ В СЦЕНЕ
    // ==========================================================
    private void OnDrawGizmos()
    {
        // Colours mark the route: yellow for cable, red for gap jumps, cyan for the left branch
        // and magenta for the right. Because prev is set even to a null point, a null entry leaves
        // a break on both sides in the drawing, while at run time the ball simply skips it.
        Gizmos.color = Color.yellow;
        Transform prev = startPoint;

        if (pathToGap != null)
        {
            foreach (var point in pathToGap)
            {
                if (prev != null && point != null) DrawWireSegment(prev, point);
                prev = point;
            }
        }
        if (prev != null && gap1Start != null) DrawWireSegment(prev, gap1Start);

        Gizmos.color = Color.red;
        if (gap1Start != null && gap1End != null) DrawWireSegment(gap1Start, gap1End);

        Gizmos.color = Color.yellow;
        if (gap1End != null && gap2Start != null) DrawWireSegment(gap1End, gap2Start);

        Gizmos.color = Color.red;
        if (gap2Start != null && gap2End != null) DrawWireSegment(gap2Start, gap2End);

        Gizmos.color = Color.yellow;
        prev = gap2End;
        if (pathToSplit != null)
        {
            foreach (var point in pathToSplit)
            {
                if (prev != null && point != null) DrawWireSegment(prev, point);
                prev = point;
            }
        }
        if (prev != null && splitPoint != null) DrawWireSegment(prev, splitPoint);

        Gizmos.color = Color.cyan;
        Transform leftPrev = splitPoint;
        if (leftBranchPath != null)
        {
            foreach (var point in leftBranchPath)
            {
                if (leftPrev != null && point != null) DrawWireSegment(leftPrev, point);
                leftPrev = point;
            }
        }

        Gizmos.color = Color.magenta;
        Transform rightPrev = splitPoint;
        if (rightBranchPath != null)
        {
            foreach (var point in rightBranchPath)
            {
                if (rightPrev != null && point != null) DrawWireSegment(rightPrev, point);
                rightPrev = point;
            }
        }
    }

    /// <summary>
    /// Draws the segment plus a 0.3-radius sphere at each end, so every inner waypoint gets its
    /// sphere twice.
    /// </summary>
    private void DrawWireSegment(Transform from, Transform to)
    {
        Gizmos.DrawLine(from.position, to.position);
        Gizmos.DrawWireSphere(from.position, 0.3f);
        Gizmos.DrawWireSphere(to.position, 0.3f);
    }

    /// <summary>
    /// Places the laser at the emit point and aims it at the target. If the particles have a start
    /// speed above 0.1, their lifetime is set so they die on reaching the target; for example, a
    /// distance of 6 at speed 12 gives 0.5 s. Otherwise the particle is stretched along Z to the
    /// full distance.
    /// </summary>
    private void FireVFXLaser(ParticleSystem laser, Transform emitPoint, Transform targetPoint)
    {
        if (laser == null) return;

        laser.gameObject.SetActive(true);
        laser.transform.position = emitPoint.position;
        laser.transform.LookAt(targetPoint.position);
        float distance = Vector3.Distance(emitPoint.position, targetPoint.position);

        var main = laser.main;
        if (main.startSpeed.constant > 0.1f)
        {
            main.startLifetime = distance / main.startSpeed.constant;
        }
        else
        {
            main.startSize3D = true;
            main.startSizeZMultiplier = distance;
        }

        laser.Play();
    }
}
