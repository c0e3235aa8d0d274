using CMF;
using UnityEngine;

/// <summary>
/// Wrist HUD. It follows the camera controller's yaw and rises toward view as the player looks
/// down. In cinematic mode it holds a fixed offset from the camera.
/// </summary>
public class HUDCONTROLLER : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Кидай сюда CameraControls")]
    public CameraController cameraController;
    public Transform actualCamera;

    [Header("Синематика")]
    public bool isCinematic = false; 
    private Vector3 lockedLocalPos;
    private Quaternion lockedLocalRot;

    [Header("Углы камеры (Триггеры)")]
    public float startLookDownAngle = 30f; 
    public float fullLookDownAngle = 50f; 

    [Header("Анимация (Смещение от Груди)")]
    public Vector3 idlePosition = new Vector3(0f, -0.6f, 0.25f); 
    public Vector3 activePosition = new Vector3(0f, -0.4f, 0.35f); 

    [Header("Анимация (Вращение)")]
    public Vector3 idleRotation = new Vector3(-40f, 0f, 0f);   
    public Vector3 activeRotation = new Vector3(-40f, 0f, 0f); 
    
    [Header("Плавность")]
    public float smoothSpeed = 15f; 

    // Внутренние переменные плавности
    private float currentLerpFactor = 0f;

    // Вспомогательные переменные для плавного входа в кат-сцену
    private Vector3 currentCinematicLocalPos;
    private Quaternion currentCinematicLocalRot;
    private bool isInitialized = false;

    void Start()
    {
        // Если камера не назначена, пытаемся найти её в детях контроллера
        if (actualCamera == null && cameraController != null)
        {
            Camera fpsCam = cameraController.GetComponentInChildren<Camera>();
            if (fpsCam != null)
            {
                actualCamera = fpsCam.transform;
            }
        }

        // Detached from its parent, so the pose set in LateUpdate is the only thing that moves the
        // HUD.
        transform.SetParent(null);
        isInitialized = true;
    }

    // ВЫЗЫВАЕМ ИЗ ТРИГГЕРА
    public void SetCinematicMode(bool state, bool forceDefaultSnapshot = false)
    {
        // A default snapshot is taken when forced, before Start has run, or while the HUD still
        // sits at the world origin. Calling with true while already cinematic keeps the previous
        // lock unless forced.
        if (state && actualCamera != null)
        {
            // ЕСЛИ forceDefaultSnapshot == true (или первый запуск), ИЛИ трансформ часов еще не прогрузился (нули)
            if (forceDefaultSnapshot || transform.position == Vector3.zero || !isInitialized)
            {
                // Ставим позицию по умолчанию, игнорируя текущую позицию камеры
                lockedLocalPos = idlePosition;
                // Here idlePosition is an offset in camera space. In walking mode the same value
                // is applied around the controller pivot instead.
                lockedLocalRot = Quaternion.Euler(idleRotation);
            }
            else if (!isCinematic) // Если переключаемся, когда уже смотришь вниз (и не форсим дефолт)
            {
                // Записываем идеальную позицию относительно камеры
                lockedLocalPos = actualCamera.InverseTransformPoint(transform.position);
                lockedLocalRot = Quaternion.Inverse(actualCamera.rotation) * transform.rotation;
            }
            // Важно: синхронизируем старт, чтобы часы не подпрыгнули на первом кадре
            currentCinematicLocalPos = actualCamera.InverseTransformPoint(transform.position);
            // The current offsets always start from where the HUD is now, so LateUpdate eases
            // toward the lock instead of jumping.
            currentCinematicLocalRot = Quaternion.Inverse(actualCamera.rotation) * transform.rotation;
        }

        // Switching off only clears the flag; walking mode resumes from the stored
        // currentLerpFactor.
        isCinematic = state;
    }

    /// <summary>
    /// LateUpdate reads the camera after this frame's Update-time movement.
    /// </summary>
    void LateUpdate()
    {
        if (cameraController == null) return;

        if (isCinematic && actualCamera != null)
        {
            // РЕЖИМ ЗАЛОЧКИ: Просто держим рассчитанную позицию
            currentCinematicLocalPos = Vector3.Lerp(currentCinematicLocalPos, lockedLocalPos, Time.deltaTime * smoothSpeed);
            // Offsets are eased in camera space, so the HUD stays attached to the camera while it
            // settles.
            currentCinematicLocalRot = Quaternion.Slerp(currentCinematicLocalRot, lockedLocalRot, Time.deltaTime * smoothSpeed);

            transform.position = actualCamera.TransformPoint(currentCinematicLocalPos);
            transform.rotation = actualCamera.rotation * currentCinematicLocalRot;
        }
        else
        {
            // РЕЖИМ ХОЖДЕНИЯ
            // Transform контроллера камеры используем как Pivot 
            Transform pivot = cameraController.transform;
            float xAngle = cameraController.GetCurrentXAngle(); // Наклон камеры (взгляд вниз)

            // Рассчитываем, насколько нам нужно сдвинуть часы
            float t = Mathf.InverseLerp(startLookDownAngle, fullLookDownAngle, xAngle);
            // InverseLerp clamps. With the defaults, 30° gives 0, 40° gives 0.5, and 50° or more
            // gives 1. The ease factor deltaTime × smoothSpeed is clamped to 1 (15 × 0.1 s = 1.5),
            // so the HUD snaps on slow frames.
            currentLerpFactor = Mathf.Lerp(currentLerpFactor, t, Time.deltaTime * smoothSpeed);

            // Смещение для позиции часов
            Vector3 localOffset = Vector3.Lerp(idlePosition, activePosition, currentLerpFactor);

            // Смещение для углов
            Vector3 localRotationOffset = Vector3.Lerp(idleRotation, activeRotation, currentLerpFactor);

            Quaternion rotationOffset = Quaternion.Euler(localRotationOffset);

            // --- ИСПРАВЛЕНИЕ БАГА NaN ---
            Vector3 flatForward = pivot.forward;
            flatForward.y = 0f;
            
            // Защита: если forward.y почти весь равен 1 (мы голову нагнули на 90 градусов), 
            // берем up вектор для расчетов вместо forward
            if (flatForward.sqrMagnitude < 0.001f) 
            {
                // Looking straight down makes forward vertical, so its flattened length is near
                // zero and LookRotation would get a zero vector. The pivot's up is then near
                // horizontal and supplies the yaw.
                flatForward = pivot.up; 
                flatForward.y = 0f;
            }

            flatForward.Normalize();
            Quaternion pivotYawRotation = Quaternion.LookRotation(flatForward);

            // Порядок вращения: Сначала Yaw, затем накладываем только НАКЛОН вниз
            Quaternion pitchRotation = Quaternion.Euler(Mathf.Max(0f, xAngle - fullLookDownAngle), 0f, 0f);
            
            // Смещаем и поворачиваем часы ВОКРУГ ПИВОТА, игнорируя крен по Z
            Vector3 finalWorldPos = pivot.position + pivotYawRotation * pitchRotation * localOffset;
            // Only pitch beyond fullLookDownAngle tilts the HUD: 20° at 70°, none below 50°, where
            // it stays on the level yaw frame. Roll never applies.
            Quaternion finalWorldRot = pivotYawRotation * pitchRotation * rotationOffset;

            transform.position = finalWorldPos;
            transform.rotation = finalWorldRot;
        }
    }
}
