/*
 * Turns a handle whose speed decays over time. Each magnet touching the trigger adds speed up to a
 * cap. Update rotates the handle and subtracts friction, and events report the start, the stop and
 * a 0..1 speed on every frame in between. StopValve sends a final zero before OnSpinStop.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete serializable subclass lets the float event show up in the inspector.
/// </summary>
[System.Serializable] public class FloatEvent : UnityEvent<float> { }

public class SpinValve : MonoBehaviour
{
    [Header("Настройки Вращения")]
    public Transform handle;
    public float speedBoostPerHit = 360f;
    public float friction = 100f;
    public float maxSpeed = 1000f;
    public Vector3 rotationAxis = new Vector3(0f, 0f, 1f);

    [Header("Звуки Вентиля (Удары)")]
    public AudioSource valveAudioSource;
    public AudioClip[] valveHitSounds;
    [Range(0f, 1f)] public float valveVolume = 0.8f;
    public float valveMinPitch = 0.85f;
    public float valveMaxPitch = 1.15f;

    [Header("События")]
    public UnityEvent OnSpinStart;
    public UnityEvent OnSpinStop;

    [Header("Динамические параметры")]
    [Tooltip("Сюда перетащи Трубу и выбери SteamPipe.SetIntensity. Это событие вызывается каждый кадр.")]
    public FloatEvent OnValveUpdate; // Отдаем float (0..1)

    private float _currentSpeed;
    private bool _isSpinning;

    void Update()
    {
        // Speed is never negative, so at zero Update does nothing until AddMomentum is called
        // again.
        if (_currentSpeed > 0f)
        {
            // Speed is in degrees per second; at 360 around z and 60 fps the handle turns 6
            // degrees per frame.
            handle.Rotate(rotationAxis * _currentSpeed * Time.deltaTime);
            _currentSpeed -= friction * Time.deltaTime;

            // With the defaults, one hit of 360 decays at 100 per second and stops after 3.6
            // seconds.
            if (_currentSpeed <= 0f)
            {
                _currentSpeed = 0f;
                StopValve();
            }
            else
            {
                // Передаем нормализованную скорость (от 0.0 до 1.0)
                float normalized = Mathf.Clamp01(_currentSpeed / maxSpeed);
                OnValveUpdate.Invoke(normalized);
            }
        }
    }

    public void AddMomentum()
    {
        // Only a hit from rest fires OnSpinStart; hits while already spinning just add speed.
        if (_currentSpeed == 0f && !_isSpinning) StartValve();

        _currentSpeed += speedBoostPerHit;
        // Three quick hits of 360 would give 1080, which is capped at 1000.
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0f, maxSpeed);
    }

    private void StartValve()
    {
        _isSpinning = true;
        OnSpinStart.Invoke();
    }

    private void StopValve()
    {
        _isSpinning = false;
        OnValveUpdate.Invoke(0f); // Гарантия нуля
        OnSpinStop.Invoke();
    }

    private void OnTriggerEnter(Collider other)
    {
        var magnet = other.GetComponent<Magnet>();
        // Also finds a Magnet on a parent when the trigger hits a child collider.
        if (magnet == null) magnet = other.GetComponentInParent<Magnet>();

        // Busy magnets are ignored, so they neither play sounds nor add speed.
        if (magnet != null && !magnet.IsBusy)
        {
            magnet.PlayMetalImpactSound();
            PlayRandomValveSound();
            AddMomentum();

            if (magnet.Owner != null)
                magnet.Owner.ForceReturnMagnet(magnet);
        }
    }

    private void PlayRandomValveSound()
    {
        if (valveAudioSource == null || valveHitSounds == null || valveHitSounds.Length == 0) return;
        // The integer Random.Range excludes its upper bound, so every index is valid.
        AudioClip clip = valveHitSounds[Random.Range(0, valveHitSounds.Length)];
        valveAudioSource.pitch = Random.Range(valveMinPitch, valveMaxPitch);
        valveAudioSource.PlayOneShot(clip, valveVolume);
    }
}
