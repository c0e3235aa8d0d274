/*
 * While the Player-tagged collider is inside this trigger box, the zone builds a cold intensity
 * from the player's position. The position is taken in the collider's local space, measured from
 * the box centre, and mapped to 0 at the trigger faces and 1 at an inner death box. That intensity
 * weights a post-processing Volume, slows the walker's walk and sprint speeds and jitters the
 * camera. Reaching the inner box restores those effects and calls Die on the player's death
 * handler. OnTriggerEnter captures the walker, death handler, base speeds and camera rest position
 * that Update, ApplyEffects and ResetEffects read, and OnTriggerExit restores them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using CMF;

[RequireComponent(typeof(BoxCollider))]
public class HypothermiaManualZone : MonoBehaviour
{
    [Header("Настройка Зоны Смерти")]
    [Tooltip("Размер внутреннего куба смерти (X и Z).")]
    public Vector3 deathBoxSize = new Vector3(2f, 5f, 2f);
    
    [Tooltip("Если включено, высота (Y) игнорируется. Игрок умрет, даже если он ниже или выше красного куба.")]
    public bool ignoreHeight = true;

    [Header("Эффекты")]
    public Volume coldVolume;        
    public Transform playerCamera;   
    public float minMovementSpeed = 1.5f; 
    /// <summary>
    /// Exponent applied to the raw intensity; values below 1 make effects rise faster near the
    /// edge, e.g. 0.25 raised to 0.7 gives about 0.38.
    /// </summary>
    [Range(0.1f, 1f)] public float effectOnsetPower = 0.7f;
    public float maxShakeIntensity = 0.2f;

    private BoxCollider triggerZone;
    private AdvancedWalkerController walker;
    private PlayerDeathHandler deathHandler;
    
    private float defaultWalkSpeed;
    private float defaultSprintSpeed;
    private Vector3 initialCamPos;
    
    private bool isPlayerInside = false;

    private void Awake()
    {
        triggerZone = GetComponent<BoxCollider>();
        // Forced to a trigger so the player passes through and OnTriggerEnter and OnTriggerExit
        // fire.
        if (!triggerZone.isTrigger) triggerZone.isTrigger = true;

        // Zero weight so no cold look shows before the player enters.
        if (coldVolume != null) coldVolume.weight = 0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            walker = other.GetComponent<AdvancedWalkerController>();
            deathHandler = other.GetComponent<PlayerDeathHandler>();
            
            if (walker != null)
            {
                // Saved so ApplyEffects can lerp away from these values and ResetEffects can put
                // them back.
                defaultWalkSpeed = walker.movementSpeed;
                defaultSprintSpeed = walker.sprintSpeed;
            }

            // The camera is looked up in the player's children only when unassigned; once found,
            // the field keeps it for later entries.
            if (playerCamera == null)
            {
                Camera camInChildren = other.GetComponentInChildren<Camera>();
                if (camInChildren != null) playerCamera = camInChildren.transform;
            }
            // Rest position is taken on every entry and is the base that shake offsets are added
            // to.
            if (playerCamera != null) initialCamPos = playerCamera.localPosition;
            
            isPlayerInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ResetEffects();
            isPlayerInside = false;
        }
    }

    private void Update()
    {
        if (!isPlayerInside || walker == null) return;

        // Локальная позиция игрока относительно самого Триггера (BoxCollider)
        Vector3 localPos = transform.InverseTransformPoint(walker.transform.position);
        
        // Учтем, если центр триггера смещен (у BoxCollider есть center)
        localPos -= triggerZone.center;

        // Узнаём расстояние ОТ ЦЕНТРА (0,0,0) до краев по каждой оси
        Vector3 distFromCenter = new Vector3(
            Mathf.Abs(localPos.x),
            Mathf.Abs(localPos.y),
            Mathf.Abs(localPos.z)
        );

        // Размеры куба триггера целиком
        Vector3 boundSize = triggerZone.size;
        
        // Полун Размеры куба триггера (от центра до краев)
        Vector3 boundHalfSize = boundSize * 0.5f;
        
        // Полун Размеры красного куба смерти
        Vector3 deathHalfSize = deathBoxSize * 0.5f;

        // ----- ПРОВЕРКА СМЕРТИ -----
        bool insideDeathX = distFromCenter.x < deathHalfSize.x;
        // Strict comparisons mean a player exactly on a death box face is not yet killed.
        bool insideDeathZ = distFromCenter.z < deathHalfSize.z;
        bool insideDeathY = ignoreHeight || distFromCenter.y < deathHalfSize.y;

        // Without a death handler this falls through, and the player just gets full effects at
        // intensity 1.
        if (insideDeathX && insideDeathZ && insideDeathY && deathHandler != null)
        {
            // Effects are restored before Die so speeds, volume weight and camera offset are not
            // left changed.
            ResetEffects();
            deathHandler.Die("Вызвано из другого скрипта (без указания причины)");
            return;
        }

        // ----- ПРОВЕРКА И ПЛАВНОСТЬ -----
        // Насколько близок игрок к Центру?
        float X_Norm = Mathf.InverseLerp(boundHalfSize.x, deathHalfSize.x, distFromCenter.x);
        // From the trigger half-size to the death half-size: with size X 10 and death X 2, halves
        // are 5 and 1, so distance 3 gives (3-5)/(1-5)=0.5, beyond 5 clamps to 0 and inside 1
        // clamps to 1.
        float Z_Norm = Mathf.InverseLerp(boundHalfSize.z, deathHalfSize.z, distFromCenter.z);
        // With ignoreHeight on, Y is fixed at 1 so it never wins the Min.
        float Y_Norm = ignoreHeight ? 1f : Mathf.InverseLerp(boundHalfSize.y, deathHalfSize.y, distFromCenter.y);

        // Мы спрашиваем: "В какой оси я дальше всего от центра?" (0 или 1)
        float rawIntensity = Mathf.Min(X_Norm, Z_Norm, Y_Norm);
        
        // The smallest axis wins, so effects grow from every trigger face and are full only at
        // the death box.
        ApplyEffects(rawIntensity);
    }


    private void ApplyEffects(float rawIntensity)
    {
        float intensityPercent = Mathf.Pow(rawIntensity, effectOnsetPower);

        // 1. Изменение Volume
        if (coldVolume != null) coldVolume.weight = intensityPercent;

        // 2. Замедление
        if (walker != null)
        {
            // At intensity 1 both walk and sprint speed equal minMovementSpeed.
            walker.movementSpeed = Mathf.Lerp(defaultWalkSpeed, minMovementSpeed, intensityPercent);
            walker.sprintSpeed = Mathf.Lerp(defaultSprintSpeed, minMovementSpeed, intensityPercent);
        }

        // 3. Тряска
        if (playerCamera != null)
        {
            // Below 0.05 the camera is snapped back to rest rather than given a barely visible
            // jitter.
            if (intensityPercent > 0.05f)
            {
                float currentShake = intensityPercent * maxShakeIntensity;
                // Perlin noise is sampled along separate axes at ten times the game time, giving
                // smoothly changing values near 0 to 1; subtracting 0.5 centres them, so offsets
                // stay roughly within half of currentShake either way.
                float shakerX = (Mathf.PerlinNoise(Time.time * 10f, 0f) - 0.5f) * currentShake;
                float shakerY = (Mathf.PerlinNoise(0f, Time.time * 10f) - 0.5f) * currentShake;
                
                // Only X and Y are offset; Z stays at the rest position.
                playerCamera.localPosition = initialCamPos + new Vector3(shakerX, shakerY, 0);
            }
            else
            {
                playerCamera.localPosition = initialCamPos;
            }
        }
    }

    private void ResetEffects()
    {
        if (walker != null)
        {
            walker.movementSpeed = defaultWalkSpeed;
            walker.sprintSpeed = defaultSprintSpeed;
        }
        if (coldVolume != null) coldVolume.weight = 0f;
        if (playerCamera != null) playerCamera.localPosition = initialCamPos;
    }
    
    // Визуализация границ для редактора
    private void OnDrawGizmos()
    {
        // In the editor Awake may not have run, so the collider is fetched here.
        if (triggerZone == null) triggerZone = GetComponent<BoxCollider>();
        if (triggerZone == null) return;

        // The local-to-world matrix draws centre and size in the object's local space, matching
        // the InverseTransformPoint math in Update.
        Gizmos.matrix = transform.localToWorldMatrix;
        
        // Зеленый полупрозрачный куб (Граница зоны холода / триггера)
        Gizmos.color = new Color(0f, 1f, 0f, 0.2f);
        Gizmos.DrawWireCube(triggerZone.center, triggerZone.size);

        // Красный куб смерти
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        
        Vector3 deathSizePreview = deathBoxSize;
        if (ignoreHeight)
        {
            // При игнорировании высоты просто делаем куб смерти таким же высоким, как триггер, 
            // чтобы наглядно было видно, что проверки по Y не занимают места
            deathSizePreview.y = triggerZone.size.y + 0.1f; 
        }
        
        Gizmos.DrawWireCube(triggerZone.center, deathSizePreview);
        Gizmos.color = new Color(1f, 0f, 0f, 0.2f);
        Gizmos.DrawCube(triggerZone.center, deathSizePreview);
    }
}
