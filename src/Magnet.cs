/*
 * A throwable magnet that flies from its holder to a target point along a curved path, then
 * sticks, captures metal or bounces, depending on what it struck and whether it is charged.
 * LaunchToTarget starts FlyRoutine, which ends in HandleDirectImpact on a hit during flight or in
 * CompleteAirLaunch on arrival; both hand the magnet to physics through Activate. After that,
 * OnCollisionEnter applies the same metal rules to later contacts. Captured dynamic bodies are
 * held by FixedJoints tracked in two parallel collections, while a single separate joint or a
 * kinematic freeze records attachment to a surface. Deactivate and ForceReset return it to the
 * held, kinematic state, and the radius VFX is shown only while charged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class Magnet : MonoBehaviour
{
    [Header("Параметры")]
    public float MagnetForce = 200f;
    public float Radius = 10f;
    /// <summary>
    /// Within this class the pole only picks the renderer color and the gizmo tint.
    /// </summary>
    public enum Pole { North, South }
    public Pole MagneticPole;
    
    /// <summary>
    /// Joints from this magnet to captured dynamic bodies; capturedBodies mirrors their connected
    /// bodies so that membership checks are fast and duplicates are refused. These are kept apart
    /// from joint, which is the single surface attachment.
    /// </summary>
    private List<FixedJoint> capturedJoints = new List<FixedJoint>();
    private HashSet<Rigidbody> capturedBodies = new HashSet<Rigidbody>();
    
    [Header("VFX")]
    public VisualEffect radiusVFX;

    [Header("Полет (Launch Settings)")]
    public float flightSpeed = 25f;
    public float arcHeight = 1.5f;
    public float rotationSpeed = 10f;
    public float fadeDuration = 0.5f;
    /// <summary>
    /// Name of the float property on radiusVFX that sets the effect's transparency; fades drive it
    /// between 0 and groundAlpha.
    /// </summary>
    public string alphaProperty = "Alpha";
    public float groundAlpha = 0.7f;

    [Header("Звуки Магнита")]
    public AudioSource flightAudioSource;
    public AudioSource impactAudioSource;
    public AudioClip flightLoopSound;
    public AudioClip launchSound;
    
    [Range(0f, 1f)] public float flightVolume = 0.5f;
    [Range(0f, 1f)] public float launchVolume = 0.8f;
    public float flightMinDistance = 5f;
    public float flightMaxDistance = 50f;
    public float idleMinDistance = 0.5f;
    public float idleMaxDistance = 3f;

    public AudioClip[] launchSounds;
    public AudioClip[] impactMetalSounds;
    [Header("Настройки звучания металла")]
    [Range(0f, 1f)] public float metalImpactVolume = 0.8f;
    public float metalMinPitch = 0.8f;
    public float metalMaxPitch = 1.2f;

    public AudioClip[] impactWallSounds;
    [Header("Настройки звучания бетона")]
    [Range(0f, 1f)] public float wallImpactVolume = 0.4f;
    public float wallMinPitch = 0.6f;
    public float wallMaxPitch = 0.9f;

    public float fadeOutDuration = 0.05f;

    [Header("Настройки коллизий")]
    public float surfaceOffset = 0.1f; 
    public string wallTag = "Concrete";

    [Header("Статус заряда")]
    [SerializeField] private bool _isCharged = false;
    /// <summary>
    /// Setting the flag updates the VFX at once: charging an active magnet fades the radius in with
    /// no delay, and discharging cancels any running fade and hides the effect immediately.
    /// Charging a magnet that is not active changes nothing visible until a later ShowVFXFadeIn,
    /// such as the one at launch.
    /// </summary>
    public bool isCharged 
    { 
        get => _isCharged; 
        set 
        { 
            _isCharged = value;
            
            if (_isCharged && IsActive)
            {
                ShowVFXFadeIn(0f); 
            }
            else if (!_isCharged && radiusVFX != null)
            {
                if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
                radiusVFX.SetFloat(alphaProperty, 0f);
                radiusVFX.Stop();
            }
        } 
    }

    /// <summary>
    /// Must be set before a launch, because FlyRoutine reads its camera axes and in-hand scale.
    /// </summary>
    public PlayerMagnetController Owner { get; set; }
    public Rigidbody RigidBody { get; private set; }
    /// <summary>
    /// Becomes true once the magnet is under physics after a flight; OnCollisionEnter ignores
    /// contacts until then.
    /// </summary>
    public bool IsActive { get; private set; } = false; 

    private Collider magnetCollider; 
    private int defaultLayer;   
    private int firstPersonLayer;
    /// <summary>
    /// The one joint made by AttachTo to a dynamic surface body, separate from the captured-metal
    /// joints.
    /// </summary>
    private FixedJoint joint;
    public bool IsAttached { get; private set; } = false;
    private Coroutine fadeCoroutine;
    private Coroutine flightCoroutine;
    /// <summary>
    /// Set at launch and cleared by Activate, AttachTo, Detach, Deactivate or ForceReset, so it
    /// marks a magnet that is still in flight.
    /// </summary>
    public bool IsBusy { get; set; } = false;
    public bool IsLocked { get; set; } = false;

    void Awake()
    {
        // Guarantees a Rigidbody and makes it kinematic so the held magnet follows its parent
        // rather than physics.
        RigidBody = GetComponent<Rigidbody>();
        if (RigidBody == null) {
            RigidBody = gameObject.AddComponent<Rigidbody>();
        }
        RigidBody.isKinematic = true;

        magnetCollider = GetComponent<Collider>(); 
        // The starting layer is the one restored on launch and activation; NameToLayer returns -1
        // when no layer of that name exists, which Deactivate checks.
        defaultLayer = gameObject.layer;
        firstPersonLayer = LayerMask.NameToLayer("FirstPerson");
        IsBusy = false;

        // The search includes inactive children; an uncharged magnet starts with its effect hidden
        // at zero alpha.
        if (radiusVFX == null) radiusVFX = GetComponentInChildren<VisualEffect>(true);
        if (radiusVFX != null && !_isCharged)
        {
            radiusVFX.SetFloat(alphaProperty, 0f);
            radiusVFX.Stop();
        }
    }

    void OnEnable() {
        // Registration follows the enabled state and is skipped when no MagnetWorld instance
        // exists.
        if (MagnetWorld.Instance != null) MagnetWorld.Instance.RegisterMagnet(this);
    }

    void OnDisable() {
        if (MagnetWorld.Instance != null) MagnetWorld.Instance.UnregisterMagnet(this);
    }

    public void LaunchToTarget(Transform hitTarget, Vector3 localOffset, Vector3 fallbackPos, bool isLeft)
    {
        IsBusy = true;
        // The collider is off for the whole flight so the transform-driven magnet gets no contacts
        // of its own, and unparenting lets it move in world space; stopping the old coroutine
        // makes a second launch replace the first.
        if (magnetCollider != null) magnetCollider.enabled = false; 
        SetLayerRecursively(gameObject, defaultLayer); 
        transform.parent = null;
        if (flightCoroutine != null) StopCoroutine(flightCoroutine);
        flightCoroutine = StartCoroutine(FlyRoutine(hitTarget, localOffset, fallbackPos, isLeft));
    }

    private IEnumerator FlyRoutine(Transform hitTarget, Vector3 localOffset, Vector3 fallbackPos, bool isLeft)
    {
        Vector3 startPos = transform.position;
        Vector3 targetWorldPos = hitTarget != null ? hitTarget.TransformPoint(localOffset) : fallbackPos;
        
        // Example: a target 20 units away with flightSpeed 25 gives a 0.8 second flight, because
        // timer grows by deltaTime/duration each frame and reaches 1 at that point.
        float totalDist = Vector3.Distance(startPos, targetWorldPos);
        float duration = totalDist / flightSpeed;

        Vector3 camForward = Owner.PlayerCamera.transform.forward;
        Vector3 camRight = Owner.PlayerCamera.transform.right;
        Vector3 camUp = Owner.PlayerCamera.transform.up;

        // The control point of a quadratic Bezier curve is built from the camera axes: 40% of the
        // distance straight ahead, then pushed sideways and up. For 20 units, forwardStep is 8
        // units out, sway is Clamp(5,1,5)=5 scaled to 2.5–6.5, and with arcHeight 1.5 the lift is
        // 0.3–2.25; isLeft puts the sway on the camera's left.
        Vector3 forwardStep = startPos + (camForward * (totalDist * 0.4f));
        float dynamicSway = Mathf.Clamp(totalDist * 0.25f, 1f, 5f);
        float swayScale = UnityEngine.Random.Range(0.5f, 1.3f);
        float currentSway = dynamicSway * swayScale;
        float currentArc = UnityEngine.Random.Range(0.2f, 1.5f);
        float finalUpOffset = arcHeight * currentArc;
        Vector3 sideOffset = camRight * (isLeft ? -currentSway : currentSway);
        Vector3 controlPoint = (forwardStep + sideOffset) + (camUp * finalUpOffset);
        
        float timer = 0f;
        // Fades the radius in after 0.35 seconds of flight; ShowVFXFadeIn does nothing when
        // uncharged.
        ShowVFXFadeIn(0.35f); 

        // The flight loop waits for 80% of the launch clip, so a 1 second clip starts the loop at
        // 0.8 seconds with a slight overlap; with no launch clips the delay stays 0 and the loop
        // starts on the first frame.
        float soundDelay = 0f;
        if (launchSounds != null && launchSounds.Length > 0 && impactAudioSource != null)
        {
            AudioClip clip = launchSounds[UnityEngine.Random.Range(0, launchSounds.Length)];
            impactAudioSource.pitch = UnityEngine.Random.Range(0.85f, 1.15f);
            impactAudioSource.PlayOneShot(clip, launchVolume);
            soundDelay = clip.length * 0.8f; 
        }

        bool flightSoundStarted = false;
        float timePassed = 0f;

        Vector3 lastPos = startPos;

        while (timer < 1f)
        {
            timer += Time.deltaTime / duration;
            timePassed += Time.deltaTime;
            float t = Mathf.Clamp01(timer);
            // The shrink happens in a short window: scaleT is 0 until t=0.05 and reaches 1 at
            // t=0.15, so t=0.1 gives a scale halfway between inHandScale and 0.5.
            float scaleT = Mathf.Clamp01((t - 0.05f) * 10f);
            transform.localScale = Vector3.Lerp(Vector3.one * Owner.inHandScale, Vector3.one * 0.5f, scaleT);

            if (!flightSoundStarted && timePassed >= soundDelay)
            {
                flightSoundStarted = true;
                if (flightAudioSource && flightLoopSound)
                {
                    flightAudioSource.volume = flightVolume;
                    flightAudioSource.pitch = UnityEngine.Random.Range(0.85f, 1.15f);
                    flightAudioSource.clip = flightLoopSound;
                    flightAudioSource.loop = true;
                    flightAudioSource.spatialBlend = 1.0f;
                    flightAudioSource.rolloffMode = AudioRolloffMode.Logarithmic;
                    flightAudioSource.minDistance = flightMinDistance;
                    flightAudioSource.maxDistance = flightMaxDistance;
                    flightAudioSource.Play();
                }
            }

            // Reading the target again each frame lets the end of the curve follow a moving
            // object. fallbackPos keeps the last computed point, so if hitTarget is destroyed
            // mid-flight (Unity's null check then passes) the magnet still flies to where it was
            // last seen.
            Vector3 actualTargetWorldPos = fallbackPos;
            if (hitTarget != null) 
            {
                actualTargetWorldPos = hitTarget.TransformPoint(localOffset);
                fallbackPos = actualTargetWorldPos; 
            }

            // Evaluates the quadratic Bezier by lerping both legs with t and then lerping between
            // the two results.
            Vector3 m1 = Vector3.Lerp(startPos, controlPoint, t);
            Vector3 m2 = Vector3.Lerp(controlPoint, actualTargetWorldPos, t);
            Vector3 currentPos = Vector3.Lerp(m1, m2, t);

            Vector3 moveDir = (currentPos - lastPos).normalized;
            float stepDistance = Vector3.Distance(lastPos, currentPos);
            
            // Sweeps a 0.05 sphere from last frame's position along the segment just travelled,
            // plus 0.1 of lookahead, so a thin surface is found before the magnet passes through
            // it. Hits on its own object and on triggers are ignored; any other hit ends the
            // flight here.
            if (Physics.SphereCast(lastPos, 0.05f, moveDir, out RaycastHit hit, stepDistance + 0.1f))
            {
                if (hit.collider.gameObject != this.gameObject && !hit.collider.isTrigger)
                {
                    HandleDirectImpact(hit);
                    yield break; 
                }
            }

            // LookRotation needs a nonzero direction. Easing the rotation toward the motion keeps
            // transform.forward, which is used later for launch and bounce velocity, roughly along
            // the path.
            if (moveDir != Vector3.zero) {
                Quaternion targetRotation = Quaternion.LookRotation(moveDir);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
            }

            transform.position = currentPos;
            lastPos = currentPos;
            yield return null;
        }

        CompleteAirLaunch();
    }

    private void CompleteAirLaunch()
    {
        Activate(); 
        // Keeps half the flight speed along the facing, 12.5 with the default 25, so the magnet
        // carries on forward under physics from the end point.
        RigidBody.linearVelocity = transform.forward * (flightSpeed * 0.5f); 
        IsBusy = false; 
        flightCoroutine = null;
        // Flight audio switches to the short idle distances; if the loop never started, for
        // example because the launch clip delay outlasted the flight, it is started here.
        if (flightAudioSource)
        {
            flightAudioSource.pitch = 1f;
            flightAudioSource.minDistance = idleMinDistance;
            flightAudioSource.maxDistance = idleMaxDistance;
            flightAudioSource.volume = flightVolume;
            
            if (!flightAudioSource.isPlaying) {
                flightAudioSource.clip = flightLoopSound;
                flightAudioSource.loop = true;
                flightAudioSource.Play();
            }
        }
    }

    private void HandleDirectImpact(RaycastHit hit)
    {
        // Called from FlyRoutine just before that coroutine exits, so the handle is cleared rather
        // than stopped.
        flightCoroutine = null; 
        
        if (flightAudioSource)
        {
            flightAudioSource.pitch = 1f;
            flightAudioSource.minDistance = idleMinDistance;
            flightAudioSource.maxDistance = idleMaxDistance;
            flightAudioSource.volume = flightVolume;
            if (!flightAudioSource.isPlaying) {
                flightAudioSource.clip = flightLoopSound;
                flightAudioSource.loop = true;
                flightAudioSource.Play();
            }
        }
        bool hitMetal = hit.collider.CompareTag("Metal");
        
        if (hitMetal)
        {
            Rigidbody metalRb = hit.collider.GetComponent<Rigidbody>();
            // Looks for the Rigidbody on the collider first and then its parents, so colliders on
            // child objects still resolve to their body.
            if (metalRb == null) metalRb = hit.collider.GetComponentInParent<Rigidbody>();

            if (isCharged) 
            {
                if (metalRb != null && !metalRb.isKinematic)
                {
                    if (!IsMetalAttached(metalRb))
                    {
                        // Facing along -normal points the magnet into the surface. It is seated
                        // surfaceOffset out from the hit and made dynamic with zero velocity, so
                        // the joint created next holds it against the body.
                        transform.rotation = Quaternion.LookRotation(-hit.normal);
                        transform.position = hit.point + (hit.normal * surfaceOffset);
                        Activate();
                        RigidBody.linearVelocity = Vector3.zero;
                        RigidBody.angularVelocity = Vector3.zero;
                        
                        CaptureMetal(metalRb);
                        PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
                        return;
                    }
                }
                else
                {
                    // In this branch the collider's object carries no dynamic body, so AttachTo
                    // freezes the magnet kinematic at this pose after any captured bodies are
                    // dropped.
                    if (!IsAttached)
                    {
                        ReleaseAllMetals();
                        transform.rotation = Quaternion.LookRotation(-hit.normal);
                        transform.position = hit.point + (hit.normal * surfaceOffset);
                        Activate();
                        RigidBody.linearVelocity = Vector3.zero;
                        RigidBody.angularVelocity = Vector3.zero;
                        
                        AttachTo(hit.collider.gameObject);
                        PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
                        return;
                    }
                }
            }
            else
            {
                // Uncharged magnets never stick to metal. They bounce by reflecting their facing
                // across the normal at 30% of flight speed (7.5 with the default 25) and still
                // play the metal clang.
                ReleaseAllMetals();
                transform.position = hit.point + (hit.normal * surfaceOffset);
                Activate();
                RigidBody.linearVelocity = Vector3.Reflect(transform.forward, hit.normal).normalized * (flightSpeed * 0.3f);
                
                PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
                return;
            }
        }
        else 
        {
            // Non-metal hits bounce the same way; only surfaces tagged with wallTag make a sound.
            ReleaseAllMetals();
            
            transform.position = hit.point + (hit.normal * surfaceOffset);
            Activate();
            RigidBody.linearVelocity = Vector3.Reflect(transform.forward, hit.normal).normalized * (flightSpeed * 0.3f);
            
            if (hit.collider.CompareTag(wallTag))
            {
                PlayRandomImpact(impactWallSounds, wallImpactVolume, wallMinPitch, wallMaxPitch);
            }
        }
    }

    /// <summary>
    /// Puts the magnet under physics with its collider on and its original layer. It leaves
    /// velocity alone, so callers set that afterwards.
    /// </summary>
    public void Activate()
    {
        IsActive = true;
        RigidBody.isKinematic = false;
        if (magnetCollider != null) magnetCollider.enabled = true; 
        SetLayerRecursively(gameObject, defaultLayer); 
        IsBusy = false; 
    }

    /// <summary>
    /// Returns the magnet to the held state: flight stopped, kinematic, collider off and on the
    /// FirstPerson layer when that layer exists, with the surface attachment and all captured
    /// bodies released.
    /// </summary>
    public void Deactivate()
    {
        if (flightCoroutine != null) StopCoroutine(flightCoroutine);
        IsActive = false;
        RigidBody.isKinematic = true;
        if (magnetCollider != null) magnetCollider.enabled = false; 
        if (firstPersonLayer != -1) SetLayerRecursively(gameObject, firstPersonLayer); 

        Detach();
        ReleaseAllMetals();
        
        IsBusy = false; 
    }

    /// <summary>
    /// Applies the layer down the hierarchy but stops at the radius VFX object, so that object and
    /// its children keep their own layer.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer) {
        if (obj == null) return;
        if (radiusVFX != null && obj == radiusVFX.gameObject) return;
        obj.layer = newLayer;
        foreach (Transform child in obj.transform) {
            if (child == null) continue;
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public bool IsMetalAttached(Rigidbody metalRb) 
    {
        // A joint that broke past breakForce is gone, so its body no longer counts as captured.
        capturedBodies.RemoveWhere(b => !capturedJoints.Exists(j => j != null && j.connectedBody == b));
        return capturedBodies.Contains(metalRb);
    }

    /// <summary>
    /// Adds a joint on the magnet to the body. breakForce 50000 lets strong forces tear it off, and
    /// enableCollision false stops the pair from colliding with each other. Null or already
    /// captured bodies are ignored.
    /// </summary>
    private void CaptureMetal(Rigidbody metalRb)
    {
        if (metalRb == null || capturedBodies.Contains(metalRb)) return;

        FixedJoint myJoint = gameObject.AddComponent<FixedJoint>();
        myJoint.connectedBody = metalRb;
        myJoint.breakForce = 50000f;
        myJoint.enableCollision = false;

        capturedJoints.Add(myJoint);
        capturedBodies.Add(metalRb);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the collections are cleared now, so
    /// CaptureMetal and IsMetalAttached treat every body as free at once. The surface joint is left
    /// to Detach.
    /// </summary>
    public void ReleaseAllMetals()
    {
        foreach (var j in capturedJoints)
        {
            if (j != null) Destroy(j);
        }
        capturedJoints.Clear();
        capturedBodies.Clear();
    }

    /// <summary>
    /// Fades alpha from 0 up to groundAlpha after the delay, replacing any fade in progress.
    /// </summary>
    public void ShowVFXFadeIn(float delay = 0.2f)
    {
        if (!isCharged) return;
        
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeVFX(0f, groundAlpha, fadeDuration, delay));
    }

    /// <summary>
    /// The fade always starts from groundAlpha rather than the current alpha, and the effect is
    /// stopped once it reaches 0.
    /// </summary>
    public void HideVFXFadeOut()
    {
        if (!isCharged) return;
        
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeVFX(groundAlpha, 0f, fadeDuration, 0f, true));
    }

    /// <summary>
    /// Mathf.Lerp clamps t, so overshoot on the last frame stays at the target, and the final
    /// SetFloat sets it exactly; a zero duration skips the loop. Example: a 0.5 second fade to 0.7
    /// reads 0.35 at 0.25 seconds. Play runs for fade-outs too.
    /// </summary>
    private IEnumerator FadeVFX(float from, float to, float duration, float delay, bool stopAfterFade = false)
    {
        if (radiusVFX == null) yield break;
        yield return new WaitForSeconds(delay);
        radiusVFX.Play();
        radiusVFX.SetFloat(alphaProperty, from);
        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            float currentAlpha = Mathf.Lerp(from, to, t);
            radiusVFX.SetFloat(alphaProperty, currentAlpha);
            yield return null;
        }
        radiusVFX.SetFloat(alphaProperty, to);
        if (stopAfterFade && to <= 0f) radiusVFX.Stop();
    }

    public void SwitchPole()
    {
        MagneticPole = (MagneticPole == Pole.North) ? Pole.South : Pole.North;
        UpdateVisual();
    }

    /// <summary>
    /// Renderer.material makes a per-object material instance, so recoloring one magnet leaves
    /// others sharing the material untouched; North is blue and South is red, matching the gizmo
    /// tint.
    /// </summary>
    private void UpdateVisual()
    {
        Renderer r = GetComponent<Renderer>();
        if (r) r.material.color = (MagneticPole == Pole.North) ? Color.blue : Color.red;
    }

    /// <summary>
    /// Allows only one surface attachment at a time. A dynamic body on the target object gets a
    /// breakable joint stored in joint; otherwise the magnet itself goes kinematic and stays where
    /// it is. IsAttached is set in both cases.
    /// </summary>
    public void AttachTo(GameObject target)
    {
        if (IsAttached) return;
        Rigidbody tRb = target.GetComponent<Rigidbody>();
        if (tRb != null && !tRb.isKinematic) 
        {
            joint = gameObject.AddComponent<FixedJoint>();
            joint.connectedBody = tRb;
            joint.breakForce = 50000f; 
            joint.enableCollision = false;
        }
        else 
        { 
            RigidBody.isKinematic = true; 
        }
        IsAttached = true; 
        IsBusy = false;
    }

    /// <summary>
    /// Removes the surface joint if there is one. A magnet that AttachTo froze kinematic stays
    /// kinematic until Activate or another caller changes that.
    /// </summary>
    public void Detach()
    {
        if (joint)
        {
            Destroy(joint);
        }
        IsAttached = false;
        IsBusy = false;
    }

    /// <summary>
    /// After activation, later contacts follow the same metal rules as a flight hit but without
    /// bouncing: charged magnets capture dynamic metal or stick to other metal, and uncharged ones
    /// only clang. Sounds need a relative speed above 1 so resting contacts stay quiet.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (!IsActive) 
        { 
            return; 
        }
        
        bool isMetalTag = collision.gameObject.CompareTag("Metal");
        bool isWallTag = collision.gameObject.CompareTag(wallTag);
        bool isHardImpact = collision.relativeVelocity.magnitude > 1.0f;

        if (isMetalTag)
        {
            Rigidbody metalRb = collision.gameObject.GetComponent<Rigidbody>();
            if (metalRb == null) metalRb = collision.gameObject.GetComponentInParent<Rigidbody>();

            if (isCharged) 
            {
                if (metalRb != null && !metalRb.isKinematic) 
                {
                    if (!IsMetalAttached(metalRb))
                    {
                        CaptureMetal(metalRb);
                        if (isHardImpact) PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
                    }
                }
                else if (!IsAttached)
                {
                    ReleaseAllMetals();
                    RigidBody.linearVelocity = Vector3.zero;
                    RigidBody.angularVelocity = Vector3.zero;
                    // Uses the first contact point to face and seat the magnet against the surface
                    // before attaching.
                    ContactPoint contact = collision.contacts[0];
                    transform.rotation = Quaternion.LookRotation(-contact.normal);
                    transform.position = contact.point + (contact.normal * surfaceOffset);

                    AttachTo(collision.gameObject); 
                    if (isHardImpact) PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
                }
            }
            else 
            {
                if (isHardImpact) PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
            }
        }
        
        else if (isWallTag && isHardImpact)
        {
            PlayRandomImpact(impactWallSounds, wallImpactVolume, wallMinPitch, wallMaxPitch);
        }
    }

    /// <summary>
    /// Integer Random.Range excludes the upper bound, so any index is valid. The shared source
    /// keeps this pitch until the next sound sets its own.
    /// </summary>
    private void PlayRandomImpact(AudioClip[] clips, float volume, float minPitch, float maxPitch)
    {
        if (impactAudioSource == null || clips == null || clips.Length == 0) return;

        AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        impactAudioSource.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
        impactAudioSource.PlayOneShot(clip, volume);
    }

    public void PlayMetalImpactSound() 
    {
        // Lets other code trigger the same randomized metal clang.
        PlayRandomImpact(impactMetalSounds, metalImpactVolume, metalMinPitch, metalMaxPitch);
    }

    public void ForceReset()
    {
        // Returns the magnet to an idle, held state. Unlike Deactivate it leaves the collider and
        // layer as they are, but it also zeroes velocity, hides the VFX without a fade and
        // silences the flight loop.
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        if (flightCoroutine != null) StopCoroutine(flightCoroutine);

        if (radiusVFX != null)
        {
            radiusVFX.SetFloat(alphaProperty, 0f);
            radiusVFX.Stop();
        }

        Detach();
        ReleaseAllMetals();
        if (flightAudioSource)
        {
            flightAudioSource.volume = 0f;
            flightAudioSource.Stop();
        }
        if (RigidBody != null)
        {
            RigidBody.linearVelocity = Vector3.zero;
            RigidBody.angularVelocity = Vector3.zero;
            RigidBody.isKinematic = true;
        }
        IsActive = false;
        IsAttached = false;
        IsBusy = false;
    }

    void OnDrawGizmos() {
        // Editor view of Radius: tinted by pole when charged, faint grey when not.
        if (Radius > 0) {
            if (_isCharged) {
                Gizmos.color = (MagneticPole == Pole.North) ? new Color(0, 0.5f, 1, 0.4f) : new Color(1, 0.2f, 0.2f, 0.4f);
            } else {
                Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.1f); 
            }
            Gizmos.DrawWireSphere(transform.position, Radius);
        }
    }
}
