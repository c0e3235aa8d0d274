/*
 * Keeps a kinematic belt that pushes touching non-kinematic rigidbodies along one of its own local
 * axes, scrolls the belt texture to match, and plays a looping sound whose pitch and volume follow
 * the speed. GetDirection turns the enum into a world vector from the current transform, and
 * GetVelocity and OnCollisionStay both build on it. isMoving is the shared switch: Activate and
 * Deactivate set it and start or pause the audio, while Update and OnCollisionStay read it every
 * frame. Start caches the material instance and makes the body kinematic before the other methods
 * use them.
 */
using UnityEngine;

/// <summary>
/// RequireComponent makes sure the GetComponent&lt;Rigidbody&gt; call in Start finds a body to set
/// kinematic.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class ConveyorCombined : MonoBehaviour, IActivatable
{
    /// <summary>
    /// Each value maps to an axis of this object's transform, so rotating the conveyor also rotates
    /// the push direction.
    /// </summary>
    public enum RelativeDirection
    {
        Forward,
        Backward,
        Left,
        Right,
        Up,
        Down
    }

    [Header("Audio Settings")]
    public AudioSource conveyorAudio;
    public AudioClip conveyorLoop;

    [Header("Audio Dynamics")]
    [Tooltip("При какой скорости питч и громкость будут равны 1")]
    public float baseSpeed = 5f;
    [Tooltip("Максимальное и минимальное искажение звука (чтобы не было свиста)")]
    public Vector2 pitchRange = new Vector2(0.85f, 1.15f);
    public Vector2 volumeRange = new Vector2(0.5f, 1f);
    /// <summary>
    /// Last computed values, written and read only inside UpdateAudioDynamics.
    /// </summary>
    private float _currentPitch;
    private float _currentVolume;

    [Header("Conveyor Settings")]
    public float speed = 5f;
    public RelativeDirection direction = RelativeDirection.Up; 
    
    [Header("Visuals (Auto Sync)")]
    [Tooltip("Включи, чтобы скорость текстуры вычислялась автоматически по формуле")]
    public bool autoSyncVisuals = true;
    public Renderer beltRenderer;
    /// <summary>
    /// The last character of this name picks the tiling component in Update: a name ending in "X"
    /// uses tiling.x, any other name uses tiling.y.
    /// </summary>
    public string scrollSpeedProperty = "_ScrollSpeedY"; 
    public string tilingProperty = "_Tiling";
    
    [Tooltip("Направление движения текстуры. Обычно 1 или -1. Если текстура едет не в ту сторону, просто поменяй знак.")]
    public float textureDirection = -1f; // отвечает за сторону качения

    [Header("Visuals (Manual Sync)")]
    [Tooltip("Используется только если Auto Sync выключен")]
    public float manualSpeedMultiplier = 1f; 

    [Header("State")]
    public bool isMoving = true;

    private Rigidbody rBody;
    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so scrolling one belt
    /// leaves other belts that share the asset untouched.
    /// </summary>
    private Material beltMaterial;

    void Start()
    {
        rBody = GetComponent<Rigidbody>();
        // A kinematic body keeps the conveyor still when cargo lands on it; cargo moves only
        // through OnCollisionStay.
        rBody.isKinematic = true; 
        if (beltRenderer != null) beltMaterial = beltRenderer.material;

        if (conveyorAudio != null && conveyorLoop != null)
        {
            conveyorAudio.clip = conveyorLoop;
            conveyorAudio.loop = true;
            // Playback starts only from code, so a conveyor that starts stopped stays silent.
            conveyorAudio.playOnAwake = false; 
            
            // Dynamics are applied before Play so the first audible frame already has the
            // speed-matched pitch and volume.
            if (isMoving) { UpdateAudioDynamics(); conveyorAudio.Play(); }
        }
    }

    /// <summary>
    /// Returns world units per second, or zero when stopped; for example, speed 5 with Right gives
    /// transform.right * 5, and transform.right has length 1 whatever the scale.
    /// </summary>
    public Vector3 GetVelocity()
    {
        if (!isMoving) return Vector3.zero;
        return GetDirection() * speed;
    }

    public Vector3 GetDirection()
    {
        switch (direction)
        {
            case RelativeDirection.Backward: return -transform.forward;
            case RelativeDirection.Left:     return -transform.right;
            case RelativeDirection.Right:    return transform.right; 
            case RelativeDirection.Up:       return transform.up;    
            case RelativeDirection.Down:     return -transform.up;
            // Forward and any unlisted value both fall back to transform.forward.
            case RelativeDirection.Forward:
            default:                         return transform.forward;
        }
    }

    void Update()
    {
        if (beltMaterial != null)
        {
            if (isMoving)
            {
                if (autoSyncVisuals)
                {
                    // Scroll = speed / length * tiling * textureDirection; for example, speed 5 on
                    // a 10-unit belt with tiling 2 and direction -1 writes -1, so the scroll grows
                    // with speed and tiling and falls as the belt gets longer.
                    float conveyorLength = GetConveyorLength();
                    Vector2 tiling = beltMaterial.GetVector(tilingProperty);
                    float currentTiling = scrollSpeedProperty.EndsWith("X") ? tiling.x : tiling.y; 
                    // A zero tiling is treated as 1 so the scroll value does not collapse to zero.
                    if (currentTiling == 0) currentTiling = 1f; 

                    float textureScroll = (speed / conveyorLength) * currentTiling * textureDirection;
                    beltMaterial.SetFloat(scrollSpeedProperty, textureScroll);
                }
                else
                {
                    // Manual mode ignores belt length and tiling and only scales the speed.
                    beltMaterial.SetFloat(scrollSpeedProperty, speed * manualSpeedMultiplier);
                }

                // Обновляем звук
                UpdateAudioDynamics();
            }
            else
            {
                // A stopped belt writes 0 every frame to hold the texture still; the sound is
                // paused by Deactivate, not here.
                beltMaterial.SetFloat(scrollSpeedProperty, 0f);
            }
        }
    }

    /// <summary>
    /// Piecewise map with the defaults baseSpeed 5, pitch 0.85 to 1.15, volume 0.5 to 1: speed 2.5
    /// gives ratio 0.5, pitch 0.925 and volume 0.75; speed 7.5 gives excess 0.5, pitch 1.075 and
    /// volume 1. Mathf.Lerp clamps its t, so speeds from 10 up stay at the y values.
    /// </summary>
    private void UpdateAudioDynamics()
    {
        if (conveyorAudio == null) return;

        float speedRatio = Mathf.Abs(speed) / baseSpeed;

        if (speedRatio <= 1f)
        {
            _currentPitch = Mathf.Lerp(pitchRange.x, 1f, speedRatio);
            _currentVolume = Mathf.Lerp(volumeRange.x, 1f, speedRatio);
        }
        else
        {
            float excess = speedRatio - 1f;
            _currentPitch = Mathf.Lerp(1f, pitchRange.y, excess);
            _currentVolume = Mathf.Lerp(1f, volumeRange.y, excess);
        }

        // The clamps matter when a range does not contain 1; with pitchRange (1.2, 1.5), a low
        // speed would lerp between 1.2 and 1 and then be raised to 1.2.
        _currentPitch = Mathf.Clamp(_currentPitch, pitchRange.x, pitchRange.y);
        _currentVolume = Mathf.Clamp(_currentVolume, volumeRange.x, volumeRange.y);

        conveyorAudio.pitch = _currentPitch;
        conveyorAudio.volume = _currentVolume;
    }
    
    void FixedUpdate()
    {
        // Наша основная логика перемещения внутри OnCollisionStay
    }

    /// <summary>
    /// Runs on each physics step of contact and skips kinematic bodies and anything tagged Player;
    /// for example, speed 5 at a fixed step of 0.02 moves the body 0.1 units per call.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        if (!isMoving) return;

        Rigidbody targetRb = collision.rigidbody;

        if (targetRb != null && !targetRb.isKinematic && !collision.transform.CompareTag("Player"))
        {
            Vector3 moveDelta = GetDirection() * speed * Time.fixedDeltaTime;
            targetRb.MovePosition(targetRb.position + moveDelta);
        }
    }

    /// <summary>
    /// Measures along the same axis that GetDirection uses: mesh bounds size times lossy scale, so
    /// a 1-unit mesh scaled by 10 gives 10; without a mesh, the scale alone is used, as if the mesh
    /// were 1 unit long.
    /// </summary>
    private float GetConveyorLength()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
        {
            Vector3 meshSize = mf.sharedMesh.bounds.size;
            switch (direction)
            {
                case RelativeDirection.Left:
                case RelativeDirection.Right:
                    return meshSize.x * transform.lossyScale.x;
                case RelativeDirection.Up:
                case RelativeDirection.Down:
                    return meshSize.y * transform.lossyScale.y;
                case RelativeDirection.Forward:
                default:
                    return meshSize.z * transform.lossyScale.z;
            }
        }

        switch (direction)
        {
            case RelativeDirection.Left:
            case RelativeDirection.Right:
                return transform.lossyScale.x;
            case RelativeDirection.Up:
            case RelativeDirection.Down:
                return transform.lossyScale.y;
            case RelativeDirection.Forward:
            default:
                return transform.lossyScale.z;
        }
    }

    public void Activate()
    {
        isMoving = true;
        if (conveyorAudio != null && !conveyorAudio.isPlaying) 
        {
            UpdateAudioDynamics(); // Сразу применяем правильную громкость перед стартом
            conveyorAudio.Play();
        }
    }

    public void Deactivate()
    {
        isMoving = false;
        // Pause rather than Stop, and only when playing, so Activate can start the loop again.
        if (conveyorAudio != null && conveyorAudio.isPlaying) conveyorAudio.Pause(); 
    }
}
