/*
 * Animates a mechanical heart in play mode only. Chamber and vessel scales pulse in one looping
 * DOTween sequence timed from beatsPerMinute. Each piston head runs its own looping stroke with a
 * random speed and phase, and each steam vent fires at random intervals from a coroutine. Initial
 * scales and positions are cached first, so every tween works relative to the transforms as placed
 * in the scene.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections; // Обязательно для корутин частиц

[ExecuteAlways]
public class MechanicalHeartAnimator : MonoBehaviour
{
    [Header("Структура сердца")]
    public Transform[] vessels;                  // Сосуды
    public Transform[] chambers;                 // Главные камеры
    public Transform[] vesselPistonHeads;        // Шляпки поршней сосудов
    public Transform[] chamberPistonHeads;       // Шляпки поршней камер

    [Header("Вентиляция и Выхлопы Пара (Редкие и мощные)")]
    public ParticleSystem[] steamVents;          // Вентиляционные трубы
    
    [Tooltip("Минимальное время между выхлопами (в секундах)")]
    public float minSteamDelay = 15f;
    [Tooltip("Максимальное время между выхлопами")]
    public float maxSteamDelay = 35f;
    [Tooltip("Шанс в процентах (0-100), что труба ВООБЩЕ пшикнет в свой цикл. 100 - пшикает всегда.")]
    public float steamChance = 50f;
    
    /// <summary>
    /// Strength passed to DOPunchScale on a vent's transform each time it fires.
    /// </summary>
    public Vector3 ventPunchForce = new Vector3(0.02f, 0.02f, 0.02f);

    [Header("Ритм Сердца (Камеры)")]
    public float beatsPerMinute = 60f;
    /// <summary>
    /// The Range caps keep the two ratios' sum at most 1, so restTime in StartHeartbeat never goes
    /// negative.
    /// </summary>
    [Range(0.1f, 0.5f)] public float firstBeatRatio = 0.15f;
    [Range(0.1f, 0.5f)] public float secondBeatRatio = 0.25f;
    public float chamberWaveDelay = 0.08f;

    [Header("Деформация Камер")]
    public Vector3 chamberContractScale = new Vector3(0.97f, 1.05f, 0.97f);
    public Ease chamberResetEase = Ease.OutQuad;

    [Header("Деформация Сосудов (Медленное дыхание)")]
    [Tooltip("Ставь ОЧЕНЬ маленькие значения, например 1.01 или 1.02. Иначе кривые Безье сломаются.")]
    public Vector3 vesselExpandScale = new Vector3(1.01f, 1.01f, 1.01f); 
    public float vesselWaveDelay = 0.1f;

    [Header("Настройки Поршней")]
    public Vector3 pistonLocalAxis = new Vector3(0, 0, 1);
    public float pistonStrokeLength = 10f;
    public float minPistonMoveTime = 0.15f;
    public float maxPistonMoveTime = 0.3f;
    public float pistonHoldTime = 0.05f;

    private Sequence heartbeatSequence;
    private Tween[] pistonTweens;
    
    private Vector3[] initChamberScales;
    private Vector3[] initVesselScales;
    private Vector3[] initVesselPistons;
    private Vector3[] initChamberPistons;
    
    private float[] editorVentTimers;

    void Start()
    {
        // Start does nothing in edit mode despite ExecuteAlways; CacheInitialTransforms must run
        // before the tween builders, which index its arrays.
        if (Application.isPlaying)
        {
            CacheInitialTransforms();
            StartHeartbeat();
            StartIndependentPistons();
            StartSteamVents();
        }
    }

    void CacheInitialTransforms()
    {
        // Cache arrays match the source arrays' lengths so indices line up; null slots stay
        // Vector3.zero and are skipped by the builders.
        initChamberScales = new Vector3[chambers.Length];
        for (int i = 0; i < chambers.Length; i++)
        {
            if (chambers[i] != null) initChamberScales[i] = chambers[i].localScale;
        }

        initVesselScales = new Vector3[vessels.Length];
        for (int i = 0; i < vessels.Length; i++)
        {
            if (vessels[i] != null) initVesselScales[i] = vessels[i].localScale;
        }

        initVesselPistons = new Vector3[vesselPistonHeads.Length];
        for (int i = 0; i < vesselPistonHeads.Length; i++)
        {
            if (vesselPistonHeads[i] != null) initVesselPistons[i] = vesselPistonHeads[i].localPosition;
        }

        initChamberPistons = new Vector3[chamberPistonHeads.Length];
        for (int i = 0; i < chamberPistonHeads.Length; i++)
        {
            if (chamberPistonHeads[i] != null) initChamberPistons[i] = chamberPistonHeads[i].localPosition;
        }
    }

    void StartHeartbeat()
    {
        // At 60 BPM with ratios 0.15 and 0.25: beat 1 s, contract 0.15 s, expand 0.25 s, active
        // 0.4 s, rest 0.6 s.
        float baseBeatDuration = 60f / beatsPerMinute;
        float contractTime = baseBeatDuration * firstBeatRatio;
        float expandTime = baseBeatDuration * secondBeatRatio;
        float cycleActiveTime = contractTime + expandTime;
        float restTime = baseBeatDuration - cycleActiveTime;

        heartbeatSequence = DOTween.Sequence();

        for (int i = 0; i < chambers.Length; i++)
        {
            if (chambers[i] == null) continue;
            // The target is the cached scale multiplied per axis, e.g. (1,1,1) by (0.97,1.05,0.97)
            // squeezes sideways and stretches up.
            Vector3 targetContract = Vector3.Scale(initChamberScales[i], chamberContractScale);
            float startOffset = i * chamberWaveDelay;

            heartbeatSequence.Insert(startOffset, 
                chambers[i].DOScale(targetContract, contractTime).SetEase(Ease.InOutQuad));
            
            // The chamber returns over expand plus rest time, so with no stagger its two tweens
            // fill exactly one beat; chamber i ends i·chamberWaveDelay later, which lengthens the
            // looped sequence.
            heartbeatSequence.Insert(startOffset + contractTime, 
                chambers[i].DOScale(initChamberScales[i], expandTime + restTime).SetEase(chamberResetEase));
        }

        for (int i = 0; i < vessels.Length; i++)
        {
            if (vessels[i] == null) continue;
            
            Vector3 targetExpand = Vector3.Scale(initVesselScales[i], vesselExpandScale);
            float startOffset = i * vesselWaveDelay;

            // Vessels swell over the chambers' active time and relax over the rest time, also
            // staggered by index.
            heartbeatSequence.Insert(startOffset, 
                vessels[i].DOScale(targetExpand, cycleActiveTime).SetEase(Ease.InOutSine));
                
            heartbeatSequence.Insert(startOffset + cycleActiveTime, 
                vessels[i].DOScale(initVesselScales[i], restTime).SetEase(Ease.InOutSine));
        }

        // Loops forever; one loop lasts until the latest inserted tween ends, one beat plus the
        // largest stagger.
        heartbeatSequence.SetLoops(-1);
    }

    void StartIndependentPistons()
    {
        // The array has room for every head, but count only advances for non-null heads, so
        // trailing entries can stay null; KillAllPistonTweens checks with ?. for that.
        int totalPistons = vesselPistonHeads.Length + chamberPistonHeads.Length;
        pistonTweens = new Tween[totalPistons];
        int count = 0;

        for (int i = 0; i < vesselPistonHeads.Length; i++)
        {
            if (vesselPistonHeads[i] != null)
                pistonTweens[count++] = CreatePistonTween(vesselPistonHeads[i], initVesselPistons[i]);
        }

        for (int i = 0; i < chamberPistonHeads.Length; i++)
        {
            if (chamberPistonHeads[i] != null)
                pistonTweens[count++] = CreatePistonTween(chamberPistonHeads[i], initChamberPistons[i]);
        }
    }

    Tween CreatePistonTween(Transform piston, Vector3 closedPosition)
    {
        // The stroke runs along the normalized local axis from the cached closed position, e.g.
        // axis (0,0,1) and length 10 give closed + (0,0,10).
        Vector3 extendedPosition = closedPosition + (pistonLocalAxis.normalized * pistonStrokeLength);
        // Each piston draws its speed once and a start delay of up to two move times, so pistons
        // drift out of phase.
        float currentMoveDuration = Random.Range(minPistonMoveTime, maxPistonMoveTime);
        float initialDelay = Random.Range(0f, currentMoveDuration * 2f);

        Sequence pistonSeq = DOTween.Sequence();
        pistonSeq.Append(piston.DOLocalMove(extendedPosition, currentMoveDuration).SetEase(Ease.InOutQuad));
        pistonSeq.AppendInterval(pistonHoldTime);
        pistonSeq.Append(piston.DOLocalMove(closedPosition, currentMoveDuration).SetEase(Ease.InOutQuad));
        // One cycle lasts two moves plus two holds, e.g. 0.2 s moves and 0.05 s holds give 0.5 s.
        pistonSeq.AppendInterval(pistonHoldTime);
        pistonSeq.SetLoops(-1);
        pistonSeq.SetDelay(initialDelay);

        return pistonSeq;
    }

    // ВЕНТИЛЯЦИЯ: Случайный выброс пара через корутину
    void StartSteamVents()
    {
        if (steamVents == null) return;

        for (int i = 0; i < steamVents.Length; i++)
        {
            if (steamVents[i] != null)
            {
                StartCoroutine(VentRoutine(steamVents[i]));
            }
        }
    }

    IEnumerator VentRoutine(ParticleSystem vent)
    {
        // Случайная задержка перед самым первым выхлопом, чтобы они не сработали в одну секунду
        yield return new WaitForSeconds(Random.Range(0f, minSteamDelay));

        // The loop has no exit; it ends only when Unity stops the coroutine, such as when this
        // object is disabled or destroyed.
        while (true)
        {
            // Рандомно решаем, пойдет пар в этот раз или подкопит силы
            if (Random.Range(0f, 100f) <= steamChance)
            {
                // Жесткий старт выхлопа
                vent.Play();
                
                // Сброс предыдущих микро-анимаций трубы (если они вдруг накладывались)
                vent.transform.DOComplete();
                
                // Легонький, но ощутимый тактильный удар и дрожь корпуса от выхлопа
                vent.transform.DOPunchScale(ventPunchForce, 0.4f, 2, 1f);
            }

            // Ждем случайное время до следующей потенциальной попытки выхлопа
            float waitTime = Random.Range(minSteamDelay, maxSteamDelay);
            yield return new WaitForSeconds(waitTime);
        }
    }

    void KillAllPistonTweens()
    {
        if (pistonTweens != null)
        {
            // Kill(false) stops without jumping to the end state, leaving transforms where they
            // are.
            foreach (Tween t in pistonTweens) t?.Kill(false);
        }
    }

    void OnDestroy()
    {
        // The heartbeat sequence is null if Start never ran in play mode, hence the ?.
        heartbeatSequence?.Kill(false);
        KillAllPistonTweens();
    }
}
