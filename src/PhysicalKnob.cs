using UnityEngine;
using DG.Tweening;

/// <summary>
/// Rotary knob that steps through totalSteps positions between -maxAngle and +maxAngle. It applies
/// a setting at each step and stores the raw index. Needs totalSteps of at least 2.
/// </summary>
public class PhysicalKnob : MonoBehaviour
{
    public enum KnobType { GraphicsQuality, Resolution, MaxFPS }

    [Header("--- Настройки ---")]
    public KnobType knobType;
    public int totalSteps = 3; // Для графики и FPS лучше ставить 3.
    public float maxAngle = 60f; // Угол крайнего положения

    [Header("--- Звук ---")]
    public AudioSource knobAudio;
    public AudioClip clickClip;

    // Внутренние переменные
    private int _currentIndex = 0;
    private float _currentRotationAngle = 0f;
    private Quaternion _initialRotation;
    private float _angleOffset;
    private Camera _cam;
    private bool _isLocked = false; // Флаг блокировки для защиты от скачков

    public Vector3 rotationAxis = Vector3.up;

    public bool invertScale = false; // Галка для переворота (поставь её на объект в инспекторе)

    void Start()
    {
        _cam = Camera.main;
        _initialRotation = transform.localRotation;
        LoadValue();
    }

    private void OnMouseDown()
    {
        _isLocked = false;
        float angle = GetMouseAngle();
        // The offset keeps the knob at its current angle on grab, so it does not jump to the
        // cursor's angle.
        _angleOffset = _currentRotationAngle - angle;
    }

    private void OnMouseDrag()
    {
        // Если ручка только что прогнулась и перескочила, ждем отпускания мыши (OnMouseUp)
        if (_isLocked) return;

        // The screen angle wraps at ±180 degrees when the cursor passes straight below the knob,
        // and the 100 degree guard below also drops that wrap.
        float angle = GetMouseAngle() + _angleOffset;

        // --- ЗАЩИТА ОТ ДЖЕРКОВ ---
        // Если из-за пересечения с соседом угол прыгнул слишком далеко (> 100 градусов за кадр)
        // игнорируем это событие
        if (Mathf.Abs(angle - _currentRotationAngle) > 100f) return;

        _currentRotationAngle = Mathf.Clamp(angle, -maxAngle, maxAngle);

        // Вращение во время драга (чтобы было видно, как крутим)
        UpdateRotation();

        CheckStep();
    }

    private void OnMouseUp()
    {
        // When locked, CheckStep has already snapped, so only an unlocked release snaps here.
        if (!_isLocked) SnapToGrid();
        _isLocked = false; // Сброс блокировки

        // Сохранение
        SaveValue();
    }

    private void CheckStep()
    {
        // Maps the angle to the nearest index. With maxAngle 60 and totalSteps 3, an angle of 20
        // gives InverseLerp 0.67; times 2 that is 1.33, so index 1.
        int rawIndex = Mathf.RoundToInt(Mathf.InverseLerp(-maxAngle, maxAngle, _currentRotationAngle) * (totalSteps - 1));

        if (rawIndex != _currentIndex)
        {
            // One drag changes the setting by at most one step. Further motion is ignored until
            // release.
            _isLocked = true; // БЛОКИРУЕМ перетаскивание до отпускания кнопки
            _currentIndex = rawIndex;

            if (knobAudio != null && clickClip != null)
            {
                knobAudio.pitch = Random.Range(0.95f, 1.05f);
                knobAudio.PlayOneShot(clickClip);
            }

            SnapToGrid();
            ApplySetting();
        }
    }

    /// <summary>
    /// Cursor angle around the knob's screen position: 0 straight above, range ±180.
    /// </summary>
    private float GetMouseAngle()
    {
        Vector3 screenPos = _cam.WorldToScreenPoint(transform.position);
        Vector3 dir = Input.mousePosition - screenPos;
        // Зеркалим для ощущения "поднимаем ручку"
        return -Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
    }

    private void UpdateRotation()
    {
        transform.localRotation = _initialRotation * Quaternion.AngleAxis(_currentRotationAngle, rotationAxis);
    }

    private void SnapToGrid()
    {
        // With maxAngle 60 and totalSteps 3 the step is 60, so indexes 0, 1 and 2 sit at -60, 0
        // and 60.
        float step = (maxAngle * 2) / (totalSteps - 1);
        float targetAngle = -maxAngle + (_currentIndex * step);

        DOTween.To(() => _currentRotationAngle, x => _currentRotationAngle = x, targetAngle, 0.1f)
               .SetEase(Ease.OutBounce)
               .OnUpdate(UpdateRotation);
    }

    /// <summary>
    /// The stored position stays raw; invertScale only flips which setting that position means.
    /// </summary>
    private void ApplySetting()
    {
        // --- ВНИМАНИЕ: ИНВЕРСИЯ ИНДЕКСА ---
        // Если галка invertScale установлена, мы переворачиваем значение.
        // Если индекс 0 (левый), становится 2 (правый).
        int logicIndex = invertScale ? (totalSteps - 1 - _currentIndex) : _currentIndex;

        switch (knobType)
        {
            case KnobType.GraphicsQuality:
                // Indexes 0 to 2 choose quality levels 1, 4 and 5. The clamp keeps the level
                // within the levels the project defines.
                int qualityLevel = 1;
                if (logicIndex == 0) qualityLevel = 1;
                else if (logicIndex == 1) qualityLevel = 4;
                else if (logicIndex == 2) qualityLevel = 5;

                qualityLevel = Mathf.Clamp(qualityLevel, 0, QualitySettings.names.Length - 1);
                QualitySettings.SetQualityLevel(qualityLevel, true);
                // The level brings its own vSyncCount, so the VSync latch's saved state goes back on.
                QualitySettings.vSyncCount = PlayerPrefs.GetInt(PhysicalLatchButton.SwitchType.VSync.ToString(), 0);
                break;

            case KnobType.MaxFPS:
                // Те же настройки, используем logicIndex
                int fps = -1;
                if (logicIndex == 0) fps = 30;
                else if (logicIndex == 1) fps = 60;
                else if (logicIndex == 2) fps = 120;
                else fps = -1;

                // Unity ignores targetFrameRate while vSync is on, so the limit holds only while
                // the VSync latch is off; vSync keeps the latch's saved state.
                // An index past 2 gives -1, the platform default rate.
                Application.targetFrameRate = fps;
                QualitySettings.vSyncCount = PlayerPrefs.GetInt(PhysicalLatchButton.SwitchType.VSync.ToString(), 0);
                Debug.Log($"FPS Set to: {fps} (Knob Index: {_currentIndex} -> Inverted: {logicIndex})");
                break;

            case KnobType.Resolution:
                if (logicIndex == 0) Screen.SetResolution(1280, 720, Screen.fullScreenMode);
                else if (logicIndex == 1) Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
                else
                {
                    // Any index past 1 takes the last entry of Screen.resolutions.
                    var res = Screen.resolutions[Screen.resolutions.Length - 1];
                    Screen.SetResolution(res.width, res.height, Screen.fullScreenMode);
                }
                break;
        }
    }

    // --- СИСТЕМА СОХРАНЕНИЙ ---
    private void SaveValue()
    {
        // The key is the knob type name, so two knobs of the same type share one saved index.
        PlayerPrefs.SetInt(knobType.ToString(), _currentIndex);
        PlayerPrefs.Save();
    }

    private void LoadValue()
    {
        // Грузим ТОЛЬКО индекс.
        // Это безопасно: ручка всегда покажет, какую кнопку ты нажимал,
        // но применит он ваниловую или твою настройку в зависимости от галочки invertScale.

        int defaultVal = totalSteps - 1; // Стандартно: последний индекс (справа)

        // Without a saved value the knob starts at the last index. The setting is applied again on
        // every Start.
        _currentIndex = PlayerPrefs.GetInt(knobType.ToString(), defaultVal);

        float step = (maxAngle * 2) / (totalSteps - 1);
        float targetAngle = -maxAngle + (_currentIndex * step);
        _currentRotationAngle = targetAngle;

        UpdateRotation();
        ApplySetting(); // Применяем по индексу (с учетом инверсии)
    }
}
