/*
 * Singleton that applies magnetic forces on every physics step. It tracks Magnet components and
 * their colliders, filled by RefreshCaches at Start and kept current through RegisterMagnet and
 * UnregisterMagnet. In FixedUpdate, each active, charged magnet adds a fixed push or pull from
 * every other charged magnet within reach. It also pulls nearby colliders tagged Metal toward
 * itself, or is drawn toward them when they cannot move. Each applied force is capped at MaxForce.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagnetWorld : MonoBehaviour
{
    public static MagnetWorld Instance { get; private set; }

    [Header("Параметры сил")]
    public float Permeability = 10f;
    public float MaxForce = 50000f;
    public float MetalAttractionFactor = 500f;

    public float MinDistance = 0.5f;
    public bool UseFadeOut = true;
    public bool DebugForces = true;

    private List<Magnet> cachedMagnets = new List<Magnet>();
    /// <summary>
    /// Magnet colliders are looked up here so the metal pass skips magnets even if they carry the
    /// Metal tag.
    /// </summary>
    private HashSet<Collider> magnetColliderSet = new HashSet<Collider>();

    /// <summary>
    /// Shared non-allocating buffer: each overlap query returns at most 64 colliders, and any
    /// beyond that are not considered.
    /// </summary>
    private static readonly Collider[] _metalBuffer = new Collider[64];

    private void Awake()
    {
        // The first instance persists across scene loads, and any later copy destroys its own
        // GameObject.
        if (Instance == null) { Instance = this; DontDestroyOnLoad(gameObject); }
        else Destroy(gameObject);
    }

    private void Start()
    {
        RefreshCaches();
    }

    public void RegisterMagnet(Magnet m)
    {
        // Without this guard, a magnet registered twice would receive its force twice per step.
        if (cachedMagnets.Contains(m)) return;
        cachedMagnets.Add(m);
        var col = m.GetComponent<Collider>();
        if (col != null) magnetColliderSet.Add(col);
    }

    public void UnregisterMagnet(Magnet m)
    {
        cachedMagnets.Remove(m);
        var col = m.GetComponent<Collider>();
        if (col != null) magnetColliderSet.Remove(col);
    }

    public void RegisterMetal(Rigidbody rb) { }
    public void UnregisterMetal(Rigidbody rb) { }

    public void RefreshCaches()
    {
        cachedMagnets.Clear();
        magnetColliderSet.Clear();
        foreach (var m in FindObjectsOfType<Magnet>())
        {
            cachedMagnets.Add(m);
            var col = m.GetComponent<Collider>();
            if (col != null) magnetColliderSet.Add(col);
        }
    }

    private void FixedUpdate()
    {
        // Limits are squared so comparisons can use sqrMagnitude without a square root.
        float maxForceSq = MaxForce * MaxForce;
        float minDistSq = MinDistance * MinDistance;

        for (int i = 0; i < cachedMagnets.Count; i++)
        {
            var magnet = cachedMagnets[i];
            if (magnet == null || !magnet.IsActive || !magnet.isCharged) continue;
            if (magnet.RigidBody == null) continue;

            Rigidbody magRb = magnet.RigidBody;
            Vector3 totalForce = Vector3.zero;
            Vector3 reactionForce = Vector3.zero;

            // 1. Взаимодействие МАГНИТ <-> МАГНИТ
            for (int j = 0; j < cachedMagnets.Count; j++)
            {
                var other = cachedMagnets[j];
                if (magnet == other || other == null || !other.IsActive || !other.isCharged) continue;

                Vector3 dir = other.transform.position - magnet.transform.position;
                float distSq = dir.sqrMagnitude;
                float reach = magnet.Radius + other.Radius;
                float reachSq = reach * reach;

                // Example: radii 2 and 3 give reach 5, so reachSq is 25. Distance 4 (distSq 16)
                // passes, while distance 0.4 is below MinDistance 0.5 and is skipped.
                if (distSq > reachSq || distSq < minDistSq) continue;

                float distance = Mathf.Sqrt(distSq);
                float t = 1f;
                // With t fixed at 1, strength does not fall off with distance. Permeability 10
                // times MagnetForce 3 gives 30 along dir toward the other magnet, negated to repel
                // when the poles match.
                float force = Permeability * magnet.MagnetForce * t;
                if (magnet.MagneticPole == other.MagneticPole) force = -force;
                totalForce += (dir / distance) * force;
            }

            // 2. Взаимодействие МАГНИТ <-> МЕТАЛЛ
            int count = Physics.OverlapSphereNonAlloc(magnet.transform.position, magnet.Radius, _metalBuffer);

            for (int k = 0; k < count; k++)
            {
                Collider col = _metalBuffer[k];
                if (col == null || !col.CompareTag("Metal") || magnetColliderSet.Contains(col)) continue;

                // The closest point is taken on the collider's bounding box, and dir runs from
                // that point back toward the magnet.
                Vector3 closest = col.ClosestPointOnBounds(magnet.transform.position);
                Vector3 dir = magnet.transform.position - closest;
                float distSq = dir.sqrMagnitude;

                if (distSq < minDistSq) continue;
                float distance = Mathf.Sqrt(distSq);

                // Example: Radius 4 at distance 1 gives t = 0.75. With factor 500 and MagnetForce
                // 2, the force is 750.
                float t = 1f - (distance / magnet.Radius);
                if (t <= 0f) continue;

                float attractionForce = MetalAttractionFactor * magnet.MagnetForce * t;
                Vector3 attDir = dir / distance;
                Rigidbody metalRb = col.attachedRigidbody;

                // Movable metal is pushed along attDir toward the magnet unless IsMetalAttached
                // reports it already held. Otherwise, the magnet itself is pulled toward the
                // metal.
                if (metalRb != null && !metalRb.isKinematic)
                {
                    if (!magnet.IsMetalAttached(metalRb))
                    {
                        Vector3 finalForce = attDir * attractionForce;
                        if (finalForce.sqrMagnitude > maxForceSq)
                            finalForce = finalForce.normalized * MaxForce;
                        metalRb.AddForce(finalForce);
                    }
                }
                else
                {
                    if (!magRb.isKinematic) reactionForce -= attDir * attractionForce;
                }
            }

            // 3. Ограничения и применение сил
            if (!magRb.isKinematic)
            {
                // Example: with MaxForce 50000, a sum of length 60000 is rescaled to 50000 in the
                // same direction.
                Vector3 finalTotal = totalForce + reactionForce;
                if (finalTotal.sqrMagnitude > maxForceSq)
                    finalTotal = finalTotal.normalized * MaxForce;
                magRb.AddForce(finalTotal);
            }
        }
    }

    private void OnDrawGizmos()
    {
        // When the cache is empty, such as in the editor before Start, the magnets are found by
        // scene search instead.
        foreach (var magnet in (cachedMagnets != null && cachedMagnets.Count > 0) ? cachedMagnets : new List<Magnet>(FindObjectsOfType<Magnet>()))
        {
            if (magnet == null || !magnet.IsActive) continue;
            Gizmos.color = (magnet.MagneticPole == Magnet.Pole.North) ? Color.blue : Color.red;
            Gizmos.DrawWireSphere(magnet.transform.position, magnet.Radius);
        }
    }
}
