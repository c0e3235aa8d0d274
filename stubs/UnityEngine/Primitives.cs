// Stand-in for UnityEngine's built-in primitives: a GameObject with a MeshFilter (unit mesh bounds), a MeshRenderer and a matching collider.
namespace UnityEngine
{
    internal static class Primitives
    {
        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    size = new Vector3(1f, 2f, 1f);
                    break;
                case PrimitiveType.Plane:
                    size = new Vector3(10f, 0f, 10f);
                    break;
                case PrimitiveType.Quad:
                    size = new Vector3(1f, 1f, 0f);
                    break;
                default:
                    size = Vector3.one;
                    break;
            }
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshRenderer>().material = new Material { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                // Unity gives a Plane and a Quad a MeshCollider. This stub gives them a
                // BoxCollider sized to the mesh bounds instead, so a Plane gets a flat 10×0×10
                // box.
                default:
                    go.AddComponent<BoxCollider>().size = size;
                    break;
            }
            return go;
        }
    }
}
