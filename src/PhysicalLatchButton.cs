/*
 * A mouse-clicked switch for fullscreen or VSync: each click flips the state, slides the button
 * model along pushAxis, fades its emission and light, plays a click and applies and saves the
 * setting. At start the saved value is read from PlayerPrefs and shown at once with a zero-length
 * fade, then applied.
 */
using UnityEngine;
using DG.Tweening;

public class PhysicalLatchButton : MonoBehaviour
{
    [Header("--- Настройки ---")]
    public SwitchType switchType;
    
    [Tooltip("Куда кнопка вдавливается? (Например 0, -1, 0)")]
    public Vector3 pushAxis = new Vector3(0, -1, 0);
    public float pressDepth = 0.02f;

    [Header("--- Визуал ---")]
    [Tooltip("Сама моделька кнопки, которая будет двигаться")]
    public Transform buttonObj; 
    
    [Header("--- Свет ---")]
    [ColorUsage(true, true)] 
    public Color glowColor = new Color(1f, 0.1f, 0.1f) * 4f; 
    public float lightIntensity = 2f;
    public Light buttonLight;

    [Header("--- Звук ---")]
    public AudioSource switchAudio;
    public AudioClip clickOnClip;
    public AudioClip clickOffClip;

    private bool _isOn = false;
    private Camera _cam;
    private Vector3 _startPos;
    private Renderer _ren;

    void Start()
    {
        _cam = Camera.main;
        
        if (buttonObj == null) buttonObj = transform;
        // Read before LoadValue moves the model, so this is always the released position.
        _startPos = buttonObj.localPosition;
        _ren = buttonObj.GetComponent<Renderer>();

        if (_ren) _ren.material.EnableKeyword("_EMISSION");

        LoadValue(); // Загружаем сохранение при старте
    }

    void OnMouseDown()
    {
        ToggleState();
    }

    void ToggleState()
    {
        _isOn = !_isOn;
        
        // Двигаем кнопку вдоль её локальной оси
        Vector3 targetPos = _isOn ? _startPos + (pushAxis.normalized * pressDepth) : _startPos;
        // With pushAxis (0,-1,0) and pressDepth 0.02 the pressed position is 0.02 below the start;
        // the axis is normalized, so only pressDepth sets the travel.
        buttonObj.DOLocalMove(targetPos, 0.15f).SetEase(Ease.OutQuad);

        UpdateGlow(0.15f);

        if (switchAudio != null)
        {
            switchAudio.pitch = Random.Range(0.95f, 1.05f);
            // With no off clip, switching off plays the on clip.
            AudioClip toPlay = _isOn ? clickOnClip : (clickOffClip != null ? clickOffClip : clickOnClip);
            if (toPlay) switchAudio.PlayOneShot(toPlay);
        }

        ApplySetting();
        SaveValue();
    }

    void UpdateGlow(float duration)
    {
        Color targetColor = _isOn ? glowColor : Color.black;
        float targetIntensity = _isOn ? lightIntensity : 0f;

        if (_ren) _ren.material.DOColor(targetColor, "_EmissionColor", duration);
        if (buttonLight) buttonLight.DOIntensity(targetIntensity, duration);
    }

    void ApplySetting()
    {
        switch (switchType)
        {
            case SwitchType.Fullscreen:
                Screen.fullScreenMode = _isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
                Debug.Log($"Fullscreen: {_isOn}");
                break;
            case SwitchType.VSync:
                QualitySettings.vSyncCount = _isOn ? 1 : 0;
                Debug.Log($"VSync: {_isOn}");
                break;
        }
    }

    void SaveValue()
    {
        // The key is the enum name, so two switches of the same type share one saved value.
        PlayerPrefs.SetInt(switchType.ToString(), _isOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    void LoadValue()
    {
        // Without a saved value, Fullscreen starts on and VSync off.
        int defaultVal = (switchType == SwitchType.Fullscreen) ? 1 : 0;
        _isOn = PlayerPrefs.GetInt(switchType.ToString(), defaultVal) == 1;

        Vector3 targetPos = _isOn ? _startPos + (pushAxis.normalized * pressDepth) : _startPos;
        buttonObj.localPosition = targetPos;

        UpdateGlow(0);
        ApplySetting();
    }

    public enum SwitchType { Fullscreen, VSync }
}
