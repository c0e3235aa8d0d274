using UnityEngine;

public class ShoulderLaserPro : MonoBehaviour
{
    [Header("Setup")]
    public Transform shoulderMount;
    public Transform crosshairSprite;
    public Camera mainCamera;

    [Header("Lasers (Line Renderers)")]
    public LineRenderer sourceLaser; // От плеча до точки взаимодействия
    public LineRenderer targetLaser; // От точки взаимодействия до цели

    [Header("Raycast Settings")]
    public LayerMask hitLayers;
    public float maxDistance = 50f;

    [Header("Visuals: Sizing")]
    public float baseScale = 0.1f; // Размер относительно дистанции
    public float minSize = 0.2f;
    public float maxSize = 1.0f;

    [Header("Visuals: Movement")]
    public float smoothTime = 0.05f;
    public float rotationSmooth = 15f;
    public float beamLength = 0.5f; // Длина каждого из двух отрезков лазера

    private Vector3 currentVelocity;
    private float targetCinematicAlpha = 1f;
    private float currentCinematicAlpha = 1f;
    
    [Header("Interaction Visuals")]
    public SpriteRenderer crosshairRenderer;
    public Color defaultColor = Color.white;
    public Color interactColor = Color.cyan;
    public string interactableTag = "Interactable";
    public float interactRotationAngle = 45f;
    public float visualSmoothSpeed = 12f;
    
    // Задержка прицела при наведении (чтобы не сбрасывало при прыжках)
    [Header("Focus Delay")]
    public float focusTimeRequired = 0.2f; // Сколько секунд нужно смотреть на объект
    private bool isTrailerModeActive = false;
    private float currentFocusTimer = 0f;
    private GameObject currentTargetObj = null;

    public InteractableObject CurrentTargetInteractable { get; private set; }

    [Header("Debug / Trailer")]
    public KeyCode toggleVisualsKey = KeyCode.F10;
    private float currentZRotation = 0f;

    private void Update()
    {
        // Нажатие F10 плавно скрывает/возвращает прицел и лазеры.
        // Удобно для чистых скриншотов. Снова нажать — всё вернется.
        if (Input.GetKeyDown(toggleVisualsKey))
        {
            isTrailerModeActive = !isTrailerModeActive;
            SetCinematicMode(isTrailerModeActive);
        }
    }

    private void LateUpdate()
    {
        if (mainCamera == null || shoulderMount == null) return;

        // 1. РЕЙКАСТ: Находим центр экрана в мире
        Ray ray = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit hit;
        
        Vector3 targetPoint;
        Quaternion targetRotation;
        bool isInteractable = false;

        // Triggers are hit too, so a trigger volume in hitLayers can block the ray and become the
        // target.
        if (Physics.Raycast(ray, out hit, maxDistance, hitLayers, QueryTriggerInteraction.Collide))
        {
            // Смещаем точку немного вперед от поверхности (Offset), 
            // чтобы спрайт не проваливался внутрь геометрии
            targetPoint = hit.point + hit.normal * 0.02f;
            targetRotation = Quaternion.LookRotation(hit.normal);
            
            // Проверка по компоненту или по слою (без тегов)
            InteractableObject interactable = hit.collider.GetComponent<InteractableObject>();
            if (interactable == null)
            {
                interactable = hit.collider.GetComponentInParent<InteractableObject>();
            }

            // If no layer is named "Interactable", this returns -1 and matchLayer is always false,
            // leaving only the component check.
            int interactableLayerId = LayerMask.NameToLayer("Interactable");
            bool matchLayer = hit.collider.gameObject.layer == interactableLayerId;

            if (interactable != null || matchLayer)
            {
                // Проверка на задержку прицела
                if (currentTargetObj == hit.collider.gameObject)
                {
                    currentFocusTimer += Time.deltaTime;
                    if (currentFocusTimer >= focusTimeRequired)
                    {
                        isInteractable = true;
                        // On a layer-only match this stays null while isInteractable is true.
                        CurrentTargetInteractable = interactable;
                    }
                }
                else
                {
                    currentTargetObj = hit.collider.gameObject;
                    currentFocusTimer = 0f;
                    CurrentTargetInteractable = null;
                }
            }
            else
            {
                currentTargetObj = null;
                currentFocusTimer = 0f;
                CurrentTargetInteractable = null;
            }
        }
        else
        {
            // On a miss the sprite sits at maxDistance, facing back toward the camera.
            targetPoint = ray.origin + ray.direction * maxDistance;
            targetRotation = Quaternion.LookRotation(-ray.direction);
            currentTargetObj = null;
            currentFocusTimer = 0f;
            CurrentTargetInteractable = null;
        }

        // Lerp by deltaTime * speed eases toward the target: at 60 fps and speed 12, each frame
        // closes about 20% of the gap.
        currentCinematicAlpha = Mathf.Lerp(currentCinematicAlpha, targetCinematicAlpha, Time.deltaTime * visualSmoothSpeed);

        // --- ПРИМЕНЕНИЕ ЦВЕТА ---
        if (crosshairRenderer != null)
        {
            Color targetCol = isInteractable ? interactColor : defaultColor;
            targetCol.a *= currentCinematicAlpha;
            crosshairRenderer.color = Color.Lerp(crosshairRenderer.color, targetCol, Time.deltaTime * visualSmoothSpeed);
        }

        // --- ПРИМЕНЕНИЕ ПОВОРОТА ПО Z (Наклон спрайта) ---
        float targetAngle = isInteractable ? interactRotationAngle : 0f;
        currentZRotation = Mathf.Lerp(currentZRotation, targetAngle, Time.deltaTime * visualSmoothSpeed);
        targetRotation *= Quaternion.Euler(0, 0, currentZRotation);

        // 2. ВИЗУАЛ: Расчет размера
        float dist = Vector3.Distance(mainCamera.transform.position, crosshairSprite.position);
        float finalSize = Mathf.Clamp(dist * baseScale, minSize, maxSize);
        crosshairSprite.localScale = Vector3.one * finalSize;

        // 3. ПОЗИЦИЯ И РОТАЦИЯ
        crosshairSprite.position = Vector3.SmoothDamp(crosshairSprite.position, targetPoint, ref currentVelocity, smoothTime);
        crosshairSprite.rotation = Quaternion.Slerp(crosshairSprite.rotation, targetRotation, Time.deltaTime * rotationSmooth);

        // 4. ЛАЗЕРЫ
        // Когда прицел полностью скрыт, выключаем оба LineRenderer.
        if (targetCinematicAlpha > 0 || currentCinematicAlpha > 0.05f)
        {
            DrawLasers(targetPoint);
        }
        else
        {
            sourceLaser.enabled = false;
            targetLaser.enabled = false;
        }
    }

    private void DrawLasers(Vector3 targetPoint)
    {
        Vector3 start = shoulderMount.position;
        // The beams end at the smoothed sprite position, not at the raw hit point.
        Vector3 end = crosshairSprite.position;
        float totalDist = Vector3.Distance(start, end);
        Vector3 dirNormalized = (end - start).normalized;

        // Если мы стоим вплотную к точке взаимодействия (расстояние меньше бима)
        // просто рисуем один короткий лазер без дырки
        if (totalDist < beamLength * 2f)
        {
            sourceLaser.enabled = true;
            targetLaser.enabled = false;
            sourceLaser.SetPosition(0, start);
            sourceLaser.SetPosition(1, end);
            return;
        }

        // Включаем оба лазера
        sourceLaser.enabled = true;
        targetLaser.enabled = true;

        // ЛАЗЕР 1: От плеча на длину луча в сторону цели
        sourceLaser.SetPosition(0, start);
        sourceLaser.SetPosition(1, start + (dirNormalized * beamLength));

        // ЛАЗЕР 2: От точки за длину луча перед целью до самой цели
        targetLaser.SetPosition(0, end - (dirNormalized * beamLength));
        targetLaser.SetPosition(1, end);
    }

    public void SetCinematicMode(bool isCinematic)
    {
        targetCinematicAlpha = isCinematic ? 0f : 1f;
    }
}
