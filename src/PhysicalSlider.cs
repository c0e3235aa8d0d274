/*
 * Maps a dragged knob to one of four settings: master volume, mouse sensitivity, brightness or
 * field of view. Dragging raycasts the cursor onto a plane that contains the movement axis and
 * clamps the knob to slideLength around its start position. The offset becomes currentValuePercent
 * in 0..1, which ApplySetting converts and applies on every drag frame. A looping sound follows
 * the drag, with its volume driven by smoothed knob speed and its pitch by position. The percent
 * is saved to PlayerPrefs under the setting's name on release and restored in Start.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using DG.Tweening;
using CMF;

public class PhysicalSlider : MonoBehaviour
{
    public enum SettingType
    {
        MasterVolume,
        MouseSensitivity,
        Brightness,
        FOV
    }

    public enum MovementAxis { X, Y, Z }

    [Header("--- Настройки ---")]
    public SettingType settingType;
    [Tooltip("По какой локальной оси должен ездить ползунок?")]
    public MovementAxis moveAxis;
    public float slideLength = 0.2f;
    public Vector2 outputRange = new Vector2(0f, 1f);

    [Header("--- Ссылки ---")]
    [Tooltip("Перетащи сюда PlayerCamera (ту же, что и в PauseMenuController)")]
    public Camera playerCamera;
    [Tooltip("Только для ползунка Яркости")]
    public Volume globalVolume;

    [Header("--- Звук ---")]
    public AudioSource slideAudio;
    [Range(0f, 1f)]
    public float sfxMaxVolume = 0.5f;
    public float fadeDuration = 0.15f;

    [Header("--- Питч ---")]
    public bool enablePitchBend = true;
    public float pitchMin = 0.8f;
    public float pitchMax = 1.2f;

    private Vector3 _startLocalPos;
    private Plane _dragPlane;
    private Vector3 _offset;
    /// <summary>
    /// Normalised knob position: 0 at the negative end of the axis and 1 at the positive end. This
    /// is the value that is saved and loaded.
    /// </summary>
    private float currentValuePercent = 0.5f;

    /// <summary>
    /// _lastPercent and _currentSpeed measure how fast the knob moves, in percent per second, to
    /// set the slide sound's volume.
    /// </summary>
    private float _lastPercent;
    private float _currentSpeed = 0f;

    /// <summary>
    /// Looked up only for Brightness. Otherwise it stays null and ApplySetting skips brightness.
    /// </summary>
    private ColorAdjustments _colorAdjustments;

    void Start()
    {
        // Если камера не назначена в инспекторе, берем главную (осторожно при мультиплеере)
        if (playerCamera == null)
            playerCamera = Camera.main;

        if (playerCamera == null)
            Debug.LogError($"[PhysicalSlider] На объекте {gameObject.name} не назначена Player Camera!");

        // Captured before LoadValue moves the knob, so the knob's scene position becomes the
        // centre of travel and the 0.5 point.
        _startLocalPos = transform.localPosition;

        // The volume slider plays at a fixed faded-in volume with a random pitch instead of a
        // position-based pitch.
        if (settingType == SettingType.MasterVolume)
            enablePitchBend = false;

        if (settingType == SettingType.Brightness && globalVolume != null)
        {
            if (!globalVolume.profile.TryGet(out _colorAdjustments))
                Debug.LogError("На Global Volume нет эффекта Color Adjustments! Добавь его.");
        }

        // Because the sound loops at zero volume, it is silent until a drag raises it.
        if (slideAudio != null)
        {
            slideAudio.loop = true;
            slideAudio.playOnAwake = false;
            slideAudio.volume = 0f;
        }

        LoadValue();
    }

    void OnMouseDown()
    {
        if (playerCamera == null) return; // Защита, если камера не подцеплена

        // The plane goes through the knob, holds the movement axis and faces the camera as far as
        // it can. _offset keeps the grab point under the cursor so the knob does not jump on the
        // first drag.
        Vector3 axis = transform.parent.TransformDirection(moveAxis == MovementAxis.X ? Vector3.right : moveAxis == MovementAxis.Y ? Vector3.up : Vector3.forward);
        _dragPlane = new Plane(Vector3.ProjectOnPlane(playerCamera.transform.forward, axis), transform.position);

        Ray ray = playerCamera.ScreenPointToRay(Input.mousePosition);

        if (_dragPlane.Raycast(ray, out float enter))
            _offset = transform.position - ray.GetPoint(enter);

        // Resets the speed baseline so the first drag frame does not read a jump from an old
        // position.
        _lastPercent = currentValuePercent;

        if (slideAudio != null)
        {
            // DOKill cancels a fade-out still running from the last release, so its Stop callback
            // cannot cut off this play.
            slideAudio.DOKill();
            slideAudio.Play();

            if (settingType == SettingType.MasterVolume)
            {
                // SetUpdate(true) runs the fade on unscaled time, so it still plays when
                // Time.timeScale is 0.
                slideAudio.DOFade(sfxMaxVolume, fadeDuration).SetUpdate(true);
                slideAudio.pitch = Random.Range(0.95f, 1.05f);
            }
            else
            {
                slideAudio.volume = 0f;
            }
        }
    }

    void OnMouseDrag()
    {
        if (playerCamera == null) return; // Защита

        Ray ray = playerCamera.ScreenPointToRay(Input.mousePosition);

        if (_dragPlane.Raycast(ray, out float enter))
        {
            Vector3 mouseWorldPos = ray.GetPoint(enter);
            // The grab offset is re-applied and the point is moved into the parent's space, the
            // same space as localPosition.
            Vector3 targetLocalPos = transform.parent.InverseTransformPoint(mouseWorldPos + _offset);

            float halfLen = slideLength / 2f;
            // Only the chosen axis may move, within ±halfLen of the start. The other two axes are
            // pinned to their start values.
            targetLocalPos.x = (moveAxis == MovementAxis.X) ? Mathf.Clamp(targetLocalPos.x, _startLocalPos.x - halfLen, _startLocalPos.x + halfLen) : _startLocalPos.x;
            targetLocalPos.y = (moveAxis == MovementAxis.Y) ? Mathf.Clamp(targetLocalPos.y, _startLocalPos.y - halfLen, _startLocalPos.y + halfLen) : _startLocalPos.y;
            targetLocalPos.z = (moveAxis == MovementAxis.Z) ? Mathf.Clamp(targetLocalPos.z, _startLocalPos.z - halfLen, _startLocalPos.z + halfLen) : _startLocalPos.z;

            transform.localPosition = targetLocalPos;

            float currentOffset = 0f;
            if (moveAxis == MovementAxis.X) currentOffset = targetLocalPos.x - _startLocalPos.x;
            else if (moveAxis == MovementAxis.Y) currentOffset = targetLocalPos.y - _startLocalPos.y;
            else if (moveAxis == MovementAxis.Z) currentOffset = targetLocalPos.z - _startLocalPos.z;

            // Example: slideLength 0.2 gives a halfLen of 0.1, so an offset of 0.05 maps to 0.75
            // and an offset of -0.1 maps to 0.
            currentValuePercent = Mathf.InverseLerp(-halfLen, halfLen, currentOffset);

            float dt = Time.unscaledDeltaTime;
            if (dt > 0.0001f)
            {
                float instantSpeed = Mathf.Abs(currentValuePercent - _lastPercent) / dt;
                // Smooths the speed by a factor of dt*10. At 60 fps that moves about 17% of the
                // way toward the new reading each frame.
                _currentSpeed = Mathf.Lerp(_currentSpeed, instantSpeed, dt * 10f);
            }
            _lastPercent = currentValuePercent;

            if (slideAudio != null)
            {
                if (enablePitchBend)
                    slideAudio.pitch = Mathf.Lerp(pitchMin, pitchMax, currentValuePercent);

                if (settingType != SettingType.MasterVolume)
                {
                    // Full sfxMaxVolume is reached at half the travel per second. When the knob
                    // stops, the volume falls as the smoothed speed decays.
                    float targetVolume = Mathf.Clamp01(_currentSpeed * 2f) * sfxMaxVolume;
                    slideAudio.volume = targetVolume;
                }
            }

            // Applied on every drag frame, not only on release.
            ApplySetting();
        }
    }

    void OnMouseUp()
    {
        if (slideAudio != null)
        {
            slideAudio.DOKill();
            // Stop runs only after the fade, so the loop fades out before it ends.
            slideAudio.DOFade(0f, fadeDuration).SetUpdate(true).OnComplete(() => slideAudio.Stop());
        }

        SaveValue();
    }

    void ApplySetting()
    {
        float finalValue = currentValuePercent; // Всегда от 0 до 1

        switch (settingType)
        {
            case SettingType.MasterVolume:
                // Only this case and FOV use outputRange. The other settings get the raw 0..1 value
                // or a fixed range.
                AudioListener.volume = Mathf.Lerp(outputRange.x, outputRange.y, finalValue);
                break;

            case SettingType.FOV:
                if (playerCamera != null)
                    playerCamera.fieldOfView = Mathf.Lerp(outputRange.x, outputRange.y, finalValue);
                break;

            case SettingType.Brightness:
                if (_colorAdjustments != null)
                {
                    // Post exposure runs from -1 to 3.5 EV, so the default 0.5 gives 1.25.
                    float evValue = Mathf.Lerp(-1f, 3.5f, finalValue);
                    _colorAdjustments.postExposure.value = evValue;
                }
                break;

            case SettingType.MouseSensitivity:
                // Searches the scene on every call, which means every drag frame, and gives each
                // CameraMouseInput the raw 0..1 value.
                CameraMouseInput[] mouseInputs = Object.FindObjectsOfType<CameraMouseInput>();
                foreach (var mouse in mouseInputs)
                {
                    mouse.SetSensitivity(finalValue);
                }
                break;
        }
    }

    /// <summary>
    /// The key is the enum name, such as "FOV", so all sliders of the same type share one saved
    /// value.
    /// </summary>
    void SaveValue()
    {
        // Строго 0..1
        PlayerPrefs.SetFloat(settingType.ToString(), currentValuePercent);
        PlayerPrefs.Save();
    }

    void LoadValue()
    {
        // With no saved value the result is 0.5, the centre of travel.
        float val = PlayerPrefs.GetFloat(settingType.ToString(), 0.5f);
        currentValuePercent = val;
        float halfLen = slideLength / 2f;

        // Позицию восстанавливаем красиво, но сама игра работает с 0..1
        float moveOffset = Mathf.Lerp(-halfLen, halfLen, val);
        Vector3 newPos = _startLocalPos;

        if (moveAxis == MovementAxis.X) newPos.x += moveOffset;
        else if (moveAxis == MovementAxis.Y) newPos.y += moveOffset;
        else if (moveAxis == MovementAxis.Z) newPos.z += moveOffset;

        transform.localPosition = newPos;
        // Applies the loaded value at startup so the setting takes effect before any drag. It
        // relies on _startLocalPos and _colorAdjustments having been set earlier in Start.
        ApplySetting();
    }
}
