/*
 * Lets the player grab an object with F, carry it with physics forces, and drop it or throw it
 * depending on how long F is held. HandleInteraction casts a ray forward from this transform and
 * refuses an object the player is standing on. PickupObject then reconfigures the object's
 * Rigidbody and layer, and ResetPhysics reverses those settings on drop or throw. Input and scroll
 * distance run in Update, while forces and rotation run in FixedUpdate, and both share heldObj and
 * heldObjRB. holdArea is the target point, and its local z is the carry distance.
 */
using UnityEngine;

public class PickupController2 : MonoBehaviour
{
    [Header("Pickup Settings")]
    [SerializeField] private Transform holdArea;
    [SerializeField] private LayerMask pickUpLayerMask;

    [Header("Anti-Surfing Settings")]
    [Tooltip("Трансформ игрока (или его ног), откуда пускаем луч вниз. Если пусто — пустит от камеры.")]
    [SerializeField] private Transform playerRoot;
    [Tooltip("Длина луча. Должна доставать от playerRoot до пола (с небольшим запасом).")]
    [SerializeField] private float standCheckDistance = 2.5f;

    [Header("Physics Parameters")]
    [SerializeField] private float pickupRange = 5.0f;
    [SerializeField] private float pickupForce = 250.0f;
    [SerializeField] private float rotationSpeed = 20.0f;
    [SerializeField] private float throwForce = 15f;
    [SerializeField] private float maxVelocity = 30.0f;

    [Header("Distance Settings")]
    [SerializeField] private float scrollSpeed = 2.0f;
    [SerializeField] private float minDistance = 1.2f;
    [SerializeField] private float maxDistance = 6.0f;
    [Tooltip("Максимальное отставание предмета от точки удержания. Если застрянет — выпадет из рук.")]
    [SerializeField] private float breakDistance = 1.5f;

    [Header("Input Logic")]
    [SerializeField] private float throwThreshold = 0.3f;

    private GameObject heldObj;
    private Rigidbody heldObjRB;
    private float currentHoldDistance;
    private float holdTimer = 0f;
    /// <summary>
    /// Set only by a press made while already holding an object. Because of this, the press that
    /// picks an object up is not also treated as a drop when it is released.
    /// </summary>
    private bool isHoldingKey = false;

    [Header("Camera Reference")]
    [SerializeField] private CMF.CameraController cameraController;

    public bool IsHoldingItem
    {
        get { return heldObj != null; }
    }

    void Start()
    {
        // holdArea must be assigned. Its starting local z becomes the carry distance, and
        // scrolling later rewrites its x and y to 0.
        currentHoldDistance = holdArea.localPosition.z;
    }

    void Update()
    {
        HandleInput();

        if (heldObj != null)
        {
            HandleDistance();
        }
    }

    void FixedUpdate()
    {
        if (heldObj != null)
        {
            MoveObjectWithForce();
            RotateObject();
        }
    }

    private void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (heldObj == null)
            {
                HandleInteraction();
            }
            else
            {
                isHoldingKey = true;
                holdTimer = 0f;
            }
        }

        if (isHoldingKey)
        {
            holdTimer += Time.deltaTime;
        }

        if (Input.GetKeyUp(KeyCode.F) && isHoldingKey)
        {
            // With a threshold of 0.3, a 0.2 s tap drops the object, while a 0.5 s hold throws it.
            if (holdTimer > throwThreshold)
            {
                ThrowObject();
            }
            else
            {
                DropObject();
            }
            isHoldingKey = false;
        }
    }

    private void TryPickupObject()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, transform.forward, out hit, pickupRange, pickUpLayerMask))
        {
            if (hit.transform.GetComponent<PickableItem>())
            {
                PickupObject(hit.transform.gameObject);
            }
        }
    }

    private void HandleDistance()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(scrollInput) > 0.01f)
        {
            // A scroll of 0.1 with scrollSpeed 2 moves the point 0.2 units, clamped to the range
            // 1.2 to 6.
            currentHoldDistance = Mathf.Clamp(
                currentHoldDistance + (scrollInput * scrollSpeed),
                minDistance,
                maxDistance
            );

            holdArea.localPosition = new Vector3(0, 0, currentHoldDistance);
        }
    }

    private void MoveObjectWithForce()
    {
        Vector3 directionToPoint = holdArea.position - heldObjRB.worldCenterOfMass;
        // Spring-like pull: the force grows with the gap to the hold point. The linearDamping of
        // 10 set at pickup damps the resulting oscillation.
        heldObjRB.AddForce(directionToPoint * pickupForce);

        // Caps speed so that a large gap cannot fling the object.
        if (heldObjRB.linearVelocity.magnitude > maxVelocity)
        {
            heldObjRB.linearVelocity = heldObjRB.linearVelocity.normalized * maxVelocity;
        }
    }

    private void RotateObject()
    {
        Quaternion targetRot = holdArea.rotation;
        // At a fixed step of 0.02 s, the Slerp fraction is 20 * 0.02 = 0.4, so 40% of the rotation
        // gap closes each step. Zeroing angular velocity discards spin from contacts.
        heldObjRB.MoveRotation(Quaternion.Slerp(heldObjRB.rotation, targetRot, rotationSpeed * Time.fixedDeltaTime));
        heldObjRB.angularVelocity = Vector3.zero;
    }

    private void PickupObject(GameObject pickObj)
    {
        heldObj = pickObj;
        // The raycast only checks for PickableItem, so this expects a Rigidbody on the same
        // object.
        heldObjRB = pickObj.GetComponent<Rigidbody>();

        // Настройки физики для черепашьего поворота
        heldObjRB.useGravity = false;
        heldObjRB.interpolation = RigidbodyInterpolation.Interpolate;
        heldObjRB.collisionDetectionMode = CollisionDetectionMode.Continuous;

        // Увеличиваем линейное сопротивление, чтобы предмет не летал от одного удара о стену
        heldObjRB.linearDamping = 10f;

        // ЗАМОРАЖИВАЕМ вращение по всем осям
        heldObjRB.constraints = RigidbodyConstraints.FreezeRotation;

        // Child colliders change layer too. ResetPhysics later puts them all on Default.
        SetLayerRecursively(heldObj, LayerMask.NameToLayer("HeldItem"));

        if (cameraController != null)
        {
            cameraController.SetHoldingState(true);
        }
    }

    private void DropObject()
    {
        if (heldObj == null) return;

        ResetPhysics();
        heldObj = null;
    }

    private void ThrowObject()
    {
        if (heldObj == null) return;

        // heldObj must still be set while ResetPhysics runs, because it uses heldObj for the layer
        // change. The body is kept locally for the impulse.
        Rigidbody rb = heldObjRB;
        ResetPhysics(); // Сбрасываем временные настройки перед броском
        heldObj = null;

        // Zeroing first makes the throw independent of prior motion. With throwForce 15, a 1 kg
        // body leaves at 15 units/s along this transform's forward.
        rb.linearVelocity = Vector3.zero; // Сброс случайного спина
        rb.AddForce(transform.forward * throwForce, ForceMode.Impulse);
    }

    // Выносим сброс в метод, чтобы не дублировать код в Drop и Throw
    private void ResetPhysics()
    {
        SetLayerRecursively(heldObj, LayerMask.NameToLayer("Default"));

        heldObjRB.useGravity = true;
        heldObjRB.interpolation = RigidbodyInterpolation.None;
        heldObjRB.collisionDetectionMode = CollisionDetectionMode.Discrete;

        // Возвращаем оригинальное вращение, если нужно (стандартно для Pickable объектов)
        heldObjRB.constraints = RigidbodyConstraints.None;
        heldObjRB.linearDamping = 1f;

        if (cameraController != null)
        {
            cameraController.SetHoldingState(false);
        }
    }

    private void HandleInteraction()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, transform.forward, out hit, pickupRange, pickUpLayerMask))
        {
            if (hit.transform.GetComponent<PickableItem>())
            {
                GameObject targetObj = hit.transform.gameObject;

                // ПРОВЕРКА: Пытаемся ли мы поднять то, на чем стоим?
                if (IsStandingOn(targetObj))
                {
                    Debug.Log("Нельзя поднять предмет, на котором стоишь!");
                    return;
                }

                PickupObject(targetObj);
            }
        }
    }
    /// <summary>
    /// Returns true only when the first mask-layer hit straight below playerRoot (or this
    /// transform) is the target. standCheckDistance must reach the floor.
    /// </summary>
    private bool IsStandingOn(GameObject targetObj)
    {
        RaycastHit hit;
        // Луч от playerRoot (или камеры) строго вниз
        Vector3 rayStart = playerRoot != null ? playerRoot.position : transform.position;

        if (Physics.Raycast(rayStart, Vector3.down, out hit, standCheckDistance, pickUpLayerMask))
        {
            if (hit.transform.gameObject == targetObj)
            {
                return true;
            }
        }
        return false;
    }

    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null) return;

        obj.layer = newLayer;
        // Enumerating a Transform yields its direct children, and recursion covers the deeper
        // levels.
        foreach (Transform child in obj.transform)
        {
            if (child == null) continue;
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
}
