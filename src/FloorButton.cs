/*
 * A pressure plate that tracks the qualifying colliders inside its trigger and counts as pressed
 * whenever that set is non-empty. Trigger entry, trigger exit and a per-frame purge of destroyed
 * or deactivated colliders all lead into UpdateState. UpdateState acts only when the pressed state
 * flips: it tweens the pad, plays a clip and invokes the matching event. As a result, onActivated
 * fires when the first object arrives, and onDeactivated fires when the last one leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using DG.Tweening;

public class FloorButton : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Вектор смещения вниз (например, Y: -0.1)")]
    public Vector3 pressedOffset = new Vector3(0, -0.1f, 0);
    [Tooltip("Визуальная часть кнопки, которая физически опускается")]
    public Transform buttonPad;
    public float transitionDuration = 0.2f;
    [Tooltip("Минимальная масса Rigidbody для нажатия")]
    public float minMass = 1f; 
    [Range(0, 1)]
    public float volume = 1f;
    [Header("Состояние")]
    public bool isPressed = false;
    [Header("События")]
    public UnityEvent onActivated;
    public UnityEvent onDeactivated;
    [Header("Звуки")]
    public AudioSource sfxSource; // Привязать не в этот же объект! Сделать дочерний объект для звука.
    public AudioClip pressSound;
    public AudioClip releaseSound;

    /// <summary>
    /// The pad's resting local position, recorded in Start.
    /// </summary>
    private Vector3 initialPosition;
    /// <summary>
    /// A set, so the same collider is counted once; an object with several colliders adds one entry
    /// per collider.
    /// </summary>
    private HashSet<Collider> objectsOnButton = new HashSet<Collider>();

    void Start()
    {
        if (buttonPad != null)
            initialPosition = buttonPad.localPosition;
    }

    void OnTriggerEnter(Collider other)
    {
        if (IsValidObject(other))
        {
            objectsOnButton.Add(other);
            UpdateState();
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Only colliders that were tracked cause an update; rejected colliders leaving are
        // ignored.
        if (objectsOnButton.Contains(other))
        {
            objectsOnButton.Remove(other);
            UpdateState();
        }
    }

    void Update()
    {
        // Удаляем объекты, если они были отключены/уничтожены
        if (objectsOnButton.RemoveWhere(col => col == null || !col.gameObject.activeInHierarchy) > 0)
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        bool shouldBePressed = objectsOnButton.Count > 0;

        // Repeated entries or exits that leave the state unchanged trigger no sound, tween or
        // event.
        if (shouldBePressed != isPressed)
        {
            isPressed = shouldBePressed;
            AnimateButton();
        }
    }

    private void AnimateButton()
    {
        if (buttonPad == null) return;
        
        // Stops the running tween where it is without jumping to its end, so the next tween starts
        // from the pad's current position.
        buttonPad.DOKill(false); 

        if (isPressed)
        {
            if (sfxSource && pressSound) sfxSource.PlayOneShot(pressSound, volume);
            buttonPad.DOLocalMove(initialPosition + pressedOffset, transitionDuration).SetEase(Ease.OutCubic);
            onActivated.Invoke();
        }
        else
        {
            if (sfxSource && releaseSound) sfxSource.PlayOneShot(releaseSound, volume);
            // Release uses OutBack, so the pad overshoots its rest position slightly before
            // settling.
            buttonPad.DOLocalMove(initialPosition, transitionDuration).SetEase(Ease.OutBack);
            onDeactivated.Invoke();
        }
    }

    private bool IsValidObject(Collider other)
    {
        // Trigger colliders never press the button.
        if (other.isTrigger)
        {
            return false;
        }
        
        // Проверяем, является ли объект магнитом или его частью.
        if (other.GetComponentInParent<Magnet>() != null)
        {
            // Anything with a Magnet component on itself or a parent is rejected, whatever its
            // mass.
            return false;
        }

        // 1. Проверка на игрока (сам коллайдер или корневой объект с тегом Player)
        if (other.CompareTag("Player") || other.transform.root.CompareTag("Player")) 
        {
            // A Player tag on the collider or its root object accepts it without any mass check.
            return true; 
        }

        // 2. Проверка на динамические объекты с массой
        Rigidbody rb = other.attachedRigidbody;
        // Other objects need a dynamic Rigidbody; kinematic bodies are rejected whatever their
        // mass.
        if (rb != null && !rb.isKinematic && rb.mass >= minMass - 0.05f) 
        {
            return true;
        }

        return false; 
    }
}
