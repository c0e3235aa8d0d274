/*
 * Turns the player's health and temperature into screen and sound feedback every frame: three UI
 * vignette images, a lens distortion override, a camera shake offset and two audio filters.
 * HandleHealthAndDamage detects a hit by comparing health with the value saved on the previous
 * frame. On a hit it sets spike values for flash alpha, target distortion, audio distortion,
 * low-pass cutoff and shake, and these fields are the state the later handlers read in the same
 * Update. Each spike then eases back toward rest. Start has to cache the lens override, the shake
 * rest position and the starting health before this loop runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class DynamicVignette : MonoBehaviour
{
    [Header("Ссылки")]
    public PlayerVitals vitals;
    public Volume globalVolume; 

    [Header("UI Виньетки")]
    public Image damageImg; 
    public Image heatImg;   
    public Image coldImg;   

    [Header("Размер и Прозрачность")]
    public float vignetteScale = 1.1f;   
    public float maxAlpha = 0.85f;
    public float lerpSpeed = 6f;

    [Header("Органичное плавание (UI Jiggle)")]
    public float uiJiggleAmount = 15f;
    public float uiJiggleSpeed = 2f;

    [Header("Тряска Камеры")]
    public Transform shakeTransform;     
    public float hitShakeBaseIntensity = 0.15f;
    public float hitShakeDuration = 0.35f;

    [Header("Пульсация (Warning)")]
    public float damageFlashAmount = 0.35f; 
    public float flashRecoverSpeed = 5f;

    [Header("Искажение (Lens Distortion)")]
    public float distortionSpikeIntensity = -0.3f;
    public float distortionAttackSpeed = 15f;
    public float distortionRecoverSpeed = 4f;

    [Tooltip("Сила искажения при ударе (0 до 1)")]
    public float audioDistortionSpike = 0.6f;
    [Tooltip("Частота приглушения при ударе (Чем ниже, тем глуше. Норма = 22000)")]
    public float audioLowPassSpike = 1500f;
    [Header("Глобальный Звук Урона (На камере)")]
    public AudioDistortionFilter globalDistortion;
    public AudioLowPassFilter globalLowPass;
    /// <summary>
    /// Starts at the unfiltered cutoff. A hit drops it to audioLowPassSpike, and it then eases back
    /// toward 22000.
    /// </summary>
    private float currentAudioLowPass = 22000f;

    private LensDistortion lensDistortion;
    private float lastHealth;
    private float currentFlashAlpha = 0f;
    private float targetDistortion = 0f;
    private float currentAudioDistortion = 0f;

    private float currentHitShakeDuration = 0f;
    private float currentHitShakeIntensity = 0f;
    /// <summary>
    /// Rest position captured in Start. Shake offsets are added to it, and the transform later
    /// eases back to it.
    /// </summary>
    private Vector3 originalShakePos;

    void Start()
    {
        if (vitals != null) lastHealth = vitals.currentHealth;

        if (globalVolume != null && globalVolume.profile != null)
        {
            // TryGet leaves lensDistortion null when the profile has no Lens Distortion override,
            // and ApplyLensDistortion then does nothing.
            globalVolume.profile.TryGet(out lensDistortion);
        }

        if (shakeTransform != null) originalShakePos = shakeTransform.localPosition;

        // Жестко скрываем все слои от фильтра перед самым стартом
        ForceHide(damageImg);
        ForceHide(heatImg);
        ForceHide(coldImg);
    }

    /// <summary>
    /// Applies zero alpha, vignetteScale and a centred position at once, without UpdateLayer's
    /// easing, so layers start invisible instead of fading out.
    /// </summary>
    void ForceHide(Image img)
    {
        if (img == null) return;
        Color c = img.color;
        c.a = 0f;
        img.color = c;
        img.rectTransform.localScale = new Vector3(vignetteScale, vignetteScale, 1f);
        img.rectTransform.anchoredPosition = Vector2.zero;
    }

    void Update()
    {
        if (vitals == null) return;

        HandleHealthAndDamage();
        HandleTemperature();
        ApplyLensDistortion();
        HandleCameraShake();
        ApplyAudioFilters();
    }

    private void HandleHealthAndDamage()
    {
        // Health 40 of 100 gives 0.4. This expects maxHealth to be nonzero.
        float healthPercent = vitals.currentHealth / vitals.maxHealth;

        // Any drop counts as a hit, including the small per-frame temperature damage, so every
        // such frame re-arms all the spikes.
        if (vitals.currentHealth < lastHealth)
        {
            currentFlashAlpha = damageFlashAmount;
            targetDistortion = distortionSpikeIntensity; 
            
            currentAudioDistortion = audioDistortionSpike;
            currentAudioLowPass = audioLowPassSpike;
            
            // Shake grows as health falls. With a base of 0.15 and 40% health, t = 0.6 gives 0.15
            // + 0.6 * (0.375 - 0.15) = 0.285.
            float dynamicShake = Mathf.Lerp(hitShakeBaseIntensity, hitShakeBaseIntensity * 2.5f, (1f - healthPercent));
            StartHitShake(dynamicShake, hitShakeDuration);
        }
        lastHealth = vitals.currentHealth;

        // Плавное восстановление вспышки, искажения и аудио-параметров в дефолтное состояние
        currentFlashAlpha = Mathf.Lerp(currentFlashAlpha, 0f, Time.deltaTime * flashRecoverSpeed);
        targetDistortion = Mathf.Lerp(targetDistortion, 0f, Time.deltaTime * distortionRecoverSpeed);
        
        currentAudioDistortion = Mathf.Lerp(currentAudioDistortion, 0f, Time.deltaTime * distortionRecoverSpeed);
        currentAudioLowPass = Mathf.Lerp(currentAudioLowPass, 22000f, Time.deltaTime * distortionRecoverSpeed);

        float baseAlphaMacro = (1f - healthPercent) * maxAlpha;
        float lowHpWarningFlash = 0f;
        if (healthPercent < 0.5f)
        {
            // Below half health the pulse grows linearly toward zero health. At 25% health,
            // warningStrength is 0.5, so the pulse peaks at 0.05 alpha.
            float warningStrength = 1f - (healthPercent * 2f);
            lowHpWarningFlash = (Mathf.Sin(Time.time * 5f) + 1f) * 0.5f * 0.1f * warningStrength;
        }

        float finalAlpha = Mathf.Clamp01(baseAlphaMacro + currentFlashAlpha + lowHpWarningFlash);
        UpdateLayer(damageImg, finalAlpha);
    }

    private void ApplyAudioFilters()
    {
        if (globalDistortion != null)
        {
            // The Lerp only approaches zero, so the 0.01 threshold is what switches the filter
            // off.
            globalDistortion.enabled = currentAudioDistortion > 0.01f;
            globalDistortion.distortionLevel = currentAudioDistortion;
        }

        if (globalLowPass != null)
        {
            // The cutoff never reaches 22000 exactly, so 21000 is where the filter counts as back
            // to normal and is disabled.
            globalLowPass.enabled = currentAudioLowPass < 21000f;
            globalLowPass.cutoffFrequency = currentAudioLowPass;
        }
    }

    private void HandleTemperature()
    {
        float heatV = 0f;
        if (vitals.currentTemp > vitals.maxSafeTemp)
        {
            // Alpha rises over 30 degrees past the limit. At 85 with a limit of 70, 15 / 30 = 0.5,
            // and times 0.85 that gives 0.425.
            heatV = Mathf.Clamp01((vitals.currentTemp - vitals.maxSafeTemp) / 30f) * maxAlpha;
        }

        float coldV = 0f;
        if (vitals.currentTemp < vitals.minSafeTemp)
        {
            coldV = Mathf.Clamp01((vitals.minSafeTemp - vitals.currentTemp) / 30f) * maxAlpha;
        }

        UpdateLayer(heatImg, heatV);
        UpdateLayer(coldImg, coldV);
    }

    private void UpdateLayer(Image img, float targetAlpha)
    {
        if (img == null) return;

        Color c = img.color;
        c.a = Mathf.Lerp(c.a, targetAlpha, Time.deltaTime * lerpSpeed);
        img.color = c;

        if (c.a > 0.01f)
        {
            // A flash can push alpha above maxAlpha, so the ratio can pass 1; for example, 1 /
            // 0.85 is about 1.18.
            float intensityRatio = c.a / maxAlpha; 
            float offsetX = Mathf.Sin(Time.time * uiJiggleSpeed) * uiJiggleAmount * intensityRatio;
            // The 1.3 factor gives X and Y different periods, so the drift does not trace a plain
            // circle.
            float offsetY = Mathf.Cos(Time.time * uiJiggleSpeed * 1.3f) * uiJiggleAmount * intensityRatio;
            
            img.rectTransform.anchoredPosition = new Vector2(offsetX, offsetY);
        }
        else
        {
            img.rectTransform.anchoredPosition = Vector2.Lerp(img.rectTransform.anchoredPosition, Vector2.zero, Time.deltaTime * lerpSpeed);
        }
    }

    private void ApplyLensDistortion()
    {
        if (lensDistortion == null) return;
        // The intensity approaches the target at attack speed while the target itself decays at
        // recover speed, giving a fast spike and a slower release.
        lensDistortion.intensity.value = Mathf.Lerp(
            lensDistortion.intensity.value, 
            targetDistortion, 
            Time.deltaTime * distortionAttackSpeed
        );
    }

    /// <summary>
    /// Each call replaces any shake in progress instead of adding to it.
    /// </summary>
    public void StartHitShake(float intensity, float duration)
    {
        if (shakeTransform == null) return;
        currentHitShakeIntensity = intensity;
        currentHitShakeDuration = duration;
    }

    private void HandleCameraShake()
    {
        if (shakeTransform == null) return;

        if (currentHitShakeDuration > 0)
        {
            Vector3 offset = Random.insideUnitSphere * currentHitShakeIntensity;
            // Each offset is taken from originalShakePos, so repeated hits never move the rest
            // point. After the duration ends, the position eases back to originalShakePos.
            shakeTransform.localPosition = originalShakePos + offset; 

            currentHitShakeDuration -= Time.deltaTime;
            currentHitShakeIntensity = Mathf.Lerp(currentHitShakeIntensity, 0f, Time.deltaTime * 5f);
        }
        else
        {
            shakeTransform.localPosition = Vector3.Lerp(shakeTransform.localPosition, originalShakePos, Time.deltaTime * 10f);
        }
    }
}
