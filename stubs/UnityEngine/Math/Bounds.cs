// Stand-in for UnityEngine's Bounds: real math, for running the game's scripts without Unity.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        Vector3 half;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            half = size * 0.5f;
        }

        public Vector3 size => half * 2f;
        public Vector3 min => center - half;
        public Vector3 max => center + half;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = Vector3.Min(min, point), hi = Vector3.Max(max, point);
            half = (hi - lo) * 0.5f;
            center = lo + half;
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public void Expand(float amount) => half += new Vector3(amount, amount, amount) * 0.5f;

        public bool Intersects(Bounds b)
        {
            Vector3 lo = min, hi = max, bLo = b.min, bHi = b.max;
            return lo.x <= bHi.x && hi.x >= bLo.x && lo.y <= bHi.y && hi.y >= bLo.y && lo.z <= bHi.z && hi.z >= bLo.z;
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }
    }
}
