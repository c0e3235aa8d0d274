// Stand-in for UnityEngine's LineRenderer, SpriteRenderer, MeshFilter, Mesh, MaterialPropertyBlock, RenderSettings and Gizmos: plain holders; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        /// <summary>
        /// This always holds exactly two points, like Unity's default positionCount, and the count
        /// cannot be changed here.
        /// </summary>
        Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(Shader.NameOf(id), value);
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
        public void Clear() => vectors.Clear();

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.vectors.Clear();
            foreach (var kv in vectors) dest.vectors[kv.Key] = kv.Value;
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;

        internal static void Reset()
        {
            fog = false;
            fogDensity = 0.01f;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
