/*
 * Holds inspector settings for mirroring this object across a target: the target, an axis in the
 * target's local space, a choice between geometry center and pivot, and a placement flag. Two
 * static helpers are provided: one snaps a loose axis vector to signed unit components, and the
 * other finds the world-space center of an object's combined renderer or collider bounds.
 */
using UnityEngine;

/// <summary>
/// Settings for mirroring this GameObject across a mirror target.
/// </summary>
[ExecuteInEditMode]
public class MirrorByTarget : MonoBehaviour
{
    [Header("Mirror Setup")]
    public Transform mirrorTarget;

    [Tooltip("Try to keep prefab link when possible. If this causes issues, disable it.")]
    public bool keepPrefabLink = false; // default off to avoid breaking scene-modified prefabs

    [Tooltip("Mirror axis in TARGET's local space. Use (1,0,0)=X, (0,1,0)=Y, (0,0,1)=Z.")]
    public Vector3 mirrorAxis = Vector3.right;

    [Header("Reference Point")]
    [Tooltip("ON = mirror by geometry center (Renderer/Collider bounds). OFF = mirror by pivot (Transform.position).")]
    public bool useBoundsCenter = true;

    [Header("Creation")]
    [Tooltip("If true, mirrored object becomes a sibling of the source. Otherwise, it becomes a child of Mirror Target.")]
    public bool createAsSibling = true;

    // Utility: sanitize axis
    private static Vector3 SanitizeAxis(Vector3 axis)
    {
        // Each component becomes its sign if its magnitude is at least 0.5, else zero: (0.7, -0.6,
        // 0.2) becomes (1, -1, 0). The result is not normalized.
        axis = new Vector3(
            Mathf.Abs(axis.x) >= 0.5f ? Mathf.Sign(axis.x) : 0f,
            Mathf.Abs(axis.y) >= 0.5f ? Mathf.Sign(axis.y) : 0f,
            Mathf.Abs(axis.z) >= 0.5f ? Mathf.Sign(axis.z) : 0f
        );
        // For example, (0.3, 0.3, 0.3) snaps to zero and is replaced by X.
        if (axis == Vector3.zero)
            axis = Vector3.right;
        return axis;
    }

    // Utility: get geometry center (bounds) if available
    private static bool TryGetBoundsCenter(Transform t, out Vector3 center)
    {
        // Renderers take priority; colliders are used only when the hierarchy has no renderer at
        // all.
        Renderer[] renderers = t.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            // Starts from the first bounds rather than an empty one, so the world origin is not
            // pulled into the box.
            Bounds b = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
                b.Encapsulate(renderers[i].bounds);
            center = b.center;
            return true;
        }
        Collider[] colliders = t.GetComponentsInChildren<Collider>();
        if (colliders != null && colliders.Length > 0)
        {
            Bounds b = colliders[0].bounds;
            for (int i = 1; i < colliders.Length; i++)
                b.Encapsulate(colliders[i].bounds);
            center = b.center;
            return true;
        }
        // Falls back to the pivot and returns false, so the caller can tell that no geometry was
        // found.
        center = t.position;
        return false;
    }
}
