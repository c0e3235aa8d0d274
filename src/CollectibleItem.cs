/*
 * A pickup that spins in place and hums on a loop until a collider belonging to a walker
 * controller touches it. Start sets up the looping sound and a random phase, and Update turns the
 * object around a slowly drifting axis. OnTriggerEnter screens colliders and calls Collect, which
 * plays the pickup sound and particles, tells the HUD which slot to light, hides every child
 * collider and renderer, then destroys the object either straight away after a delay or after
 * fading out the loop. The isCollected flag stops Update, OnTriggerEnter and Collect from acting
 * again after the first pickup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CollectibleItem : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Порядковый номер от 0 до 9. Определяет, какая лампочка загорится на панели.")]
    [Range(0, 9)]
    public int collectibleID;
    /// <summary>
    /// Overwritten in Start with a value from 0 to 100, so any value set in the Inspector has no
    /// effect at runtime; it only shifts the phase of the three waves in Update.
    /// </summary>
    public float randomSeed;

    [Header("Вращение")]
    public float baseRotationSpeed = 100f;

    [Header("Фоновый звук")]
    public AudioClip loopSound;
    [Tooltip("Громкость зацикленного звука")]
    [Range(0f, 1f)]
    public float loopVolume = 0.3f;

    [Tooltip("Минимальный pitch для легкого разнообразия")]
    public float minPitch = 0.95f;

    [Tooltip("Максимальный pitch для легкого разнообразия")]
    public float maxPitch = 1.05f;

    [Tooltip("Запускать loop со случайного места, чтобы collectibles не звучали синхронно")]
    public bool randomizeLoopStartTime = true;

    [Header("Подбор")]
    public AudioClip pickupSound;
    [Tooltip("Громкость звука подбора")]
    [Range(0f, 1f)]
    public float pickupVolume = 1f;

    [Tooltip("Префаб с Particle System, который появится при взятии")]
    public GameObject pickupParticlesPrefab;

    [Tooltip("Как быстро затухает loop после подбора")]
    public float loopFadeOutDuration = 0.2f;

    [Tooltip("Через сколько секунд уничтожить объект после подбора")]
    public float destroyDelayAfterPickup = 0.25f;

    private AudioSource loopAudio;
    private bool isCollected = false;

    private void Start()
    {
        // Случайное смещение для плавающей левитации
        randomSeed = Random.Range(0f, 100f);

        loopAudio = GetComponent<AudioSource>();
        // Without a loop clip the source is left untouched, and Collect will usually take the
        // plain Destroy path instead of the fade.
        if (loopSound != null)
        {
            loopAudio.clip = loopSound;
            loopAudio.volume = loopVolume;

            // Легкое разнообразие высоты, чтобы предметы не звучали одинаково
            loopAudio.pitch = Random.Range(minPitch, maxPitch);

            loopAudio.loop = true;
            loopAudio.playOnAwake = false;
            loopAudio.Play();
            // The offset is set after Play so that playback jumps to a random point in the clip,
            // for example 1.3 s into a 4 s loop.
            if (randomizeLoopStartTime) loopAudio.time = Random.Range(0f, loopSound.length);
        }
    }

    private void Update()
    {
        if (isCollected)
        {
            return;
        }

        // Динамическая «круговерть» по синусоиде/косинусоиде
        float tX = Mathf.Sin(Time.time * 0.5f + randomSeed);
        // The three waves run at 0.5, 0.7 and 0.3 rad/s, so the axis keeps wandering rather than
        // settling into a short repeating cycle.
        float tY = Mathf.Cos(Time.time * 0.7f + randomSeed);
        float tZ = Mathf.Sin(Time.time * 0.3f + randomSeed);

        // Комбинируем в вектор направления и нормализуем
        Vector3 dynamicAxis = new Vector3(tX, tY, tZ).normalized;

        // Строгое вращение вокруг своего центра
        transform.Rotate(dynamicAxis * baseRotationSpeed * Time.deltaTime, Space.World);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isCollected)
        {
            return;
        }

        // Разрешаем trigger от Player-коллайдеров любых детей (например, Walker_Model)
        if (other.CompareTag("Magnet") || other.GetComponent<Magnet>() != null)
        {
            return;
        }

        // The collider itself is checked first and then its parents, so a child collider of the
        // player also counts as the player.
        var walker = other.GetComponent<CMF.AdvancedWalkerController>();
        if (walker == null)
        {
            walker = other.GetComponentInParent<CMF.AdvancedWalkerController>();
        }

        if (walker != null)
        {
            Collect();
        }
    }

    private void Collect()
    {
        if (isCollected)
        {
            return;
        }

        // The flag is raised before any effects run, so a second collider entering in the same
        // frame is turned away by the guard.
        isCollected = true;

        if (pickupSound != null)
        {
            AudioSource.PlayClipAtPoint(pickupSound, transform.position, pickupVolume);
        }

        if (pickupParticlesPrefab != null)
        {
            Instantiate(pickupParticlesPrefab, transform.position, Quaternion.identity);
        }

        // Looked up at pickup time; if there is no HUD, the pickup still plays its effects and
        // destroys itself.
        HUDVisuals hud = FindObjectOfType<HUDVisuals>();
        if (hud != null)
        {
            hud.UnlockCollectible(collectibleID);
        }

        // Чтобы визуально исчезало сразу, выключаем коллайдеры/рендереры до финального Destroy
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }

        // The fade is used only while the loop is audible; otherwise the object waits for the
        // whole destroy delay.
        if (loopAudio != null && loopAudio.isPlaying)
        {
            StartCoroutine(FadeOutLoopAndDestroy());
        }
        else
        {
            Destroy(gameObject, destroyDelayAfterPickup);
        }
    }

    private IEnumerator FadeOutLoopAndDestroy()
    {
        float startVolume = loopAudio.volume;
        float timer = 0f;

        // A duration of zero or less skips the loop and stops the sound at once, so the division
        // below is never reached with a zero divisor.
        while (timer < loopFadeOutDuration)
        {
            timer += Time.deltaTime;
            float normalized = timer / loopFadeOutDuration;
            // On the last frame normalized can go past 1, but Mathf.Lerp clamps it, so the volume
            // never goes below 0.
            loopAudio.volume = Mathf.Lerp(startVolume, 0f, normalized);
            yield return null;
        }

        loopAudio.Stop();

        // Оставшееся время после фейда
        float remainingDelay = Mathf.Max(0f, destroyDelayAfterPickup - loopFadeOutDuration);
        Destroy(gameObject, remainingDelay);
    }
}
