/*
 * Places this object as a mirror image of a source transform, re-evaluated in edit mode and every
 * frame. Apply converts the source's world position and rotation, and a chosen origin point, into
 * this object's parent space. It reflects the position around that origin on the flagged axes,
 * copies the rotation unchanged and negates the matching components of the source's local scale.
 */
using UnityEngine;

[ExecuteAlways]
public class MirrorTransformSimple : MonoBehaviour
{
    [Header("Mirror axes (in THIS object's parent local space)")]
    [SerializeField] private bool mirrorX = true;

    [Header("Source")]
    [SerializeField] private Transform source;
    [SerializeField] private bool mirrorY;
    [SerializeField] private bool mirrorZ;

    [Header("Origin point")]
    [Tooltip("If ON: mirror around source Center Of Mass (Rigidbody worldCenterOfMass, else Renderer bounds center). If OFF: mirror around source pivot.")]
    [SerializeField] private bool useCenterOfMass;

    private Transform Parent => transform.parent;

    private void OnEnable() => Apply();
    private void OnValidate() => Apply();
    /// <summary>
    /// LateUpdate runs after every Update, so a source moved this frame is followed in the same
    /// frame.
    /// </summary>
    private void LateUpdate() => Apply();

    private void Apply()
    {
        // Without a source nothing is written, so the object keeps its last pose.
        if (!source) return;

        // Mirror axes in parent local space
        Vector3 mirror = new Vector3(
            mirrorX ? -1f : 1f,
            mirrorY ? -1f : 1f,
            mirrorZ ? -1f : 1f
        );

        // Source state (converted into this object's parent local space)
        Vector3 srcParentLocalPos = ToParentLocalPoint(source.position);
        Quaternion srcParentLocalRot = ToParentLocalRotation(source.rotation);
        Vector3 srcLocalScale = source.localScale;

        // Origin
        Vector3 originWorld = useCenterOfMass ? GetCenterWorld(source) : source.position;
        Vector3 originParentLocal = ToParentLocalPoint(originWorld);

        // Mirror via scaling around origin
        Vector3 offset = originParentLocal - srcParentLocalPos;

        // The origin is reflected through the parent's axes, while the offset is reflected in the
        // source's rotated frame and then rotated back.
        Vector3 scaledOrigin = Vector3.Scale(originParentLocal, mirror);
        // The copy keeps the source's rotation, so its scale flips the offset in the source's own axes.
        Vector3 scaledOffset = srcParentLocalRot * Vector3.Scale(Quaternion.Inverse(srcParentLocalRot) * offset, mirror);
        // Example: with pivot as origin the offset is zero, so a source at (2,1,0) with only
        // mirrorX gives (-2,1,0).
        Vector3 mirroredPos = scaledOrigin - scaledOffset;

        // Apply
        transform.localPosition = mirroredPos;
        transform.localRotation = srcParentLocalRot;
        // The negative scale components make the reflection; localScale (1,2,1) with mirrorX
        // becomes (-1,2,1).
        transform.localScale = Vector3.Scale(srcLocalScale, mirror);
    }

    private Vector3 ToParentLocalPoint(Vector3 worldPoint)
    {
        // With no parent, parent-local space is world space.
        if (!Parent) return worldPoint;
        return Parent.InverseTransformPoint(worldPoint);
    }

    private Quaternion ToParentLocalRotation(Quaternion worldRotation)
    {
        if (!Parent) return worldRotation;
        return Quaternion.Inverse(Parent.rotation) * worldRotation;
    }

    private static Vector3 GetCenterWorld(Transform t)
    {
        if (t.TryGetComponent<Rigidbody>(out var rb)) return rb.worldCenterOfMass;
        // Without a Rigidbody on the source itself, the world bounds of its renderers and its
        // children's renderers are merged.
        var renderers = t.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            Bounds b = renderers[0].bounds;
            // Example: bounds centred at (0,0,0) and (4,0,0), both size 2, merge to min -1 and max
            // 5 on x, so the centre is (2,0,0).
            for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);
            return b.center;
        }
        // Falls back to the pivot when there are neither a Rigidbody nor renderers.
        return t.position;
    }
}
