using DG.Tweening;
using UnityEngine;

/// <summary>
/// Plays a random clip at a random point in a shell around this object every minDelay..maxDelay
/// seconds. Each clip gets its own temporary object, which fades in, fades out and is destroyed.
/// </summary>
public class AmbientSpawns : MonoBehaviour
{
    [Header("Звуки")]
    public AudioClip[] ambientClips;

    [Header("Тайминги спавна")]
    public float minDelay = 3f;
    public float maxDelay = 10f;

    [Header("Зона спавна (Радиус)")]
    public float minSpawnDistance = 5f;
    public float maxSpawnDistance = 25f;

    [Header("Настройки Аудио")]
    [Range(0f, 1f)] public float targetVolume = 0.6f;
    public float fadeDuration = 1.5f;

    [Header("Эхо и Окружение")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Forest;

    private float nextPlayTime;

    void Update()
    {
        // nextPlayTime starts at 0, so the first sound plays on the first frame.
        if (Time.time >= nextPlayTime)
        {
            PlayRandom3DSound();
            nextPlayTime = Time.time + Random.Range(minDelay, maxDelay);
        }
    }

    private void PlayRandom3DSound()
    {
        // With no clips nothing plays, but the timer in Update still advances.
        if (ambientClips.Length == 0) return;

        // Берем случайную точку на сфере и умножаем на случайную дистанцию
        Vector3 randomDirection = Random.onUnitSphere;
        // The direction covers the whole sphere, so sounds can come from above or below. The
        // distance lies between minSpawnDistance and maxSpawnDistance.
        float randomDistance = Random.Range(minSpawnDistance, maxSpawnDistance);
        Vector3 spawnPos = transform.position + (randomDirection * randomDistance);

        AudioClip randomClip = ambientClips[Random.Range(0, ambientClips.Length)];

        GameObject tempAudioObj = new GameObject("TempAmbientSound_" + randomClip.name);
        tempAudioObj.transform.position = spawnPos;
        // SetParent keeps the world position, and from then on the sound moves with this object.
        tempAudioObj.transform.SetParent(this.transform);

        AudioSource source = tempAudioObj.AddComponent<AudioSource>();
        source.clip = randomClip;
        source.spatialBlend = 1.0f;
        // Doppler is off, so the random pitch below is the only pitch change.
        source.dopplerLevel = 0f;
        source.spread = 0f;
        source.pitch = Random.Range(0.85f, 1.15f);

        // Настройки затухания звука
        source.minDistance = 1f;
        source.maxDistance = maxSpawnDistance; // Звук станет совсем тихим на дальней границе
        source.rolloffMode = AudioRolloffMode.Logarithmic; // Логарифмический спад громкости с расстоянием

        AudioReverbFilter reverbFilter = tempAudioObj.AddComponent<AudioReverbFilter>();
        reverbFilter.reverbPreset = reverbPreset;

        source.volume = 0f;
        source.Play();

        source.DOFade(targetVolume, fadeDuration);

        float fadeOutDuration = fadeDuration;
        // The pitch stretches the clip: 4 s at pitch 0.8 plays for 5 s.
        float playLength = randomClip.length / source.pitch;
        // The fade-out ends at the clip's end. A 5 s clip (at pitch 1) with 1.5 s fades starts
        // fading out at 3.5 s. A clip shorter than fadeDuration, for example 1 s, fades out over
        // its second half, from 0.5 s to 1 s.
        float fadeOutStartTime = playLength - fadeDuration;
        if (fadeOutStartTime < 0)
        {
            fadeOutStartTime = playLength / 2f;
            fadeOutDuration = playLength / 2f;
        }

        // Destroying the object on completion removes the source and its reverb filter together.
        DOTween.Sequence()
            .AppendInterval(fadeOutStartTime)
            .Append(source.DOFade(0f, fadeOutDuration))
            .OnComplete(() => Destroy(tempAudioObj));
    }

    // ВИЗУАЛИЗАЦИЯ: Рисует красную и зеленую сферы в окне Scene
    private void OnDrawGizmosSelected()
    {
        // Красная сфера - минимальная дистанция (внутрь нее звук НЕ спавнится)
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, minSpawnDistance);

        // Зеленая сфера - максимальная дистанция (дальше нее звук НЕ спавнится)
        Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, maxSpawnDistance);
    }
}
