// Stand-in for UnityEngine's Random: a seedable System.Random, for running the game's scripts without Unity.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// Each seed feeds System.Random here, so a given seed gives a different sequence of
        /// numbers than in Unity, whose Random uses its own generator.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);

        // In [0,1], both ends included.
        public static float value => rng.Next(0, 16777217) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // A reversed range counts from max + 1 up to min, both included.
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive == maxExclusive ? minInclusive
            : minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive)
            : rng.Next(maxExclusive + 1, minInclusive + 1);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    if (v.sqrMagnitude > 1e-4f) return v.normalized;
                }
            }
        }

        // Uniform over rotations (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value;
                float u2 = value * 2f * Mathf.PI;
                float u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1);
                float b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
