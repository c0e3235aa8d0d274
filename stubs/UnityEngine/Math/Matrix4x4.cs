// Stand-in for UnityEngine's Matrix4x4: real math, for running the game's scripts without Unity.
namespace UnityEngine
{
    // An affine map, kept as its columns: where the x, y and z axes and the origin go.
    public struct Matrix4x4
    {
        Vector3 x, y, z, origin;

        Matrix4x4(Vector3 x, Vector3 y, Vector3 z, Vector3 origin)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.origin = origin;
        }

        public static Matrix4x4 identity => new Matrix4x4(Vector3.right, Vector3.up, Vector3.forward, Vector3.zero);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new Matrix4x4(q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z), pos);

        Vector3 Turn(Vector3 v) => x * v.x + y * v.y + z * v.z;

        public Vector3 MultiplyPoint3x4(Vector3 p) => Turn(p) + origin;

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(a.Turn(b.x), a.Turn(b.y), a.Turn(b.z), a.MultiplyPoint3x4(b.origin));
    }
}
