/*
 * Drives a three-position physical lever that sets screen resolution. Dragging moves the handle
 * along slideAxis from vertical mouse motion, and CheckStep turns that position into an index from
 * 0 to 2. When the index changes, it plays a clunk, snaps the handle, applies the resolution and
 * turns the drum, then locks further dragging until the mouse is pressed again. The index is saved
 * to PlayerPrefs on release and restored and applied in Start.
 */
using UnityEngine;
using DG.Tweening;

public class PhysicalLever : MonoBehaviour
{
    public enum LeverType
    {
        Resolution
    }

    [Header("--- ОБЪЕКТ РУЧКИ ---")]
    [Tooltip("Перетащи сюда саму ручку, которая должна ездить.")]
    public Transform handleObj;

    [Header("--- Настройки Слайдера ---")]
    public LeverType type;
    [Tooltip("Ось движения. (0, 1, 0) = Вверх/Вниз. (0, 0, 1) = Вперед/Назад.")]
    public Vector3 slideAxis = new Vector3(0, 1, 0);
    [Tooltip("На сколько метров ручка отъезжает от ЦЕНТРА? (Например 0.05 = 5 см вверх и 5 см вниз)")]
    public float slideDist = 0.05f;
    public float sensitivity = 0.01f;
    public bool invertInput;

    [Header("--- Настройки Барабана ---")]
    public Transform drumObj;
    public Vector3 drumRotationAxis = new Vector3(-1, 0, 0);
    public float drumAnglePerStep = 90f;
    public float drumSpeed = 0.4f;

    [Header("--- Звук ---")]
    public AudioSource leverAudio;
    public AudioClip clunkClip;
    public AudioClip drumSpinClip;

    /// <summary>
    /// Runs from 0 to TotalSteps - 1. The initial 1 is overwritten by LoadValue in Start.
    /// </summary>
    private int _currentIndex = 1;
    /// <summary>
    /// Signed offset along slideAxis from the start position, kept within ±slideDist.
    /// </summary>
    private float _currentSlidePos;
    private Vector3 _startPosition;
    private Quaternion _drumBaseRotation;
    /// <summary>
    /// Set when a step is taken mid-drag, which makes OnMouseDrag ignore input for the rest of that
    /// drag.
    /// </summary>
    private bool _isLocked;
    private const int TotalSteps = 3;

    void Start()
    {
        if (handleObj == null) handleObj = transform;
        // Captured before LoadValue runs, because every handle position is an offset from this
        // local position.
        _startPosition = handleObj.localPosition;

        if (drumObj != null)
            _drumBaseRotation = drumObj.localRotation;

        LoadValue();
    }

    void OnMouseDown() { _isLocked = false; }

    void OnMouseDrag()
    {
        if (_isLocked) return;
        // With slideDist 0.05 and sensitivity 0.01, moving the handle from the centre to an end
        // takes 5 units of accumulated Mouse Y.
        float delta = Input.GetAxis("Mouse Y");
        if (invertInput) delta = -delta;

        _currentSlidePos += delta * sensitivity;

        // Ограничиваем движение рамками (-0.05 ... +0.05)
        _currentSlidePos = Mathf.Clamp(_currentSlidePos, -slideDist, slideDist);

        UpdatePosition();
        CheckStep();
    }

    void OnMouseUp()
    {
        // After a locked step, CheckStep has already snapped the handle. Otherwise the handle
        // returns to the slot of the unchanged index. The index is saved on every release.
        if (!_isLocked) SnapToGrid();
        _isLocked = false;
        SaveValue();
    }

    void UpdatePosition()
    {
        Vector3 offset = slideAxis.normalized * _currentSlidePos;
        handleObj.localPosition = _startPosition + offset;
    }

    void CheckStep()
    {
        // Превращаем позицию (-0.05 ... +0.05) в индекс (0 ... 2)
        float normalized = Mathf.InverseLerp(-slideDist, slideDist, _currentSlidePos);
        // Example with slideDist 0.05: position 0.02 gives 0.7, times 2 is 1.4, so index 1.
        // Position 0.03 gives 0.8, then 1.6, so index 2. A step is taken once the handle passes
        // halfway between slots.
        int targetIndex = Mathf.RoundToInt(normalized * (TotalSteps - 1));

        if (targetIndex != _currentIndex)
        {
            _isLocked = true;
            _currentIndex = targetIndex;

            if (leverAudio != null && clunkClip != null)
            {
                leverAudio.pitch = Random.Range(0.9f, 1.0f);
                leverAudio.PlayOneShot(clunkClip);
            }

            SnapToGrid();
            ApplySetting();
            RotateDrum();
        }
    }

    void SnapToGrid()
    {
        // Центр - это значение индекса 1.
        // (Индекс 1 - 1) * 0.05 = 0
        // Индекс 2 (Макс) -> (2 - 1) * 0.05 = +0.05
        // Индекс 0 (Мин) -> (0 - 1) * 0.05 = -0.05
        float targetPos = (_currentIndex - 1) * slideDist;

        DOTween.To(() => _currentSlidePos, x => _currentSlidePos = x, targetPos, 0.15f)
               .SetEase(Ease.OutBounce)
               .OnUpdate(UpdatePosition);
    }

    void RotateDrum()
    {
        if (drumObj == null) return;

        // With the defaults, indices 0, 1 and 2 turn the drum -90, 0 and +90 degrees from its
        // starting rotation about drumRotationAxis in local space.
        float targetAngle = (_currentIndex - 1) * drumAnglePerStep;
        Quaternion targetRot = _drumBaseRotation * Quaternion.AngleAxis(targetAngle, drumRotationAxis);

        drumObj.DOLocalRotateQuaternion(targetRot, drumSpeed).SetEase(Ease.OutBack);

        if (leverAudio != null && drumSpinClip != null)
            leverAudio.PlayOneShot(drumSpinClip);
    }

    /// <summary>
    /// Indices 0 and 1 use fixed sizes, and index 2 takes the last entry of Screen.resolutions. The
    /// current fullscreen mode is kept in every case.
    /// </summary>
    void ApplySetting()
    {
        if (_currentIndex == 0)
            Screen.SetResolution(1280, 720, Screen.fullScreenMode);
        else if (_currentIndex == 1)
            Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
        else 
        {
            Resolution maxRes = Screen.resolutions[Screen.resolutions.Length - 1];
            Screen.SetResolution(maxRes.width, maxRes.height, Screen.fullScreenMode);
        }
    }

    void SaveValue()
    {
        PlayerPrefs.SetInt("ResolutionSlider", _currentIndex);
        PlayerPrefs.Save();
    }

    void LoadValue()
    {
        // With no saved value the lever starts at index 2, the top slot, and ApplySetting below
        // switches to that resolution at startup.
        _currentIndex = PlayerPrefs.GetInt("ResolutionSlider", 2);

        // Высчитываем позицию по новой формуле
        float targetPos = (_currentIndex - 1) * slideDist;
        _currentSlidePos = targetPos;
        UpdatePosition();

        if (drumObj != null)
        {
            float targetAngle = (_currentIndex - 1) * drumAnglePerStep;
            // Set directly, without a tween or the spin sound, so loading does not animate.
            drumObj.localRotation = _drumBaseRotation * Quaternion.AngleAxis(targetAngle, drumRotationAxis);
        }

        ApplySetting();
    }
}
