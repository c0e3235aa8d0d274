/*
 * Drives a looping piston that drops, hits, waits and rises, and kills or flattens what it catches
 * on the way down. StartSmashing builds one endless DOTween sequence on the fixed update that
 * changes only _currentLocalY and the _isDangerous and _isRising flags. Each physics step,
 * FixedUpdate reads those values, checks for victims while dangerous and moves the kinematic
 * Rigidbody. JamPiston, called with a Magnet, pauses that sequence and runs JamRoutine, which
 * shakes the model and magnet and resumes the sequence when the jam ends. Looping motor and jam
 * sounds share movementAudioSource, while short hits go to oneshotAudioSource.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(Rigidbody))]
public class HydraulicPress : MonoBehaviour
{
    [Header("Аудио: Источники")]
    public AudioSource movementAudioSource; // Для моторов и зацикленных звуков (вверх, заклинивание)
    public AudioSource oneshotAudioSource;  // Для коротких ударов (вниз) - ЧТОБЫ НЕ ОБРЫВАЛСЯ

    [Header("Аудио: Клипы (Движение)")]
    public AudioClip dropReleaseSound;
    public AudioClip thudSound;
    public AudioClip riseMotorLoop;

    [Header("Заклинивание (Пазл с магнитом)")]
    public bool canBeJammed = false; 
    [Header("Аудио: Заклинивание")]
    public AudioClip jamImpactSound; 
    public AudioClip jamStruggleLoop; 
    public AudioClip jamBreakthroughSound;

    [Header("Настройки движения")]
    public float dropDistance = 4f; 
    public float dropDuration = 0.15f; 
    public float riseDuration = 1.5f; 
    public float waitAtTop = 1f;
    public float waitAtBottom = 0.2f; 

    [Header("Эффекты и Радиус")]
    public float shakeIntensity = 0.3f;
    public float shakeDuration = 0.2f;
    /// <summary>
    /// The thud sound and camera shake happen only when the player is at most this many world units
    /// from the press.
    /// </summary>
    public float maxEffectDistance = 25f; 
    public float riseFadeDuration = 0.2f; // Длительность фейда мотора
        public Transform visualModel; // Сюда закидывай MODEL_HydroPress

    [Header("Громкость (Движение)")]
    [Range(0f, 1f)] public float dropVolume = 1f;
    [Range(0f, 1f)] public float thudVolume = 1f;
    [Range(0f, 1f)] public float riseVolume = 1f;

    [Header("Случайный Питч (Min / Max)")]
    [Tooltip("Питч для сброса пара")]
    public Vector2 dropPitchRange = new Vector2(0.9f, 1.1f);
    [Tooltip("Питч для удара")]
    public Vector2 thudPitchRange = new Vector2(0.85f, 1.1f);
    [Tooltip("Питч для удара об магнит")]
    public Vector2 jamImpactPitchRange = new Vector2(0.9f, 1.15f);
    [Tooltip("Питч для прорыва магнита")]
    public Vector2 jamBreakthroughPitchRange = new Vector2(0.9f, 1.1f);

    [Header("Громкость (Заклинивание)")]
    [Range(0f, 1f)] public float jamImpactVolume = 1f;
    [Range(0f, 1f)] public float jamStruggleVolume = 1f;
    [Range(0f, 1f)] public float jamBreakthroughVolume = 1f;

    /// <summary>
    /// Seconds a magnet must hold the press before it breaks through and is sent back to its owner.
    /// </summary>
    public float jamDuration = 4f; 
    

    // --- INTERNAL ---
    public float jamModelShakeIntensity = 0.1f; 
    /// <summary>
    /// Reused buffer for the overlap check, so only the first 20 colliders found in one step are
    /// handled.
    /// </summary>
    private Collider[] _hitColliders = new Collider[20];
    private Vector3 _startPos;
    private Sequence _pressSequence;
    private BoxCollider _boxCol;
    
    private bool _isJammed = false;
    private bool _isDangerous = false; 
    private bool _isRising = false; 
    
    private Coroutine _jamCoroutine; 
    private Rigidbody _rb;
    
    /// <summary>
    /// Local Y that the sequence tweens; FixedUpdate copies it to the body, so the sequence never
    /// moves the transform itself.
    /// </summary>
    private float _currentLocalY;
    
    // Кэшируем игрока для оптимизации
    private Transform _playerTransform;

    private void Start()
    {
        _boxCol = GetComponent<BoxCollider>();
        _rb = GetComponent<Rigidbody>();
        
        // A kinematic body moved with MovePosition pushes physics objects without being pushed
        // back, and interpolation smooths its motion between the fixed steps where it moves.
        _rb.isKinematic = true;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
        
        // The start pose is stored before the sequence is built because both the drop and rise
        // targets are derived from it.
        _startPos = transform.localPosition;
        _currentLocalY = _startPos.y;

        // Находим игрока один раз при старте
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null) _playerTransform = playerObj.transform;

        StartSmashing();
    }

    private void StartSmashing()
    {
        _pressSequence = DOTween.Sequence();
        // Running on the fixed update keeps the tweened height and the danger flag in step with
        // FixedUpdate, which reads them.
        _pressSequence.SetUpdate(UpdateType.Fixed); 
        _pressSequence.AppendInterval(waitAtTop);

        _pressSequence.AppendCallback(() => 
        {
            // Danger is on only from this callback to the one after the drop tween, so overlaps
            // are checked only while falling.
            _isDangerous = true;
            if (oneshotAudioSource && dropReleaseSound)
            {
                // Pitch is set on the shared source just before PlayOneShot, so each hit gets its
                // own random pitch within the range.
                oneshotAudioSource.pitch = Random.Range(dropPitchRange.x, dropPitchRange.y);
                oneshotAudioSource.PlayOneShot(dropReleaseSound, dropVolume);
            }
        });

        float targetYDown = _startPos.y - dropDistance;
        // InExpo starts almost still and speeds up hard, so most of the travel happens near the
        // end of dropDuration.
        _pressSequence.Append(DOTween.To(() => _currentLocalY, x => _currentLocalY = x, targetYDown, dropDuration)
            .SetEase(Ease.InExpo));

        _pressSequence.AppendCallback(() => 
        {
            // Cleared as soon as the drop tween ends, so a body resting under the waiting or
            // rising press is not hit.
            _isDangerous = false;
            
            // --- ОПТИМИЗАЦИЯ ЗВУКА ---
            // Проверяем дистанцию вручную, без использования Spatial Blend
            if (_playerTransform != null && Vector3.Distance(transform.position, _playerTransform.position) <= maxEffectDistance)
            {
                if (oneshotAudioSource && thudSound)
                {
                    oneshotAudioSource.pitch = Random.Range(thudPitchRange.x, thudPitchRange.y);
                    oneshotAudioSource.PlayOneShot(thudSound, thudVolume);
                }
                if (CameraShaker.Instance != null) CameraShaker.Instance.Shake(shakeDuration, shakeIntensity);
            }
        });

        _pressSequence.AppendInterval(waitAtBottom);

        _pressSequence.AppendCallback(() => 
        {
            // _isRising lets JamRoutine restart the motor sound if a jam ends mid-rise.
            _isRising = true; 
            StartRiseAudio();
        });

        float targetYUp = _startPos.y; 
        _pressSequence.Append(DOTween.To(() => _currentLocalY, x => _currentLocalY = x, targetYUp, riseDuration)
            .SetEase(Ease.InOutSine)); 

        _pressSequence.AppendCallback(() => 
        {
            _isRising = false;
            StopRiseAudio();
        });

        // -1 repeats the whole cycle without end until OnDestroy kills it.
        _pressSequence.SetLoops(-1);
    }

    public void JamPiston(Magnet magnet)
    {
        // A second magnet during an active jam is ignored here, so only one jam runs at a time.
        if (!canBeJammed || _isJammed) return;

            _isJammed = true;
        // Pausing freezes _currentLocalY, and FixedUpdate also skips while jammed, so the piston
        // holds where the magnet caught it.
        _pressSequence.Pause();

        // DOKill drops any motor fade, including a fade-out whose completion would stop the jam
        // loop started next.
        if (movementAudioSource != null) { movementAudioSource.DOKill(); movementAudioSource.Stop(); }
        movementAudioSource?.Stop();

        if (oneshotAudioSource && jamImpactSound)
        {
            oneshotAudioSource.pitch = Random.Range(jamImpactPitchRange.x, jamImpactPitchRange.y);
            oneshotAudioSource.PlayOneShot(jamImpactSound, jamImpactVolume);
        }

        // Any earlier routine is stopped before a new one takes over the same fields and sound
        // source.
        if (_jamCoroutine != null) StopCoroutine(_jamCoroutine);
        _jamCoroutine = StartCoroutine(JamRoutine(magnet));
    }

    private System.Collections.IEnumerator JamRoutine(Magnet magnet)
    {
        // Replaces whatever clip the movement source had with the looping struggle sound at pitch
        // 1.
        PlayLoop(movementAudioSource, jamStruggleLoop, jamStruggleVolume);
        
        Tween shakeTween = null;
        Tween magnetShakeTween = null;
        
        if (visualModel != null)
        {
            shakeTween = visualModel.DOShakePosition(jamDuration, jamModelShakeIntensity, 20, 90)
                                    .SetUpdate(UpdateType.Fixed);
        }

        if (magnet != null)
        {
            magnetShakeTween = magnet.transform.DOShakePosition(jamDuration, jamModelShakeIntensity, 20, 90)
                                                .SetUpdate(UpdateType.Fixed);
        }

        float timer = 0f;
        Vector3 stuckPosition = magnet != null ? magnet.transform.position : Vector3.zero;

        while (timer < jamDuration)
        {
            // The timer counts rendered frames with Time.deltaTime, not fixed steps like the press
            // sequence.
            timer += Time.deltaTime;
            
            // A destroyed magnet ends the jam early, which skips the breakthrough below.
            if (magnet == null) break; 

            // The first 0.3 s covers the default 0.25 s snap tween from PistonJamSlot, so the
            // magnet's travel into place is not taken as slipping.
            if (timer < 0.3f) 
            {
                // В первые 0.3 сек магнит налипает (позиция фиксируется)
                stuckPosition = magnet.transform.position;
            }
            else 
            {
                // Если магнит сдвинулся от точки налипания - он сорвался
                if (Vector3.Distance(magnet.transform.position, stuckPosition) > 0.5f) 
                {
                    // An early break leaves timer below jamDuration, so the magnet is freed
                    // without being forced back.
                    break; 
                }
            }

            yield return null; 
        }

        movementAudioSource?.Stop(); 
        // Kill(true) completes the shake instead of stopping it partway through an offset.
        shakeTween?.Kill(true);
        magnetShakeTween?.Kill(true); // Обязательно останавливаем тряску магнита!

        // Breakthrough needs the full duration, a live magnet and an owner; e.g. with jamDuration
        // 4, a magnet knocked loose at 2 s is freed silently and stays where it is.
        if (timer >= jamDuration && magnet != null && magnet.Owner != null) 
        {
            if (oneshotAudioSource && jamBreakthroughSound)
            {
                oneshotAudioSource.pitch = Random.Range(jamBreakthroughPitchRange.x, jamBreakthroughPitchRange.y);
                oneshotAudioSource.PlayOneShot(jamBreakthroughSound, jamBreakthroughVolume);
            }

            magnet.Owner.ForceReturnMagnet(magnet);
        }

        // The flag is cleared before resuming, so FixedUpdate moves the body again and
        // StopRiseAudio works at the next rise end.
        _isJammed = false;
        
        // The jam stopped the motor loop, so a jam that began during the rise restarts it with a
        // fresh fade-in.
        if (_isRising) StartRiseAudio();
        _pressSequence.Play(); 
        _jamCoroutine = null;
    }

    private void PlayLoop(AudioSource source, AudioClip clip, float volume)
    {
        // A missing source or clip makes this a no-op, which leaves the jam silent.
        if (source && clip)
        {
            source.clip = clip;
            source.loop = true;
            source.volume = volume;
            source.pitch = 1f;
            source.Play();
        }
    }

    private void FixedUpdate()
    {
        // While jammed the body is not moved and nothing is crushed, even if the drop flag is
        // still set.
        if (_boxCol == null || _isJammed || _rb == null) return;

        Vector3 localTarget = transform.localPosition;
        localTarget.y = _currentLocalY;
        // _currentLocalY is in parent space, so it is turned into world space for MovePosition and
        // the overlap test; without a parent, local equals world.
        Vector3 worldTarget = (transform.parent != null) ? transform.parent.TransformPoint(localTarget) : localTarget;

        if (_isDangerous)
        {
            // The overlap is tested where the press will move this step, not where it is now, so a
            // fast drop still catches what lies just ahead.
            Matrix4x4 poseAtTarget = Matrix4x4.TRS(worldTarget, transform.rotation, transform.lossyScale);
            Vector3 checkCenter = poseAtTarget.MultiplyPoint3x4(_boxCol.center);
            // Scaling size by lossyScale gives world half extents, e.g. size (2,1,2) at scale
            // (1,0.5,1) gives (1,0.25,1).
            Vector3 checkHalfExtents = Vector3.Scale(_boxCol.size, transform.lossyScale) * 0.5f;
            
            // For an unrotated press, these two lines keep the top face in place and push the
            // bottom face 0.2 lower, to reach things just under the plate.
            checkHalfExtents.y += 0.1f; 
            checkCenter.y -= 0.1f;

            int count = Physics.OverlapBoxNonAlloc(checkCenter, checkHalfExtents, _hitColliders, transform.rotation);

            for (int i = 0; i < count; i++)
            {
                Collider col = _hitColliders[i];
                PlayerDeathHandler target = col.GetComponent<PlayerDeathHandler>();
                // Parents are also searched, so a hit on a child collider of the player still
                // finds the handler.
                if (target == null) target = col.GetComponentInParent<PlayerDeathHandler>();

                // Player-tagged colliders without a handler also take this branch and are neither
                // killed nor squashed.
                if (target != null || col.CompareTag("Player"))
                {
                    if(target != null) target.Die("Вызвано из другого скрипта (без указания причины)");
                }
                else
                {
                    Rigidbody targetRb = col.GetComponentInParent<Rigidbody>();
                    // Only moving physics bodies are squashed, and kinematic ones, the player and
                    // anything under a ConveyorCombined are skipped.
                    if (targetRb != null && !targetRb.isKinematic && !col.CompareTag("Player") && col.GetComponentInParent<ConveyorCombined>() == null)
                    {
                        Transform targetT = targetRb.transform;
                        // The flag marks a body as squashed once, and later steps of this or later
                        // drops skip it, so its scale does not shrink again.
                        if (targetT.GetComponent<SquashedFlag>() != null) continue;

                        targetT.gameObject.AddComponent<SquashedFlag>();

                        // Zeroing velocity stops the body sliding or spinning away while it
                        // flattens.
                        targetRb.linearVelocity = Vector3.zero;
                        targetRb.angularVelocity = Vector3.zero;
                        
                        Vector3 flatRotation = new Vector3(0, targetT.eulerAngles.y, 0);
                        targetT.DORotate(flatRotation, 0.02f, RotateMode.Fast);
                        float squashDuration = 0.05f;
                        // Height drops to 15% with a floor of 0.1 and width grows by half, e.g.
                        // scale (1,1,1) becomes (1.5,0.15,1.5), and (1,0.4,1) gets height 0.1
                        // because 0.06 is below the floor.
                        float squashHeight = Mathf.Max(targetT.localScale.y * 0.15f, 0.1f);
                        float squashWidthX = targetT.localScale.x * 1.5f;
                        float squashWidthZ = targetT.localScale.z * 1.5f;

                        targetT.DOScale(new Vector3(squashWidthX, squashHeight, squashWidthZ), squashDuration)
                                .SetEase(Ease.OutQuad);
                    }
                }
            }
        }

        // This runs every step the press is not jammed, even at rest, so the body always follows
        // the tweened height.
        _rb.MovePosition(worldTarget);
    }

    /// <summary>
    /// The endless sequence is killed here so its callbacks stop running once the press is gone.
    /// </summary>
    private void OnDestroy() => _pressSequence?.Kill();

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0f, 0f, 0.8f); 
        // The preview uses the current pose rather than _startPos, so it is exact at rest in the
        // editor and moves with the piston in play mode.
        Vector3 targetLocalPos = transform.localPosition - new Vector3(0, dropDistance, 0);
        Vector3 targetWorldPos = (transform.parent != null) ? transform.parent.TransformPoint(targetLocalPos) : transform.position - new Vector3(0, dropDistance, 0);

        Gizmos.DrawLine(transform.position, targetWorldPos);

        BoxCollider col = GetComponent<BoxCollider>();
        if (col != null)
        {
            Matrix4x4 oldMatrix = Gizmos.matrix;
            // This matrix draws the collider box at the drop target with the press rotation and
            // scale, the same region as the overlap test apart from the 0.2 extension.
            Gizmos.matrix = Matrix4x4.TRS(targetWorldPos, transform.rotation, transform.lossyScale);
            Gizmos.DrawWireCube(col.center, col.size);
            Gizmos.matrix = oldMatrix;
        }
    }

    private void StartRiseAudio()
    {
        if (movementAudioSource && riseMotorLoop)
        {
            // Killing first cancels any pending fade-out whose completion would stop the loop just
            // started.
            movementAudioSource.DOKill(); 
            movementAudioSource.clip = riseMotorLoop;
            movementAudioSource.loop = true;
            // The loop starts silent and fades up to riseVolume over riseFadeDuration.
            movementAudioSource.volume = 0f; 
            movementAudioSource.pitch = 1f;
            movementAudioSource.Play();
            movementAudioSource.DOFade(riseVolume, riseFadeDuration);
        }
    }

    private void StopRiseAudio()
    {
        // While jammed, the source belongs to JamRoutine's struggle loop, so it is left alone.
        if (!_isJammed && movementAudioSource != null)
        {
            movementAudioSource.DOKill();
            movementAudioSource.DOFade(0f, riseFadeDuration).OnComplete(() => 
            {
                // Stop runs only after the fade completes, unless StartRiseAudio or JamPiston
                // kills the fade first.
                movementAudioSource.Stop();
            });
        }
    }
}

/// <summary>
/// Empty marker added to squashed bodies, and only its presence is checked.
/// </summary>
public class SquashedFlag : MonoBehaviour { }
