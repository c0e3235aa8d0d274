/*
 * Models a block of ice that melts under heat and shrinks away. ApplyHeat only adds to a pending
 * heat pool. Each frame, ProcessHeat turns that pool into health loss at no more than
 * maxDamagePerSecond while the pool also cools, and below autoMeltThreshold the ice melts on its
 * own at twice that rate. UpdateVisuals scales the model by a smoothed copy of health and jitters
 * it briefly after each heat hit, and UpdateAudio fades a looping melt sound by how hard the ice
 * is melting. At zero health Melt fires OnMelted and destroys the object, while ForceLoadState
 * sets health directly and deactivates the object if that health is zero.
 */
using UnityEngine;
using UnityEngine.Events;

public class IceTarget : MonoBehaviour
{
    [Header("Настройки Прочности")]
    public float iceHealth = 100f; 

    [Header("Настройки Плавности")]
    [Tooltip("Лимит урона в секунду. 20 - оптимально.")]
    public float maxDamagePerSecond = 20f; 
    
    [Tooltip("Скорость остывания")]
    public float coolingSpeed = 50f;

    [Tooltip("Визуальная скорость сжатия модели")]
    public float visualMeltSpeed = 5f;

    [Header("Авто-Добивание (Threshold)")]
    [Tooltip("Если ХП упадет ниже этого процента (0.15 = 15%), лед сам быстро растает.")]
    [Range(0f, 1f)] 
    public float autoMeltThreshold = 0.15f; // 0.15 = последние 15% льда. Настраивай в инспекторе!

    // --- НОВЫЕ ПЕРЕМЕННЫЕ ДЛЯ ЗВУКА ---
    [Header("Звук Таяния")]
    public AudioSource meltAudioSource; 
    [Range(0f, 1f)] public float maxMeltVolume = 1f; 
    public float minMeltPitch = 0.8f; 
    public float maxMeltPitch = 1.2f; 
    [Tooltip("Скорость плавного появления и затухания звука")]
    public float audioFadeSpeed = 5f; 

    [Header("Тряска")]
    [Tooltip("Сила тряски в процентах от размера объекта.")]
    public float shakeIntensity = 0.005f; 
    
    [Header("События")]
    public UnityEvent OnMelted; 

    // --- INTERNAL VARIABLES ---
    private float _currentHealth;
    private float _maxHealth;
    /// <summary>
    /// Heat received but not yet turned into damage; ProcessHeat drains and cools it.
    /// </summary>
    private float _pendingHeat;
    private Vector3 _initialScale;      
    private Vector3 _currentSmoothedScale; 
    private float _shakeTimer;
    /// <summary>
    /// Lags behind _currentHealth so the shrink looks smooth, and it is what drives the scale.
    /// </summary>
    private float _visualHealth; 
    private Vector3 _initialPosition; 
    
    // Переменная для плавного управления звуком
    private float _targetAudioIntensity; 

    private void Start()
    {
        _maxHealth = iceHealth; 
        _currentHealth = iceHealth;
        _visualHealth = _currentHealth; 
        
        _initialScale = transform.localScale;
        _initialPosition = transform.localPosition;

        // --- ИНИЦИАЛИЗАЦИЯ АУДИО ---
        if (meltAudioSource != null)
        {
            meltAudioSource.loop = true;
            meltAudioSource.volume = 0f; 
            // The loop plays silently from the start, and UpdateAudio only changes its volume and
            // pitch.
            if (!meltAudioSource.isPlaying) meltAudioSource.Play(); 
        }
    }

    private void Update()
    {
        // Order matters here, because ProcessHeat sets the intensity that UpdateAudio reads in the
        // same frame.
        ProcessHeat();
        UpdateVisuals(); 
        UpdateAudio(); // Вызов метода обновления звука
    }

    public void ApplyHeat(float heatAmount)
    {
        // Heat that arrives after melting is dropped, and each hit also restarts the 0.2 s shake.
        if (_currentHealth <= 0) return;
        _pendingHeat += heatAmount; 
        _shakeTimer = 0.2f;
    }

    private void ProcessHeat()
    {
        if (_currentHealth <= 0) return;

        // Intensity is reset every frame, so the sound stays up only while heat keeps arriving.
        _targetAudioIntensity = 0f; // По умолчанию таяния нет, тишина

        // --- ЛОГИКА АВТО-ДОБИВАНИЯ ---
        if ((_currentHealth / _maxHealth) < autoMeltThreshold)
        {
            // Auto-melt ignores pending heat, and with maxDamagePerSecond 20 it costs 40 health
            // per second, so the last 15 of 100 go in under 0.4 s.
            _currentHealth -= (maxDamagePerSecond * 2f) * Time.deltaTime;
            _targetAudioIntensity = 1f; // Авто-добивание всегда на максимальной громкости
        }
        else
        {
            // Обычное чтение очереди тепла
            if (_pendingHeat > 0)
            {
                // Example with pending 30, maxDamagePerSecond 20, coolingSpeed 50 and a 0.02 s
                // frame: damage 0.4 leaves pending 29.6, then cooling takes 1 more to 28.6, so one
                // burst of 30 lasts about 0.43 s and does about 8.6 damage.
                float maxTick = maxDamagePerSecond * Time.deltaTime;
                float actualDamage = Mathf.Min(_pendingHeat, maxTick);
                
                _currentHealth -= actualDamage;
                _pendingHeat -= actualDamage;

                // Рассчитываем интенсивность звука: если max тик (20 * DT), интенсивность = 1
                // A paused game (deltaTime 0) gives 0/0: it counts as no melting.
                _targetAudioIntensity = maxTick > 0f ? actualDamage / maxTick : 0f; 
            }

            // Остывание
            if (_pendingHeat > 0)
            {
                // Cooling runs after damage in the same frame, so heat must keep arriving to keep
                // melting at full rate.
                _pendingHeat -= coolingSpeed * Time.deltaTime;
                if (_pendingHeat < 0) _pendingHeat = 0;
            }
        }

        // Melt runs once, because the early return stops ProcessHeat once health is at or below
        // zero.
        if (_currentHealth <= 0) Melt();
    }

    // --- НОВЫЙ МЕТОД: ВСЯ МАГИЯ ЗВУКА ЗДЕСЬ ---
    private void UpdateAudio()
    {
        if (meltAudioSource == null) return;

        // The clamp keeps the volume factor in range when the last frame pushed health below zero.
        float healthPercent = Mathf.Clamp01(_currentHealth / _maxHealth);
        
        // 1. Умножаем целевую громкость на процент ХП. 
        // Если лед тает, но пропадает, громкость все равно упадет до тишины.
        float finalTargetVolume = _targetAudioIntensity * maxMeltVolume * healthPercent;
        
        // Питч в любом случае лучше привязать к интенсивности нагрева
        float targetPitch = Mathf.Lerp(minMeltPitch, maxMeltPitch, _targetAudioIntensity);

        // 2. Плавно интерполируем
        meltAudioSource.volume = Mathf.Lerp(meltAudioSource.volume, finalTargetVolume, Time.deltaTime * audioFadeSpeed);
        // Volume and pitch each close a Time.deltaTime * audioFadeSpeed share of their gap per
        // frame, e.g. 10% at speed 5 and 0.02 s.
        meltAudioSource.pitch = Mathf.Lerp(meltAudioSource.pitch, targetPitch, Time.deltaTime * audioFadeSpeed);
    }

    private void UpdateVisuals()
    {
        // With visualMeltSpeed 5 at 0.02 s per frame, the shown health closes 10% of its gap to
        // real health each frame.
        _visualHealth = Mathf.Lerp(_visualHealth, _currentHealth, Time.deltaTime * visualMeltSpeed);
        float t = Mathf.Clamp01(_visualHealth / _maxHealth);
        
        // The scale is uniform on all axes, e.g. shown health 50 of 100 halves every axis of the
        // starting scale.
        _currentSmoothedScale = _initialScale * t;
        transform.localScale = _currentSmoothedScale;

        if (_shakeTimer > 0)
        {
            // The offset is a random point within a sphere of radius shakeIntensity in local
            // units, picked anew each frame around the stored start position.
            transform.localPosition = _initialPosition + (Random.insideUnitSphere * shakeIntensity);
            _shakeTimer -= Time.deltaTime;
        }
        else
        {
            // Resetting every frame keeps the ice from drifting away from its start position.
            transform.localPosition = _initialPosition;
        }
    }

    private void Melt()
    {
        transform.localScale = Vector3.zero;
        // The smoothed scale follows, so UpdateVisuals keeps the ice at zero.
        _visualHealth = 0f;
        
        // Останавливаем звук, когда полностью растаяли
        if (meltAudioSource != null) meltAudioSource.Stop(); 
        
        OnMelted.Invoke(); 
        // The short delay comes after OnMelted listeners have already run.
        Destroy(gameObject, 0.1f); 
    }

    /// <summary>
    /// Exposes the true health, not the smoothed one.
    /// </summary>
    public float CurrentHealth => _currentHealth;

    public void ForceLoadState(float savedHealth)
    {
        // Start must have run first, since the ratio and scale below use _maxHealth and
        // _initialScale set there.
        _currentHealth = savedHealth;
        // Shown health jumps with real health, so there is no shrink animation from the old value,
        // and pending heat is dropped too.
        _visualHealth = savedHealth; 
        _pendingHeat = 0f; 

        if (_currentHealth <= 0)
        {
            transform.localScale = Vector3.zero;
            
            if (meltAudioSource != null) meltAudioSource.Stop();
            
            OnMelted?.Invoke(); 
            // A melted block is deactivated here instead of destroyed, and OnMelted still fires so
            // listeners match the melted state.
            gameObject.SetActive(false);
        }
        else
        {
            float t = Mathf.Clamp01(_currentHealth / _maxHealth);
            transform.localScale = _initialScale * t;
        }
    }
}
