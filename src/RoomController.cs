/*
 * Runs a checkpoint machine. When the player interacts, or a free Magnet enters its trigger, it
 * becomes the one static active checkpoint, snapshots its resettable objects, passes itself to
 * PlayerDeathHandler.SetCurrentRoom, and plays a DOTween sequence of lever, drum, paper, button
 * and sound animations that ends by ejecting a physical ticket. Activating another instance
 * deactivates the previous one, which turns its display back, pulses its light again, restarts its
 * hint and destroys its tickets. While inactive, a coroutine taps random buttons as a hint when
 * the player is inside a distance band. _isAnimating blocks new activations until the sequence's
 * OnComplete clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class RoomController : MonoBehaviour
{
    /// <summary>
    /// One static field shared by every RoomController; ActivateCheckpoint uses it to find and
    /// deactivate the previously active machine.
    /// </summary>
    public static RoomController GlobalActiveCheckpoint;

    [Header("--- Аудио ---")]
    public AudioSource machineAudioSource;
    public AudioSource leverAudioSource;
    public AudioSource paperAudioSource;
    public AudioSource sfxAudioSource;

    [Header("--- Подсказка (Idle Typing) ---")]
    public float hintActivationDistance = 20f; 
    public float hintStopDistance = 5f;       
    public float idleTypingInterval = 1.5f;   

    private Transform _playerTransform;
    /// <summary>
    /// Handle to the running IdleTypingRoutine, so activation can stop it and deactivation can
    /// replace it.
    /// </summary>
    private Coroutine _idleTypingCoroutine;

    [Tooltip("Зацикленный звук работы аппарата")]
    public AudioClip machineLoopSound;
    [Tooltip("Зацикленный звук вращения рукоятки")]
    public AudioClip leverLoopSound;
    [Tooltip("Зацикленный звук движения бумажной ленты")]
    public AudioClip paperLoopSound;
    
    [Tooltip("Массив звуков нажатия кнопок")]
    public AudioClip[] buttonPressSounds;
    [Tooltip("Звук выплевывания чека")]
    public AudioClip ticketEjectSound;
    
    /// <summary>
    /// Target volumes the loop sources fade up to in PlayMachineAnimation; InitializeAudio starts
    /// them at 0.
    /// </summary>
    [Range(0f, 1f)] public float machineVolume = 0.8f; 
    [Range(0f, 1f)] public float leverVolume = 0.7f;
    [Range(0f, 1f)] public float paperVolume = 0.6f;
    [Range(0f, 1f)] public float sfxVolume = 1f;

    [Header("Настройки Спавна")]
    public Transform spawnPoint;
    /// <summary>
    /// Each entry gets SaveState on every activation and ResetState when ResetRoom is called.
    /// </summary>
    public List<ResettableObject> objectsToReset;

    [Header("Настройки Аппарата")]
    public Transform machineModel;
    public UnityEvent onActivated;

    [Header("--- Анимация Механизмов ---")]
    public Transform lever;
    public Transform mainDrum; 
    public Transform[] buttons;
    public Transform topDisplayCube;

    /// <summary>
    /// Applied with LocalAxisAdd, so each activation turns the lever one more full turn and the
    /// drum three more, starting from where they stopped.
    /// </summary>
    public Vector3 leverRotation = new Vector3(360, 0, 0);
    public Vector3 drumRotation = new Vector3(1080f, 0, 0);
    /// <summary>
    /// Local Y offset added to a button's current height, then undone by a two-loop Yoyo.
    /// </summary>
    public float buttonPressDepth = -0.05f;
    public Vector3 displayRotation = new Vector3(90f, 0, 0);
    public float animationDuration = 1.5f;

    [Header("--- Анимация Бумажной Ленты ---")]
    public Renderer paperRenderer;
    [Tooltip("Название нашего нового свойства в шейдере")]
    public string paperOffsetProperty = "_ManualOffsetY";
    [Tooltip("На сколько сдвинуть текстуру по Y (например -3 или 3)")]
    public float paperScrollAmount = -3f;

    [Header("--- Выдача Билетиков ---")]
    public GameObject ticketPrefab;
    public Transform ticketSpawnPoint;
    public float ticketEjectForce = 2.5f;

    [Header("Лампочка (Индикатор)")]
    public Light indicatorLight;
    public float minLightIntensity = 0.2f;
    public float maxLightIntensity = 2f;
    public float pulseDuration = 1.5f;

    /// <summary>
    /// Ends IdleTypingRoutine's loop, and its value before activation decides whether the display
    /// turns and onActivated fires.
    /// </summary>
    private bool isActivated;
    private bool _isAnimating;
    /// <summary>
    /// Captured in Start before any turn, so DeactivateCheckpoint can undo any number of added
    /// rotations.
    /// </summary>
    private Quaternion _initialDisplayRotation;

    /// <summary>
    /// Tickets in spawn order; EjectTicket destroys the oldest when there are more than MaxTickets,
    /// so at most 5 stay per machine.
    /// </summary>
    private Queue<GameObject> _spawnedTickets = new Queue<GameObject>();
    private const int MaxTickets = 5;

    private void Start()
    {
        InitializeAudio();

        if (topDisplayCube != null)
        {
            _initialDisplayRotation = topDisplayCube.localRotation;
        }

        GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
        if (playerGO != null) _playerTransform = playerGO.transform;

        // Only a machine that is not active pulses its light and runs the idle hint.
        if (!isActivated)
        {
            StartPulsingLight();
            _idleTypingCoroutine = StartCoroutine(IdleTypingRoutine());
        }
    }

    public void Interact()
    {
        // Ignored while the sequence plays, so repeated presses cannot stack tweens or tickets.
        if (_isAnimating) return;
        // Looks up the Player-tagged object on each call instead of using the cached
        // _playerTransform.
        var player = GameObject.FindGameObjectWithTag("Player");
        if (player != null) ActivateCheckpoint(player);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_isAnimating) return;

        // Пытается найти Magnet сначала в этом объекте, а потом у родителей
        Magnet magnet = other.GetComponent<Magnet>();
        // Checks the collider's own object, then its parents, so a Magnet on a parent object still
        // counts.
        if (magnet == null) magnet = other.GetComponentInParent<Magnet>();

        // Если нашли и он свободен
        if (magnet != null && !magnet.IsBusy)
        {
            // Активируем чекпоинт для владельца магнита и возвращаем магнит
            if (magnet.Owner != null)
            {
                // The owner's object gets the checkpoint, then the owner is asked to take this
                // magnet back; a magnet with no owner falls back to Interact and the Player-tagged
                // object.
                ActivateCheckpoint(magnet.Owner.gameObject);
                magnet.Owner.ForceReturnMagnet(magnet);
            }
            else
            {
                Interact();
            }
        }
    }

    private void ActivateCheckpoint(GameObject player)
    {
        // Деактивируем предыдущий чекпоинт, если мы переключаемся на новый
        if (GlobalActiveCheckpoint != null && GlobalActiveCheckpoint != this)
        {
            // The previous machine is reset before the static field moves, so only one stays
            // active; touching the machine that is already active skips this and keeps its
            // tickets.
            GlobalActiveCheckpoint.DeactivateCheckpoint();
        }

        // Запоминаем нас как активный чекпоинт
        GlobalActiveCheckpoint = this;

        // Tells a first activation from a repeat: a repeat still replays the animation and ejects
        // a ticket, but does not turn the display or invoke onActivated.
        bool wasActivated = isActivated;
        isActivated = true;

        // Stops only the hint loop; typing coroutines it already started run to their end.
        if (_idleTypingCoroutine != null) StopCoroutine(_idleTypingCoroutine);

        // Taken on every activation, repeats included, so the reset point is always the latest
        // activation.
        SaveRoomState();

        PlayerDeathHandler playerHandler = player.GetComponent<PlayerDeathHandler>();
        if (playerHandler != null) playerHandler.SetCurrentRoom(this);
        
        PlayMachineAnimation(!wasActivated);
        
        if (indicatorLight != null)
        {
            // DOKill removes the endless pulse tween before the light settles at full intensity
            // over 0.5 s.
            indicatorLight.DOKill();
            indicatorLight.DOIntensity(maxLightIntensity, 0.5f).SetEase(Ease.OutQuad);
        }
        
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.SaveGame();
        }
        
        if (!wasActivated) onActivated?.Invoke();
    }

    public void DeactivateCheckpoint()
    {
        isActivated = false;

        // Плавно возвращаем монитор в исходное положение
        if (topDisplayCube != null)
        {
            // Goes back to the rotation saved in Start, not back by 90 degrees, so any number of
            // added turns is undone.
            topDisplayCube.DOLocalRotateQuaternion(_initialDisplayRotation, 0.8f).SetEase(Ease.InOutBack);
        }

        StartPulsingLight();
        // The idle-typing hint stopped on activation plays again.
        if (_idleTypingCoroutine != null) StopCoroutine(_idleTypingCoroutine);
        // The old reference is stopped first, so two hint loops never run on this machine at once.
        _idleTypingCoroutine = StartCoroutine(IdleTypingRoutine());

        // Очищаем все выданные билеты
        while (_spawnedTickets.Count > 0)
        {
            // The null check skips tickets that Unity has already destroyed elsewhere.
            GameObject ticket = _spawnedTickets.Dequeue();
            if (ticket != null) Destroy(ticket);
        }
    }

    private void PlayMachineAnimation(bool rotateDisplay)
    {
        // Set before the sequence is built and cleared only by its OnComplete.
        _isAnimating = true;
        Sequence seq = DOTween.Sequence();
        float fadeDur = 0.2f;

        // Включаем циклы звуков с нужной громкостью
        if (machineAudioSource && machineLoopSound)
        {
            machineAudioSource.clip = machineLoopSound;
            machineAudioSource.Play();
            // Join on a sequence with nothing appended yet places the tween at time 0, so the
            // fades and mechanism tweens all start together.
            seq.Join(machineAudioSource.DOFade(machineVolume, fadeDur));
        }
        if (leverAudioSource && leverLoopSound)
        {
            leverAudioSource.clip = leverLoopSound;
            leverAudioSource.Play();
            seq.Join(leverAudioSource.DOFade(leverVolume, fadeDur));
        }
        if (paperAudioSource && paperLoopSound)
        {
            paperAudioSource.clip = paperLoopSound;
            paperAudioSource.Play();
            seq.Join(paperAudioSource.DOFade(paperVolume, fadeDur));
        }

        if (lever != null)
            seq.Join(lever.DOLocalRotate(leverRotation, animationDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InOutQuad));

        if (mainDrum != null)
            seq.Join(mainDrum.DOLocalRotate(drumRotation, animationDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InOutQuad));

        // --- АНИМАЦИЯ ЛЕНТЫ ЧЕКА ЧЕРЕЗ SHADER PROPERTY ---
        if (paperRenderer != null)
        {
            // Reads the current offset so each run scrolls on from where the last one ended.
            float startOffset = paperRenderer.material.GetFloat(paperOffsetProperty);
            seq.Join(paperRenderer.material.DOFloat(startOffset + paperScrollAmount, paperOffsetProperty, animationDuration).SetEase(Ease.InOutQuad));
        }

        if (buttons != null && buttons.Length > 0)
        {
            // Eight callbacks spread evenly over the animation; with 1.5 s they fire at 0, 0.1875,
            // 0.375, up to 1.3125 s.
            int pressPulses = 8;
            float pulseTime = animationDuration / pressPulses;
            for (int i = 0; i < pressPulses; i++) seq.InsertCallback(i * pulseTime, PressRandomButtons);
        }

        float audioFadeDelay = 0.3f;
        // The loops fade out over the last 0.3 s (from 1.2 s with the defaults) and are then
        // stopped, so they do not keep playing silently.
        float audioFadeTime = animationDuration - audioFadeDelay;
        
        // Выключаем все зацикленные звуки в самом конце
        if (machineAudioSource) seq.Insert(audioFadeTime, machineAudioSource.DOFade(0f, audioFadeDelay).OnComplete(() => machineAudioSource.Stop()));
        if (leverAudioSource) seq.Insert(audioFadeTime, leverAudioSource.DOFade(0f, audioFadeDelay).OnComplete(() => leverAudioSource.Stop()));
        if (paperAudioSource) seq.Insert(audioFadeTime, paperAudioSource.DOFade(0f, audioFadeDelay).OnComplete(() => paperAudioSource.Stop()));

        // Appended after every tween placed so far, so the ticket comes out once the mechanism and
        // fades have ended.
        seq.AppendCallback(EjectTicket);

        if (rotateDisplay && topDisplayCube != null)
        {
            // Only on a first activation: the display turns 0.2 s after the ticket comes out.
            seq.AppendInterval(0.2f);
            seq.Append(topDisplayCube.DOLocalRotate(displayRotation, 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.OutBack));
        }

        // Join lines the punch up with the last appended step: the start of the display turn when
        // it was added, otherwise the moment of ejection.
        if (machineModel != null) seq.Join(machineModel.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.3f, 10, 1));

        // The only place that clears _isAnimating, which lets Interact and the trigger work again.
        seq.OnComplete(() => { _isAnimating = false; });
    }

    private void PressRandomButtons()
    {
        // The int Random.Range excludes its upper bound, so this gives 1 to 3 presses; the same
        // button can be picked twice, and the IsTweening check skips it while it moves.
        int randomPresses = Random.Range(1, 4);
        for (int i = 0; i < randomPresses; i++)
        {
            Transform item = buttons[Random.Range(0, buttons.Length)];

            // Защита: если кнопка сейчас анимируется, пропускаем нажатие
            if (!DOTween.IsTweening(item))
            {
                if (sfxAudioSource != null && buttonPressSounds != null && buttonPressSounds.Length > 0)
                {
                    AudioClip clip = buttonPressSounds[Random.Range(0, buttonPressSounds.Length)];
                    // The shared sfx source gets a random pitch from 0.9 to 1.1; EjectTicket sets
                    // it back to 1.
                    sfxAudioSource.pitch = Random.Range(0.9f, 1.1f);
                    sfxAudioSource.PlayOneShot(clip, sfxVolume); // Громкость звука нажатия
                }

                float origY = item.localPosition.y;
                // Goes down in 0.06 s and back in 0.06 s; skipping buttons that are still tweening
                // keeps origY at the resting height.
                item.DOLocalMoveY(origY + buttonPressDepth, 0.06f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
            }
        }
    }

    private void EjectTicket()
    {
        // Needs both the prefab and the spawn point; without either, there is no sound and no
        // ticket.
        if (ticketPrefab == null || ticketSpawnPoint == null) return;

        if (sfxAudioSource != null && ticketEjectSound != null)
        {
            sfxAudioSource.pitch = 1f; // Отменяем случайный питч от кнопок
            sfxAudioSource.PlayOneShot(ticketEjectSound, sfxVolume); // Громкость выплевывания чека
        }

        GameObject newTicket = Instantiate(ticketPrefab, ticketSpawnPoint.position, ticketSpawnPoint.rotation);

        // ДОБАВЛЯЕМ ФИЗИКУ
        Rigidbody rb = newTicket.GetComponent<Rigidbody>();
        // A forward impulse along the spawn point, plus a random spin of up to 0.2 on each axis; a
        // prefab with no Rigidbody just appears in place.
        if (rb != null)
        {
            // Выбрасываем вперед
            rb.AddForce(ticketSpawnPoint.forward * ticketEjectForce, ForceMode.Impulse);

            // Добавляем легкое случайное вращение в воздухе для реализма
            rb.AddTorque(new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f)
            ) * 0.2f, ForceMode.Impulse);
        }

        _spawnedTickets.Enqueue(newTicket);

        // For example, the sixth ticket makes the count 6, so the first ticket is dequeued and
        // destroyed.
        if (_spawnedTickets.Count > MaxTickets)
        {
            GameObject oldestTicket = _spawnedTickets.Dequeue();
            if (oldestTicket != null) Destroy(oldestTicket);
        }
    }

    private void StartPulsingLight()
    {
        if (indicatorLight == null) return;
        // Kills the current tween and drops to the minimum, then yoyos up and down forever (-1
        // loops).
        indicatorLight.DOKill();
        indicatorLight.intensity = minLightIntensity;
        indicatorLight.DOIntensity(maxLightIntensity, pulseDuration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    private void InitializeAudio()
    {
        // Loop sources are set to loop and start silent so PlayMachineAnimation can fade them in.
        if (machineAudioSource) { machineAudioSource.loop = true; machineAudioSource.volume = 0f; }
        if (leverAudioSource) { leverAudioSource.loop = true; leverAudioSource.volume = 0f; }
        if (paperAudioSource) { paperAudioSource.loop = true; paperAudioSource.volume = 0f; }
    }

    private IEnumerator IdleTypingRoutine()
    {
        // The condition is checked again after each interval, so the loop also ends on its own
        // once the machine is activated.
        while (!isActivated)
        {
            if (_playerTransform != null)
            {
                float dist = Vector3.Distance(transform.position, _playerTransform.position);
                if (dist < hintActivationDistance && dist > hintStopDistance)
                {
                    // Started as its own coroutine so typing does not delay the interval; at most
                    // 5 presses with 0.25 s gaps take 1.25 s, under the default 1.5 s interval.
                    StartCoroutine(TypeIdleSequenceRoutine());
                }
            }
            yield return new WaitForSeconds(idleTypingInterval);
        }
    }

    private IEnumerator TypeIdleSequenceRoutine()
    {
        if (buttons == null || buttons.Length == 0) yield break;

        // Plays 2 to 5 presses at half the sfx volume, with slightly slower 0.08 s presses and
        // random gaps of 0.08 to 0.25 s.
        int buttonsToPress = Random.Range(2, 6);
        for (int i = 0; i < buttonsToPress; i++)
        {
            Transform item = buttons[Random.Range(0, buttons.Length)];
            
            if (!DOTween.IsTweening(item))
            {
                if (sfxAudioSource != null && buttonPressSounds != null && buttonPressSounds.Length > 0)
                {
                    sfxAudioSource.pitch = Random.Range(0.9f, 1.1f);
                    sfxAudioSource.PlayOneShot(buttonPressSounds[Random.Range(0, buttonPressSounds.Length)], sfxVolume * 0.5f); 
                }
                float origY = item.localPosition.y;
                item.DOLocalMoveY(origY + buttonPressDepth, 0.08f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
            }
            yield return new WaitForSeconds(Random.Range(0.08f, 0.25f));
        }
    }

    /// <summary>
    /// SaveRoomState runs on each activation; both methods go through objectsToReset in list order.
    /// </summary>
    public void SaveRoomState() { foreach (var obj in objectsToReset) { obj.SaveState(); } }
    public void ResetRoom() { foreach (var obj in objectsToReset) { obj.ResetState(); } }
}
