// Stand-in for UnityEngine's physics queries and step: plain, for running the game's scripts without Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }

        // The body's transform when the collider has one, as Unity's.
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    // An unordered pair of objects.
    internal readonly struct PairKey : IEquatable<PairKey>
    {
        public readonly object a, b;

        public PairKey(object a, object b)
        {
            this.a = a;
            this.b = b;
        }

        public bool Equals(PairKey o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a);
        public override bool Equals(object o) => o is PairKey k && Equals(k);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b);
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        const float ContactOffset = 0.01f;
        const float LandingTolerance = 0.1f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        // A collider with its world shape and bounds, taken once a step.
        class Placed
        {
            public readonly Collider collider;
            public readonly Rigidbody body;
            public readonly Shape shape;
            public readonly Vector3 lo, hi;

            public Placed(Collider c)
            {
                collider = c;
                body = c.attachedRigidbody;
                shape = c.WorldShape();
                Bounds b = shape.Bounds;
                lo = b.min;
                hi = b.max;
            }
        }

        class Contact
        {
            public Collider a, b;
            public Rigidbody ra, rb;
            public bool trigger;
            public Vector3 relativeVelocity;
        }

        static readonly HashSet<PairKey> ignored = new HashSet<PairKey>();
        static Dictionary<PairKey, Contact> touching = new Dictionary<PairKey, Contact>();

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
            ignored.Clear();
            touching = new Dictionary<PairKey, Contact>();
        }

        // Transforms are read directly, so there is nothing to push.
        public static void SyncTransforms() { }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(new PairKey(collider1, collider2));
            else ignored.Remove(new PairKey(collider1, collider2));
        }

        static bool Ignored(Collider a, Collider b) => ignored.Count > 0 && ignored.Contains(new PairKey(a, b));

        // ---- queries ----

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            return Engine.Components<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q))
            {
                if (!c.WorldShape().Raycast(origin, dir, radius, out float d, out Vector3 n) || d > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = d, normal = n, point = origin + dir * d - n * radius });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, q);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(origin, direction, 0f, maxDistance, layerMask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        // A ray against shapes grown by the radius; colliders that the sphere starts in are not reported.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(origin, direction, radius, maxDistance, layerMask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        static Collider[] Overlap(Shape shape, int layerMask, QueryTriggerInteraction q)
            => Colliders(layerMask, q).Where(c => Shape.Overlap(shape, c.WorldShape(), 0f)).ToArray();

        static int Fill(Collider[] found, Collider[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Capsule(position, position, radius), layerMask, q);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, q), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Box(center, IsZero(orientation) ? Quaternion.identity : orientation, halfExtents), layerMask, q);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapBox(center, halfExtents, orientation, layerMask, q), results);

        static bool IsZero(Quaternion r) => r.x == 0f && r.y == 0f && r.z == 0f && r.w == 0f;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Capsule(start, end, radius), layerMask, q).Length > 0;

        // ---- the step ----

        /// <summary>One fixed step: kinematic moves, integration, resting on surfaces, joints, then trigger and collision messages.</summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            List<Rigidbody> all = Engine.Components<Rigidbody>().ToList();
            List<Rigidbody> bodies = all.Where(rb => rb.gameObject.activeInHierarchy).ToList();
            List<Collider> colliders = Engine.Components<Collider>().Where(c => c.Live).ToList();
            var attached = new Dictionary<Collider, Rigidbody>();
            var solids = new Dictionary<Rigidbody, List<Collider>>();
            foreach (Collider c in colliders)
            {
                Rigidbody rb = c.attachedRigidbody;
                attached[c] = rb;
                if (rb == null || c.isTrigger) continue;
                if (!solids.TryGetValue(rb, out var list)) solids[rb] = list = new List<Collider>();
                list.Add(c);
            }
            var noCollision = new HashSet<PairKey>();
            List<Joint> joints = Engine.Components<Joint>().Where(j => j.gameObject.activeInHierarchy).ToList();
            foreach (Joint j in joints)
                if (!j.enableCollision && j.connectedBody != null) noCollision.Add(new PairKey(j.Body, j.connectedBody));
            // As in Unity, the pairs that overlap at the start of the step are reported.
            Dictionary<PairKey, Contact> atStart = Touching(colliders, attached, noCollision, out _);

            foreach (Rigidbody rb in bodies)
            {
                rb.stepVelocity = rb.isKinematic ? Vector3.zero : rb.linearVelocity;
                if (!rb.isKinematic) continue;
                if (rb.hasMovePosition)
                {
                    rb.stepVelocity = (rb.movePosition - rb.position) / dt;
                    rb.position = rb.movePosition;
                }
                if (rb.hasMoveRotation) rb.rotation = rb.moveRotation;
            }

            var before = new Dictionary<Rigidbody, Bounds>();
            foreach (Rigidbody rb in bodies)
            {
                if (rb.isKinematic) continue;
                if (solids.TryGetValue(rb, out var own)) before[rb] = Union(own);
                Integrate(rb, dt, own);
            }
            foreach (Rigidbody rb in all)
            {
                rb.ClearPushes();
                rb.hasMovePosition = rb.hasMoveRotation = false;
            }

            var supports = colliders.Where(c => !c.isTrigger).Select(c => new Placed(c)).ToList();
            // Unity's solver pushes overlapping bodies apart in every direction. In this step, the
            // only correction is this lift onto a support after a body moves down into it, so
            // bodies that meet side-on or from below are left overlapping.
            foreach (var pair in before) Land(pair.Key, pair.Value, solids[pair.Key], supports);

            foreach (Joint j in joints) HoldJoint(j);

            FindContacts(colliders, attached, noCollision, atStart);
        }

        static Bounds Union(List<Collider> list)
        {
            Bounds b = list[0].WorldShape().Bounds;
            for (int i = 1; i < list.Count; i++) b.Encapsulate(list[i].WorldShape().Bounds);
            return b;
        }

        static void Integrate(Rigidbody rb, float dt, List<Collider> own)
        {
            Vector3 a = rb.force / rb.mass + rb.acceleration + (rb.useGravity ? gravity : Vector3.zero);
            Vector3 v = (rb.linearVelocity + rb.deltaV + a * dt) / (1f + rb.linearDamping * dt);
            // Inertia of a box the size of the body's colliders (a unit cube without any).
            Vector3 size = own != null ? Union(own).size : Vector3.one;
            // Unity gives a body a separate moment of inertia for each axis, worked out from its
            // colliders. This stub uses one scalar for all axes: mass·|size|²/18, which is the
            // mean of a solid box's three moments m(y²+z²)/12, m(x²+z²)/12 and m(x²+y²)/12. For
            // example, a 1×2×3 body of mass 6 gives 6·14/18 ≈ 4.67, and the 1e-6 floor keeps the
            // divisions below finite.
            float inertia = Mathf.Max(1e-6f, rb.mass * size.sqrMagnitude / 18f);
            Vector3 w = rb.angularVelocity + rb.deltaW + rb.angularImpulse / inertia + (rb.torque / inertia + rb.angularAcceleration) * dt;
            w /= 1f + rb.angularDamping * dt;
            RigidbodyConstraints f = rb.constraints;
            if ((f & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((f & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((f & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            rb.linearVelocity = v;
            rb.angularVelocity = w;
            rb.stepVelocity = v;
            if (v != Vector3.zero) rb.position += v * dt;
            float speed = w.magnitude;
            if (speed > 1e-6f) rb.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * rb.rotation;
        }

        // A body that came down into the top of a solid collider rests on it; on a loose body, the two share their fall.
        static void Land(Rigidbody rb, Bounds before, List<Collider> own, List<Placed> supports)
        {
            if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) return;
            Bounds now = Union(own);
            Vector3 lo = now.min, hi = now.max, mid = now.center;
            float bottom = lo.y, best = float.NegativeInfinity;
            Rigidbody on = null;
            const float eps = 1e-3f;
            foreach (Placed s in supports)
            {
                if (s.body == rb || s.hi.y <= bottom || hi.x <= s.lo.x + eps || lo.x >= s.hi.x - eps || hi.z <= s.lo.z + eps || lo.z >= s.hi.z - eps) continue;
                if (own.Any(c => Ignored(c, s.collider)) || Dynamic(s.body) && Jointed(rb, s.body)) continue;
                Vector3 above = new Vector3(Mathf.Clamp(mid.x, s.lo.x, s.hi.x), s.hi.y + 0.01f, Mathf.Clamp(mid.z, s.lo.z, s.hi.z));
                float top = s.shape.Raycast(above, Vector3.down, 0f, out float d, out _) ? above.y - d : s.hi.y;
                if (top > bottom && before.min.y >= top - LandingTolerance && top > best)
                {
                    best = top;
                    on = s.body;
                }
            }
            if (float.IsNegativeInfinity(best)) return;
            rb.position += new Vector3(0f, best - bottom, 0f);
            Vector3 v = rb.linearVelocity;
            if (Dynamic(on) && (on.constraints & RigidbodyConstraints.FreezePositionY) == 0)
            {
                // An inelastic contact: the support takes the pressing body's weight and fall.
                Vector3 w = on.linearVelocity;
                if (v.y >= w.y) return;
                float y = (v.y * rb.mass + w.y * on.mass) / (rb.mass + on.mass);
                rb.linearVelocity = new Vector3(v.x, y, v.z);
                on.linearVelocity = new Vector3(w.x, y, w.z);
            }
            else if (v.y < 0f) rb.linearVelocity = new Vector3(v.x, 0f, v.z);
        }

        static bool Jointed(Rigidbody a, Rigidbody b)
            => Engine.Components<Joint>().Any(j => j.Body == a && j.connectedBody == b || j.Body == b && j.connectedBody == a);

        // Keeps the connected body at its recorded pose to the joint's body; two loose bodies share the move by mass.
        static void HoldJoint(Joint j)
        {
            Rigidbody a = j.Body, b = j.connectedBody;
            if (a == null || b == null || !b.gameObject.activeInHierarchy) return;
            if (!j.recorded)
            {
                j.Record();
                return;
            }
            if (a.isKinematic && b.isKinematic) return;
            if (b.isKinematic)
            {
                Quaternion ra = b.rotation * Quaternion.Inverse(j.relativeRotation);
                a.rotation = ra;
                a.position = b.position - ra * j.relativePosition;
                a.linearVelocity = b.stepVelocity;
                a.angularVelocity = Vector3.zero;
                return;
            }
            Vector3 target = a.position + a.rotation * j.relativePosition;
            if (a.isKinematic)
            {
                b.position = target;
                b.rotation = a.rotation * j.relativeRotation;
                b.linearVelocity = a.stepVelocity;
                b.angularVelocity = Vector3.zero;
                return;
            }
            float total = a.mass + b.mass;
            Vector3 error = target - b.position;
            a.position -= error * (b.mass / total);
            b.position = a.position + a.rotation * j.relativePosition;
            b.rotation = a.rotation * j.relativeRotation;
            Vector3 v = (a.linearVelocity * a.mass + b.linearVelocity * b.mass) / total;
            Vector3 w = (a.angularVelocity * a.mass + b.angularVelocity * b.mass) / total;
            a.linearVelocity = b.linearVelocity = v;
            a.angularVelocity = b.angularVelocity = w;
        }

        // ---- contacts and messages ----

        static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

        static Vector3 VelocityOf(Rigidbody rb) => rb != null ? rb.stepVelocity : Vector3.zero;

        // The pairs that touch as the colliders stand now.
        static Dictionary<PairKey, Contact> Touching(List<Collider> colliders, Dictionary<Collider, Rigidbody> attached, HashSet<PairKey> noCollision, out Shape[] shapes)
        {
            int n = colliders.Count;
            shapes = new Shape[n];
            var lo = new Vector3[n];
            var hi = new Vector3[n];
            var movers = new bool[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = colliders[i].WorldShape();
                Bounds b = shapes[i].Bounds;
                b.Expand(ContactOffset * 2f);
                lo[i] = b.min;
                hi[i] = b.max;
                movers[i] = attached[colliders[i]] != null || colliders[i] is CharacterController;
            }

            var now = new Dictionary<PairKey, Contact>();
            for (int i = 0; i < n; i++)
            {
                if (!movers[i]) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || movers[j] && j < i) continue;
                    if (lo[i].x > hi[j].x || hi[i].x < lo[j].x || lo[i].y > hi[j].y || hi[i].y < lo[j].y || lo[i].z > hi[j].z || hi[i].z < lo[j].z) continue;
                    Collider ca = colliders[i], cb = colliders[j];
                    Rigidbody ra = attached[ca], rb = attached[cb];
                    if (ra != null && ra == rb) continue;
                    bool trigger = ca.isTrigger || cb.isTrigger;
                    if (!trigger && (!Dynamic(ra) && !Dynamic(rb) || ra != null && rb != null && noCollision.Contains(new PairKey(ra, rb)))) continue;
                    if (Ignored(ca, cb) || !Shape.Overlap(shapes[i], shapes[j], trigger ? 0f : ContactOffset)) continue;
                    now[new PairKey(ca, cb)] = new Contact { a = ca, b = cb, ra = ra, rb = rb, trigger = trigger };
                }
            }
            return now;
        }

        // Messages for the pairs that touched at the start of the step or touch at its end.
        static void FindContacts(List<Collider> colliders, Dictionary<Collider, Rigidbody> attached, HashSet<PairKey> noCollision, Dictionary<PairKey, Contact> atStart)
        {
            Dictionary<PairKey, Contact> now = Touching(colliders, attached, noCollision, out Shape[] shapes);
            foreach (var pair in atStart) now.TryAdd(pair.Key, pair.Value);
            var events = new List<(Contact c, string kind)>();
            foreach (var (key, contact) in now)
            {
                contact.relativeVelocity = VelocityOf(contact.rb) - VelocityOf(contact.ra);
                if (touching.TryGetValue(key, out Contact old) && old.trigger == contact.trigger) events.Add((contact, "Stay"));
                else
                {
                    if (old != null) events.Insert(0, (old, "Exit"));
                    events.Add((contact, "Enter"));
                }
            }
            // As in Unity, a pair ends with no Exit message when a side was disabled, deactivated or destroyed.
            var exits = touching.Where(p => !now.ContainsKey(p.Key) && Live(p.Value.a) && Live(p.Value.b)).Select(p => (p.Value, "Exit")).ToList();
            touching = now;

            var index = new Dictionary<Collider, int>();
            for (int i = 0; i < colliders.Count; i++) index[colliders[i]] = i;
            foreach (var (c, kind) in exits.Concat(events)) Dispatch(c, kind, index, shapes);
        }

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Dispatch(Contact c, string kind, Dictionary<Collider, int> index, Shape[] shapes)
        {
            if (c.trigger)
            {
                string message = "OnTrigger" + kind;
                SendBoth(c.a, c.ra, message, c.b);
                SendBoth(c.b, c.rb, message, c.a);
                return;
            }
            string name = "OnCollision" + kind;
            SendBoth(c.a, c.ra, name, MakeCollision(c.a, c.ra, c.b, c.rb, c.relativeVelocity, kind != "Exit", index, shapes));
            SendBoth(c.b, c.rb, name, MakeCollision(c.b, c.rb, c.a, c.ra, -c.relativeVelocity, kind != "Exit", index, shapes));
        }

        static Collision MakeCollision(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody, Vector3 relativeVelocity, bool touchingNow, Dictionary<Collider, int> index, Shape[] shapes)
        {
            // Unity reports the impulse its solver applied to the pair; the step applies none (no collision response), so impulse stays zero.
            var collision = new Collision { collider = other, rigidbody = otherBody, relativeVelocity = relativeVelocity };
            if (touchingNow && index.TryGetValue(self, out int si) && index.TryGetValue(other, out int oi))
                collision.contacts_ = new[] { MakeContact(self, shapes[si], other, shapes[oi]) };
            return collision;
        }

        // One contact: the other's surface point nearest this collider, with the normal pointing back at this one.
        static ContactPoint MakeContact(Collider self, Shape mine, Collider other, Shape theirs)
        {
            Vector3 c = mine.box ? mine.center : mine.CoreClosest(theirs.center);
            Vector3 p = theirs.Closest(c);
            Vector3 normal = c - p;
            if (normal.sqrMagnitude > 1e-10f) normal = normal.normalized;
            else
            {
                // Deep inside: the axis of least overlap of the two bounds.
                Bounds a = mine.Bounds, b = theirs.Bounds;
                float best = float.PositiveInfinity;
                normal = Vector3.up;
                for (int i = 0; i < 3; i++)
                {
                    float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
                    if (overlap >= best) continue;
                    best = overlap;
                    normal = Vector3.zero;
                    normal[i] = a.center[i] >= b.center[i] ? 1f : -1f;
                }
            }
            return new ContactPoint { point = p, normal = normal, thisCollider = self, otherCollider = other, separation = Mathf.Min(0f, (c - p).magnitude - (mine.box ? 0f : mine.radius)) };
        }

        // To the collider's object and its body's object; disabled scripts get physics messages too, as in Unity.
        static void SendBoth(Collider self, Rigidbody body, string message, object arg)
        {
            GameObject first = ReferenceEquals(self.gameObject, null) ? null : self.gameObject;
            Deliver(first, message, arg);
            if (body != null && body.gameObject != first) Deliver(body.gameObject, message, arg);
        }

        static void Deliver(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && go.activeInHierarchy) Engine.Call(mb, message, arg);
        }
    }
}
