/*
 * Drives a steam particle effect and a looping hiss. Start records the particle system's rate,
 * speed and size as full-strength values, then silences emission and audio. OpenValve and
 * CloseValve switch emission on or off and fade volume and pitch with DOTween. SetIntensity scales
 * emission, speed, size, volume and pitch between reduced values and those defaults, but only
 * while the valve is open.
 */
using UnityEngine;
using DG.Tweening;

public class SteamPipe : MonoBehaviour
{
    [Header("Сюда перетащи объект с Particle System")]
    public ParticleSystem steamEffect; 
    
    [Header("Аудио Пара")]
    public AudioSource audioSource;
    public AudioClip steamLoop;
    
    [Header("Настройки Аудио")]
    [Range(0f, 1f)] public float maxVolume = 1f;
    // Тон шипения (делается звук ниже/выше по частоте)
    public float minPitch = 0.8f;
    public float maxPitch = 1.2f;
    
    [Tooltip("Время плавного появления/исчезновения звука (для рычага)")]
    public float fadeDuration = 0.5f;

    private float _defaultRate;
    private float _defaultSpeed;
    private bool _isValveOpen = false;
    private float _defaultSize;

    void Start()
    {
        if (steamEffect != null)
        {
            // Read as constants; SetIntensity treats them as the values at percent 1.
            _defaultRate = steamEffect.emission.rateOverTime.constant;
            _defaultSpeed = steamEffect.main.startSpeed.constant;
            _defaultSize = steamEffect.main.startSize.constant;
            
            // Module structs are used through a local copy, and setting its properties changes the
            // particle system itself.
            var emission = steamEffect.emission;
            emission.enabled = false;
        }
        
        if (audioSource != null && steamLoop != null)
        {
            audioSource.clip = steamLoop;
            audioSource.loop = true;
            audioSource.volume = 0f;
        }
    }

    /// <summary>
    /// Вызывать при открытии вентиля (включает пар на стандартный процент)
    /// </summary>
    public void OpenValve()
    {
        if (steamEffect != null)
        {
            var emission = steamEffect.emission;
            emission.enabled = true;
            steamEffect.Play();
            // The open flag is set only when a particle effect exists, so SetIntensity does
            // nothing without one.
            _isValveOpen = true;
        }
        
        // Звук вентиля
        if (audioSource != null)
        {
            // Kills running fades, including a closing fade whose callback would otherwise stop
            // the audio after reopening.
            audioSource.DOKill();
            if (!audioSource.isPlaying) audioSource.Play();
            // SetLink kills the tween when this GameObject is destroyed.
            audioSource.DOFade(maxVolume, fadeDuration).SetLink(gameObject);
            audioSource.DOPitch(maxPitch, fadeDuration).SetLink(gameObject);
        }
    }

    /// <summary>
    /// Вызывать при закрытии вентиля
    /// </summary>
    public void CloseValve()
    {
        if (steamEffect != null)
        {
            var emission = steamEffect.emission;
            emission.enabled = false;
            steamEffect.Stop();
            _isValveOpen = false;
        }
        
        if (audioSource != null)
        {
            audioSource.DOKill();
            audioSource.DOPitch(minPitch, fadeDuration).SetLink(gameObject);
            // Audio stops only once the fade reaches zero; a later OpenValve's DOKill cancels this
            // callback.
            audioSource.DOFade(0f, fadeDuration).OnComplete(() => { audioSource.Stop(); }).SetLink(gameObject);
        }
    }

    /// <summary>
    /// Задаёт интенсивность пара (percent от 0 до 1)
    /// </summary>
    public void SetIntensity(float percent)
    {
        if (steamEffect == null || !_isValveOpen) return;

        // 1. Количество частиц
        var emission = steamEffect.emission;
        // Not clamped: with a default rate of 40, percent 0.5 gives 20 per second and percent 0
        // stops emission.
        emission.rateOverTime = _defaultRate * percent;

        // 2. Скорость вылета и Размер
        var main = steamEffect.main;
        
        // Скорость
        float minSpeed = _defaultSpeed * 0.2f; 
        // Lerp clamps percent to 0 to 1; with a default speed of 5, percent 0.5 gives Lerp(1, 5,
        // 0.5) = 3.
        main.startSpeed = Mathf.Lerp(minSpeed, _defaultSpeed, percent);
        
        // Размер частиц (иммитация высокого давления)
        float minSize = _defaultSize * 0.5f;
        // Size goes from half to full default size.
        main.startSize = Mathf.Lerp(minSize, _defaultSize, percent);

        if (audioSource != null)
        {
            // Stops open and close fades so they don't overwrite the volume and pitch set here.
            audioSource.DOKill();
            audioSource.volume = percent * maxVolume;
            audioSource.pitch = Mathf.Lerp(minPitch, maxPitch, percent);
        }
    }
}
