using UnityEngine;
using DG.Tweening;

/// <summary>
/// Lever dragged by vertical mouse motion from 0 to maxAngle. Passing activationThreshold drives it
/// to maxAngle and starts the game sequence. Nothing in this class resets it afterwards.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class GameStartLever : MonoBehaviour
{
    [Header("--- Связи ---")]
    public MenuController menuController;

    [Header("--- Визуал (ВАЖНО) ---")]
    public Transform handlePivot;
    [Header("--- Настройки Рычага ---")]
    public Vector3 rotationAxis = new Vector3(1, 0, 0);
    public float maxAngle = 90f;
    public float sensitivity = 5f;
    [Range(0.5f, 0.95f)] public float activationThreshold = 0.8f;

    [Header("--- Аудио Сурсы ---")]
    [Tooltip("AudioSource для зацикленного звука шестеренок")]
    public AudioSource gearsAudioSource;
    [Tooltip("AudioSource для разовых звуков (стуки)")]
    public AudioSource thudAudioSource;

    [Header("--- Настройки Звука ---")]
    [Range(0f, 1f)] public float maxGearsVolume = 1f;
    [Range(0f, 1f)] public float maxThudVolume = 1f;
    [Tooltip("Насколько быстро звук реагирует на изменение скорости")]
    public float audioFadeSpeed = 10f;
    public float minGearPitch = 0.8f;
    public float maxGearPitch = 1.2f;

    // Звуковые клипы
    public AudioClip gearsLoopClip;
    public AudioClip thudClip;

    bool _isDragging;
    bool _isActivated;
    float _currentAngle;
    Quaternion _initialRotation;

    // Аудио переменные
    private float _targetGearVolume = 0f;
    private float _targetGearPitch = 1f;
    private float _currentDragSpeed = 0f;

    void Start()
    {
        // Without a pivot nothing is set up, including the audio and the menu lookup, and every
        // mouse handler returns early.
        if (handlePivot == null)
        {
            return;
        }

        _initialRotation = handlePivot.localRotation;

        // Авто-поиск меню
        if (menuController == null) menuController = FindObjectOfType<MenuController>();

        // Настройка AudioSource для шестеренок (Loop)
        if (gearsAudioSource != null && gearsLoopClip != null)
        {
            gearsAudioSource.clip = gearsLoopClip;
            gearsAudioSource.loop = true;
            gearsAudioSource.volume = 0f; // Начинаем с тишины
            // The source starts silent. UpdateGearsAudio pauses it on the first frame and plays it
            // again once the volume rises.
            gearsAudioSource.Play();
        }

        // Настройка AudioSource для стука (OneShot)
        if (thudAudioSource != null)
        {
            thudAudioSource.volume = maxThudVolume;
        }
    }

    void Update()
    {
        UpdateGearsAudio();
    }

    // --- ЛОГИКА МЫШИ ---

    void OnMouseDown()
    {
        if (_isActivated || handlePivot == null) return;
        _isDragging = true;
        Cursor.lockState = CursorLockMode.Confined; // Прячем курсор при взаимодействии
        Cursor.visible = false;

        // Убиваем любые анимации возврата, чтобы рычаг мог быть перехвачен
        handlePivot.DOKill();
    }

    void OnMouseDrag()
    {
        if (!_isDragging || _isActivated || handlePivot == null) return;

        // Moving the mouse down gives a positive diff and pulls the lever further.
        float diff = -Input.GetAxis("Mouse Y");

        // Запоминаем скорость для аудио
        if (Mathf.Abs(diff) > 0.01f)
        {
            // Only real movement updates the speed; UpdateGearsAudio decays it between drag
            // events.
            _currentDragSpeed = Mathf.Abs(diff);
        }

        float prevAngle = _currentAngle;
        // Example: a Mouse Y delta of -0.2 with sensitivity 5 adds 10 degrees.
        _currentAngle += diff * sensitivity * 10f;
        _currentAngle = Mathf.Clamp(_currentAngle, 0, maxAngle);

        handlePivot.localRotation = _initialRotation * Quaternion.AngleAxis(_currentAngle, rotationAxis);

        // Проверка срабатывания триггера (Звук удара по пьедесталу при 0)
        if (_currentAngle <= 0.01f && prevAngle > 0.01f)
        {
            PlayThud();
        }

        CheckThreshold();
    }

    void OnMouseUp()
    {
        // Возвращаем курсор в любом случае при отпускании
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (_isDragging && !_isActivated)
        {
            _isDragging = false;
            // Если отпустили мышь, но порог не достигнут - возврат
            if (_currentAngle > 0) ReturnToTop();
        }
    }

    void CheckThreshold()
    {
        // Проверяем порог соотношением угла
        float ratio = _currentAngle / maxAngle;
        // With maxAngle 90 and threshold 0.8, activation happens at 72 degrees.
        if (ratio >= activationThreshold)
        {
            _isDragging = false; // Больше не реагируем на мышь
            ActivateLever();
        }
    }

    // --- ДЕЙСТВИЯ ---

    void ActivateLever()
    {
        if (handlePivot == null || _isActivated) return;
        // Set before the tween so a second call cannot start another tween or call
        // StartGameSequence twice.
        _isActivated = true;
        Cursor.lockState = CursorLockMode.None; // Возвращаем мышь при активации
        Cursor.visible = true;

        PlayThud(); // Звук удара в конце

        // Дожимаем до конца и запускаем переход
        handlePivot.DOLocalRotateQuaternion(_initialRotation * Quaternion.AngleAxis(maxAngle, rotationAxis), 0.15f)
            .SetEase(Ease.OutBounce)
            .OnComplete(() =>
            {
                // Никаких вызовов LoadScene здесь не должно быть!
                if (menuController != null) menuController.StartGameSequence();
            });

        // Шестеренки остановятся сами через Update()
    }

    void ReturnToTop()
    {
        if (handlePivot == null) return;
        PlayThud(); // Лязг при возврате

        handlePivot.DOLocalRotateQuaternion(_initialRotation, 0.4f).SetEase(Ease.OutElastic);
        // The angle resets at once while the pivot is still tweening back, so the next drag counts
        // from 0.
        _currentAngle = 0;
    }

    // --- МЕТОДЫ ЗВУКА ---

    void PlayThud()
    {
        if (thudAudioSource != null && thudClip != null)
        {
            thudAudioSource.pitch = Random.Range(0.9f, 1.1f);
            thudAudioSource.PlayOneShot(thudClip, maxThudVolume);
        }
    }

    void UpdateGearsAudio()
    {
        if (gearsAudioSource == null) return;

        // Если тянем рычаг - звук включается и меняется в зависимости от скорости
        if (_isDragging && !_isActivated)
        {
            // Плавно плавим скорость, чтобы она падала после отпускания мыши (инерция)
            _currentDragSpeed = Mathf.Lerp(_currentDragSpeed, 0f, Time.deltaTime * 15f);

            // Чем быстрее, тем громче и выше тональность
            float speedFactor = Mathf.Clamp01(_currentDragSpeed / 0.1f);
            // Example: a drag speed of 0.05 gives factor 0.5, which means half of maxGearsVolume
            // and a pitch midway between min and max.
            _targetGearVolume = Mathf.Lerp(0f, maxGearsVolume, speedFactor);
            _targetGearPitch = Mathf.Lerp(minGearPitch, maxGearPitch, speedFactor);
        }
        else
        {
            // Если не тянем или уже активировали - гасим звук
            _targetGearVolume = 0f;
            _targetGearPitch = minGearPitch;
            _currentDragSpeed = 0f;
        }

        // Плавная интерполяция
        gearsAudioSource.volume = Mathf.Lerp(gearsAudioSource.volume, _targetGearVolume, Time.deltaTime * audioFadeSpeed);
        gearsAudioSource.pitch = Mathf.Lerp(gearsAudioSource.pitch, _targetGearPitch, Time.deltaTime * audioFadeSpeed);

        // Остановка воспроизведения для экономии ресурсов, если тишина
        if (gearsAudioSource.volume > 0.01f && !gearsAudioSource.isPlaying)
        {
            // Playing above 0.01 and pausing at 0.001 or below leaves a gap, so the source does
            // not toggle every frame around one value.
            gearsAudioSource.Play();
        }
        else if (gearsAudioSource.volume <= 0.001f && gearsAudioSource.isPlaying)
        {
            gearsAudioSource.Pause(); // Или Stop(), но Pause сохраняет позицию в луп-клипе
        }
    }
}
