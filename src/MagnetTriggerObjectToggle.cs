/*
 * Tracks magnet colliders overlapping this trigger and swaps two objects: objectToHide is active
 * only while none are inside, and objectToShow only while at least one is. Enter and exit events
 * add colliders to a set and remove them from it. A repeating check every 0.2 seconds drops
 * colliders that were destroyed, disabled, deactivated or no longer overlap, since those may leave
 * without an exit event. When anything is dropped, the check refreshes both objects.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class MagnetTriggerObjectToggle : MonoBehaviour
{
    [Header("Что ищем")]
    [SerializeField] private string magnetTag = "Magnet";

    [Header("Объекты")]
    [SerializeField] private GameObject objectToHide;
    [SerializeField] private GameObject objectToShow;

    /// <summary>
    /// A set, so repeated enter events for one collider count once; a count above zero means a
    /// magnet is present.
    /// </summary>
    private readonly HashSet<Collider> magnetCollidersInside = new HashSet<Collider>();
    /// <summary>
    /// Reused buffer; removals are collected here first because removing from the set while
    /// iterating it would throw.
    /// </summary>
    private readonly List<Collider> collidersToRemove = new List<Collider>();
    private Collider triggerCollider;

    private void Awake()
    {
        triggerCollider = GetComponent<Collider>();

        if (!triggerCollider.isTrigger)
        {
            Debug.LogWarning("Collider на объекте с MagnetTriggerObjectToggle должен быть Is Trigger.", this);
        }

        // With the set still empty, this puts both objects in their no-magnet state.
        RefreshObjectState();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsMagnet(other)) return;

        magnetCollidersInside.Add(other);
        RefreshObjectState();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!IsMagnet(other)) return;

        magnetCollidersInside.Remove(other);
        RefreshObjectState();
    }

    private void OnEnable()
    {
        // First check after 0.1 seconds, then every 0.2 seconds while enabled; OnDisable cancels
        // it.
        InvokeRepeating(nameof(CleanupAndRefresh), 0.1f, 0.2f);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(CleanupAndRefresh));
    }

    private void CleanupAndRefresh()
    {
        bool hasRemovedColliders = CleanupInvalidColliders();

        if (hasRemovedColliders)
        {
            RefreshObjectState();
        }
    }

    private bool CleanupInvalidColliders()
    {
        collidersToRemove.Clear();

        foreach (Collider magnetCollider in magnetCollidersInside)
        {
            if (ShouldRemoveCollider(magnetCollider))
            {
                collidersToRemove.Add(magnetCollider);
            }
        }

        if (collidersToRemove.Count == 0)
        {
            return false;
        }

        foreach (Collider magnetCollider in collidersToRemove)
        {
            magnetCollidersInside.Remove(magnetCollider);
        }

        return true;
    }

    private bool ShouldRemoveCollider(Collider magnetCollider)
    {
        // Unity's null check is also true for a destroyed collider still held in the set.
        if (magnetCollider == null)
        {
            return true;
        }

        if (!magnetCollider.enabled)
        {
            return true;
        }

        if (!magnetCollider.gameObject.activeInHierarchy)
        {
            return true;
        }

        // Bounds are world-space axis-aligned boxes, so this overlap test is approximate for
        // rotated colliders.
        if (!triggerCollider.bounds.Intersects(magnetCollider.bounds))
        {
            return true;
        }

        return false;
    }

    private void RefreshObjectState()
    {
        bool magnetInside = magnetCollidersInside.Count > 0;

        if (objectToHide != null)
        {
            objectToHide.SetActive(!magnetInside);
        }

        if (objectToShow != null)
        {
            objectToShow.SetActive(magnetInside);
        }
    }

    private bool IsMagnet(Collider other)
    {
        if (other == null)
        {
            return false;
        }

        if (other.CompareTag(magnetTag))
        {
            return true;
        }

        // Catches child colliders whose rigidbody object carries the tag.
        if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag(magnetTag))
        {
            return true;
        }

        // Walks from the collider up through every parent to the root, so a tag anywhere above
        // counts.
        Transform current = other.transform;

        while (current != null)
        {
            if (current.CompareTag(magnetTag))
            {
                return true;
            }

            current = current.parent;
        }

        return false;
    }
}
