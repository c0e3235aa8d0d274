/*
 * Handles a clickable button in the world whose Press is triggered from outside. Press ignores
 * calls inside a cooldown measured in unscaled time, plays the click with a random pitch and
 * volume, and restarts a DOTween sequence that punches the moving part and returns it. Only then
 * does it invoke OnClick. The sequence uses unscaled time, so it still plays while timeScale is
 * zero.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events; // для событий OnClick

[RequireComponent(typeof(AudioSource))]
public class WorldButton : MonoBehaviour
{
    public enum ButtonType { None, GoToSettings, GoToCredits, GoToRedButton, ACTIVATE, BackToMenu, ExitGame, Continue, LoadCheckpoint, ExitCover, ReturnToMainMenu }
    public ButtonType type;

    [Header("--- Визуал ---")]
    public Transform movingPart;
    [Header("--- Настройки Анимации ---")]
    public float animationDuration = 0.2f;
    public Vector3 pushDirection = Vector3.zero;
    public Vector3 punchRotation = Vector3.zero; // Теперь это относительный поворот (delta)

    [Header("--- Звук ---")]
    public AudioClip clickClip;

    [Header("--- Задержка (Cooldown) ---")]
    public float clickCooldown = 0.25f; // Задержка в секундах
    /// <summary>
    /// Starting far in the past lets the very first press pass the cooldown check.
    /// </summary>
    private float _lastClickTime = -999f;

    public UnityEvent OnClick;

    private AudioSource _audio;
    /// <summary>
    /// This is kept so that the next Press can kill an animation that is still running.
    /// </summary>
    private Tween _currentTween;
    private Vector3 _initialPos;
    private Quaternion _initialRot;

    void Start()
    {
        _audio = GetComponent<AudioSource>();
        _audio.playOnAwake = false;

        if (movingPart == null) movingPart = transform;
        _initialPos = movingPart.localPosition;
        _initialRot = movingPart.localRotation;
    }

    public void Press()
    {
        // Проверка задержки (защита от спама)
        if (Time.unscaledTime < _lastClickTime + clickCooldown) return;
        // Unscaled time keeps the cooldown working while the game is paused. For example, with a
        // cooldown of 0.25, a press at 10.0 s blocks further presses until 10.25 s.
        _lastClickTime = Time.unscaledTime;

        // 1. ЗВУК
        if (clickClip != null)
        {
            _audio.pitch = Random.Range(0.9f, 1.1f);
            _audio.volume = Random.Range(0.8f, 1.0f);
            _audio.PlayOneShot(clickClip);
        }

        // 2. АНИМАЦИЯ (УМНАЯ)
        // Если анимация уже идет - прерываем её, чтобы возобновить с нажатием
        if (_currentTween != null && _currentTween.IsActive()) _currentTween.Kill(true);
        // Kill(true) jumps the old tween to its end values. The part is then reset to its rest
        // pose so that the relative rotation and move always start from rest, not from a pose that
        // is partly rotated.
        movingPart.localPosition = _initialPos;
        movingPart.localRotation = _initialRot;

        // SetUpdate(true) makes this sequence run on unscaled time.
        Sequence seq = DOTween.Sequence().SetUpdate(true);

        // ВРАЩЕНИЕ: Теперь оно ОТНОСИТЕЛЬНОЕ (RotateMode.LocalAxisAdd)
        if (punchRotation != Vector3.zero)
        {
            // Вращаемся "ВНИЗ" относительно текущей позиции
            seq.Append(movingPart.DORotate(punchRotation, animationDuration * 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuad));
            // Возвращаемся к исходному повороту
            seq.Append(movingPart.DOLocalRotateQuaternion(_initialRot, animationDuration * 0.5f).SetEase(Ease.OutQuad));
        }

        // ДВИЖЕНИЕ: Тоже относительное
        if (pushDirection != Vector3.zero)
        {
            // Join runs alongside the last appended tween. With both effects set and a duration of
            // 0.2, the rotation goes down during 0–0.1 s, the rotation back and the push out run
            // during 0.1–0.2 s, and the push back runs during 0.2–0.3 s.
            seq.Join(movingPart.DOLocalMove(_initialPos + pushDirection, animationDuration * 0.5f).SetEase(Ease.OutQuad));
            seq.Append(movingPart.DOLocalMove(_initialPos, animationDuration * 0.5f).SetEase(Ease.OutQuad));
        }

        // This is stored so the next Press can cut the sequence short.
        _currentTween = seq;

        // 3. ЛОГИКА
        HandleLogic();
    }

    /// <summary>
    /// This runs in the same frame as the press and does not wait for the animation to finish.
    /// </summary>
    private void HandleLogic()
    {
        {
            // Если назначены действия в инспекторе
            OnClick?.Invoke();
        }
    }
}
