// Stand-in for UnityEngine's Light, Renderer, Material and Camera: plain holders of the values the scripts set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { }

        public Material(Material source)
        {
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            name = source.name;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var f) ? f : 0f;
        // Nothing sets vectors on a material, so each reads as zero.
        public Vector4 GetVector(string property) => default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public static class Shader
    {
        static readonly List<string> ids = new List<string>();

        /// <summary>
        /// Unity's property ids are arbitrary integers. Here an id is the name's position in the
        /// list in order of first request, so the first name asked for gets 0, the next new name
        /// gets 1, and so on.
        /// </summary>
        public static int PropertyToID(string name)
        {
            int i = ids.IndexOf(name);
            if (i < 0) { ids.Add(name); i = ids.Count - 1; }
            return i;
        }

        internal static string NameOf(int id) => id >= 0 && id < ids.Count ? ids[id] : "";
    }

    public class Renderer : Component
    {
        private Material _material;
        private bool _instanced;
        public bool enabled = true;

        // Reading .material gives this renderer its own copy, as Unity does.
        public Material material
        {
            get
            {
                if (!_instanced)
                {
                    _material = _material == null ? new Material() : new Material(_material);
                    _instanced = true;
                }
                return _material;
            }
            set { _material = value; _instanced = true; }
        }

        /// <summary>
        /// Unity works this out from the mesh's bounds carried into world space. This stub instead
        /// returns a box at the transform's position sized by lossyScale, ignoring the mesh and the
        /// rotation, so an unscaled Plane reports size 1×1×1 rather than 10 wide.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        // Set replaces the stored block with a copy, so a block shared by clones is never changed in place.
        private MaterialPropertyBlock _block;

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            var copy = new MaterialPropertyBlock();
            properties.CopyTo(copy);
            _block = copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (_block != null) _block.CopyTo(dest);
            else dest.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Components<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => Screen.width > 0 ? Screen.width : 1280;
        public int pixelHeight => Screen.height > 0 ? Screen.height : 720;
        public float aspect => (float)pixelWidth / pixelHeight;

        public Ray ViewportPointToRay(Vector3 p)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((p.x * 2f - 1f) * tan * aspect, (p.y * 2f - 1f) * tan, 1f);
            // Unity starts this ray on the camera's near plane. This stub starts it at the
            // camera's own position, so a hit distance measured along it includes the near-plane
            // gap.
            return new Ray(transform.position, transform.TransformDirection(local.normalized));
        }

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / pixelWidth, p.y / pixelHeight, 0f));

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = transform.InverseTransformDirection(world - transform.position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (local.z * tan * aspect) * 0.5f + 0.5f, local.y / (local.z * tan) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
