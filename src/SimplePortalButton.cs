/*
 * Acts as a pressure plate. It counts Rigidbody-backed colliders inside its trigger, skipping
 * those tagged ignoreTag, fires onPressed when the first one enters and onReleased when the count
 * drops back to zero. Each frame the cap eases toward the matching position.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimplePortalButton : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private Transform buttonCap;
    
    [Header("Positions")]
    [SerializeField] private Vector3 offPos;
    [SerializeField] private Vector3 onPos;
    
    [Header("Events")]
    public UnityEvent onPressed;
    public UnityEvent onReleased;

    [SerializeField] private float speed = 10f;
    
    [Header("Filtering")]
    [Tooltip("Тег объекта, который НЕ может нажимать кнопку")]
    [SerializeField] private string ignoreTag = "Magnet";
    
    /// <summary>
    /// This counts colliders, not bodies, so a body with two colliders inside the trigger counts
    /// twice.
    /// </summary>
    private int objectsCounter = 0;
    private Vector3 targetPos;

    void Start()
    {
        targetPos = offPos;
        buttonCap.localPosition = offPos;
    }

    void Update()
    {
        // This eases exponentially. With speed 10 at 60 fps, the cap closes about a sixth of the
        // remaining gap each frame.
        buttonCap.localPosition = Vector3.Lerp(buttonCap.localPosition, targetPos, Time.deltaTime * speed);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Игнорируем объекты с определенным тегом
        if (other.CompareTag(ignoreTag)) return;

        if (other.attachedRigidbody != null)
        {
            objectsCounter++;
            // Only the change from zero to one presses, so extra objects do not fire onPressed
            // again.
            if (objectsCounter == 1) Press();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Игнорируем объекты с определенным тегом
        if (other.CompareTag(ignoreTag)) return;

        if (other.attachedRigidbody != null)
        {
            objectsCounter--;
            // The clamp keeps the counter from going negative if exits ever outnumber counted
            // enters.
            if (objectsCounter <= 0) 
            {
                objectsCounter = 0;
                Release();
            }
        }
    }

    private void Press()
    {
        targetPos = onPos;
        onPressed.Invoke();
    }

    private void Release()
    {
        targetPos = offPos;
        onReleased.Invoke();
    }
}
