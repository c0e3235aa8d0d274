using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class GearSystem : MonoBehaviour
{
    [Header("Main Mechanism")]
    public Transform consolePivot; 

    [Header("Gears Settings")]
    public Transform bigGear;
    public Transform smallGear;

    [Header("Physics")]
    public Vector3 rotationAxis = new Vector3(0, 1, 0);
    /// <summary>
    /// Ratios are per console degree. A 10° console turn spins bigGear −10° (opposite) and
    /// smallGear 25°.
    /// </summary>
    public float bigGearRatio = -1f; 
    public float smallGearRatio = 2.5f;

    [Header("Analog Sound Settings")]
    [Tooltip("Максимальная скорость вращения консоли (обычно 150-200). Если звук слишком тихий - уменьши это число.")]
    public float maxSpeedReference = 150f; 
    [Tooltip("Насколько плавно звук реагирует на изменение скорости. Больше число = быстрее реакция.")]
    public float soundInertia = 5f; 

    [Header("Pitch Settings")]
    public float minPitch = 0.85f;
    public float maxPitch = 1.1f;

    private float _lastY;
    private AudioSource _audio;
    private float _smoothedSpeed;

    void Start()
    {
        _audio = GetComponent<AudioSource>();
        
        _audio.loop = true;
        _audio.playOnAwake = true;
        _audio.volume = 0f; // Тишина в покое
        _audio.spatialBlend = 1f; // 3D звук
        _audio.dopplerLevel = 0f; 

        // playOnAwake set here is too late to matter, so the loop is started by hand. Volume 0
        // keeps it silent at rest.
        if (!_audio.isPlaying) _audio.Play();

        // Seeding _lastY avoids a false jump on the first frame.
        if (consolePivot != null)
            _lastY = consolePivot.localEulerAngles.y;
    }

    void Update()
    {
        if (consolePivot == null) return;

        float currentRot = consolePivot.localEulerAngles.y;
        // DeltaAngle wraps, so 359° to 1° reads as +2, not −358.
        float deltaRot = Mathf.DeltaAngle(_lastY, currentRot);

        // 1. ВРАЩЕНИЕ МЕХАНИКИ (с эффектом лифта)
        if (Mathf.Abs(deltaRot) > 0.001f)
        {
            if (bigGear != null) 
                bigGear.Rotate(rotationAxis * (deltaRot * bigGearRatio), Space.Self);
            
            if (smallGear != null) 
                smallGear.Rotate(rotationAxis * (deltaRot * smallGearRatio), Space.Self);
        }

        // 2. ОПРЕДЕЛЯЕМ СКОРОСТЬ (градусы в секунду)
        float currentSpeed = Mathf.Abs(deltaRot) / Time.deltaTime;

        // 3. ПЛАВНОЕ СГЛАЖИВАНИЕ (Инерция звука)
        // Звук не прыгает за физикой слепо, а "разгоняется" до текущей скорости
        _smoothedSpeed = Mathf.Lerp(_smoothedSpeed, currentSpeed, Time.deltaTime * soundInertia);

        // 4. АНАЛОГОВАЯ ДИНАМИКА (Никаких жестких условий if > 0)
        // Нормализуем скорость от 0 до 1 (где 1 = достигли максимальной скорости для звука)
        float normalizedSpeed = Mathf.Clamp01(_smoothedSpeed / maxSpeedReference);

        // ГРОМКОСТЬ: Замулили и сделали очень плавной
        // (используем корень из числа, чтобы изменения громкости были куда заметнее)
        _audio.volume = Mathf.Sqrt(normalizedSpeed); 
        
        // ПИТЧ: Чем быстрее — тем выше тон
        _audio.pitch = Mathf.Lerp(minPitch, maxPitch, normalizedSpeed);

        // Stored last, so the next frame's delta covers exactly one frame.
        _lastY = currentRot;
    }
}
