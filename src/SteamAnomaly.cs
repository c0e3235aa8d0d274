/*
 * A steam vent whose trigger box, stretching along local +Z, damages any collider that carries
 * PlayerVitals while it is active. Start sizes the box, mutes the audio, forces the vent off and
 * then starts the coroutine for AmbientRandom or Pattern mode; Manual mode starts none and relies
 * on outside calls to SetSteamActive. SetSteamActive is the single switch: it sets the isActive
 * flag that OnTriggerStay reads, starts or stops the particles, and fades the volume and pitch
 * with DOTween.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SteamAnomaly : MonoBehaviour
{
    public enum SteamMode { AmbientRandom, Pattern, Manual }

    [Header("Режим работы")]
    public SteamMode currentMode = SteamMode.AmbientRandom;

    [Header("Зона поражения (Гизмо)")]
    public float steamLength = 5f;
    public float steamWidth = 1.5f;

    [Header("Настройки урона")]
    public float damagePerSecond = 25f;

    [Header("Тайминги: Рандом (Для декораций)")]
    public Vector2 timeBetweenEruptions = new Vector2(3f, 10f);
    public float randomEruptionDuration = 4f;

    [Header("Тайминги: Паттерн (Для паркура)")]
    public float startDelay = 0f;
    public float patternActiveDuration = 3f;
    public float patternInactiveDuration = 3f;

    [Header("Компоненты")]
    public ParticleSystem steamParticles;
    public AudioSource steamAudio;

    [Header("Настройки Аудио (Плавность)")]
    [Range(0f, 1f)]
    public float maxSteamVolume = 1f;
    public float minPitch = 0.8f;
    public float maxPitch = 1.2f;
    public float audioFadeDuration = 0.5f;

    private bool isActive = false;
    private BoxCollider triggerBox;

    void Start()
    {
        triggerBox = GetComponent<BoxCollider>();
        triggerBox.isTrigger = true;

        // With width 1.5 and length 5 the box is 1.5×1.5×5 centred at z 2.5, so it spans z 0 to 5
        // from the pivot. The sizes are read only here, so changing them later moves the gizmo but
        // not the trigger.
        triggerBox.size = new Vector3(steamWidth, steamWidth, steamLength);
        triggerBox.center = new Vector3(0, 0, steamLength / 2f);

        if (steamAudio != null)
        {
            steamAudio.loop = true;
            steamAudio.volume = 0f; // Начинаем с полной тишины для плавного входа
        }

        // Forces a known starting state; because the volume is already 0, the fade-down makes no
        // sound, and its completion callback stops the source.
        SetSteamActive(false);

        if (currentMode == SteamMode.AmbientRandom)
        {
            StartCoroutine(RandomSteamRoutine());
        }
        else if (currentMode == SteamMode.Pattern)
        {
            StartCoroutine(PatternSteamRoutine());
        }
    }

    private IEnumerator RandomSteamRoutine()
    {
        while (true)
        {
            SetSteamActive(false);
            // x is the shortest wait and y the longest, so the default (3, 10) gives pauses of
            // anywhere from 3 to 10 seconds between bursts.
            float wait = Random.Range(timeBetweenEruptions.x, timeBetweenEruptions.y);
            yield return new WaitForSeconds(wait);

            SetSteamActive(true);
            yield return new WaitForSeconds(randomEruptionDuration);
        }
    }

    private IEnumerator PatternSteamRoutine()
    {
        // After the delay the vent starts in its active phase, so two vents set to 3/3 with delays
        // of 0 and 3 take turns.
        if (startDelay > 0) yield return new WaitForSeconds(startDelay);

        while (true)
        {
            SetSteamActive(true);
            yield return new WaitForSeconds(patternActiveDuration);

            SetSteamActive(false);
            yield return new WaitForSeconds(patternInactiveDuration);
        }
    }

    public void SetSteamActive(bool state)
    {
        isActive = state;

        if (state)
        {
            if (steamParticles != null) steamParticles.Play();

            if (steamAudio != null)
            {
                // Cancelling here also drops the Stop callback of any fade-out still running, so
                // turning the vent back on quickly is not silenced when that old fade would have
                // ended.
                steamAudio.DOKill();

                // The source may still be playing from an unfinished fade-out; it is then faded
                // back up from its current volume rather than restarted.
                if (!steamAudio.isPlaying) steamAudio.Play();

                // Плавное появление и нагнетание звука с учетом жизни объекта
                steamAudio
                    .DOFade(maxSteamVolume, audioFadeDuration)
                    .SetLink(gameObject);

                steamAudio
                    .DOPitch(maxPitch, audioFadeDuration)
                    .SetLink(gameObject);
            }
        }
        else
        {
            if (steamParticles != null) steamParticles.Stop();

            if (steamAudio != null)
            {
                steamAudio.DOKill();

                // Плавное затухание и стравливание давления
                steamAudio
                    .DOPitch(minPitch, audioFadeDuration)
                    .SetLink(gameObject);

                steamAudio
                    .DOFade(0f, audioFadeDuration)
                    .OnComplete(() => steamAudio.Stop())
                    .SetLink(gameObject);
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Damage depends only on this flag, which flips at once, while the sound takes
        // audioFadeDuration to fade.
        if (!isActive) return;

        PlayerVitals vitals = other.GetComponent<PlayerVitals>();
        if (vitals != null)
        {
            // Scaled by the time step, so 25 damage per second with 0.02 s steps deals 0.5 per
            // call.
            vitals.TakeDamage(damagePerSecond * Time.deltaTime);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Vector3 center = new Vector3(0, 0, steamLength / 2f);
        Vector3 size = new Vector3(steamWidth, steamWidth, steamLength);

        Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f);
        Gizmos.DrawCube(center, size);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(center, size);
    }

    private void OnDestroy()
    {
        // Защита от утечек памяти при смене уровней
        if (steamAudio != null) steamAudio.DOKill();
    }
}
