// Stand-in for UnityEngine.Object: Unity's null rule, Destroy at the end of the frame, Instantiate with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool dontDestroy;
        private string _name;

        public virtual string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name;
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else _name = value; }
        }

        /// <summary>
        /// RuntimeHelpers.GetHashCode is not unique, so two live objects can share an ID here,
        /// unlike Unity, which gives each object its own instance ID.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// The type is shown by its short name, unlike Unity, which shows the full name such as
        /// UnityEngine.GameObject.
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa || !ba) return aa == ba;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        public override int GetHashCode() => GetInstanceID();

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Here a child object or its component marks its root as kept. Unity instead accepts
            // only root objects or their components and warns for any other.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();

        public static Object FindObjectOfType(Type type) => Engine.FindAll(type, false).FirstOrDefault();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Clone(original);
            Transform t = TransformOf(copy);
            if (t != null)
            {
                if (parent != null) t.SetParent(parent, false);
                t.SetPositionAndRotation(position, rotation);
            }
            Engine.Activate(copy);
            return copy;
        }

        static Transform TransformOf(Object o) => (o as GameObject)?.transform ?? (o as Component)?.transform;

        // Copies the original's object tree; references that lead inside it are pointed at the copies.
        static T Clone<T>(T original) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                return (T)CopyObject(original, map0);
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            Engine.suspendAwake++;
            try
            {
                GameObject dstRoot = CloneTree(srcRoot, null, map, pairs);
                dstRoot.name = srcRoot.name + "(Clone)";
                foreach (var (src, dst) in pairs)
                    CopyFields(src, dst, src.GetType(), map);
            }
            finally { Engine.suspendAwake--; }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, true);
            if (src.transform is RectTransform srt) dst.AddComponent<RectTransform>().CopyLayout(srt);
            map[src] = dst;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            dst.activeSelf_ = src.activeSelf;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            if (parent != null) dt.SetParentRaw(parent);
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (copy is Behaviour b) b.enabled_ = ((Behaviour)c).enabled_;
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.children.ToArray())
                CloneTree(child.gameObject, dt, map, pairs);
            return dst;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] AllFields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            bool engine = t.Assembly == typeof(Object).Assembly;
            for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component) && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((engine && !f.IsNotSerialized) || t.IsValueType || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField)))
                        list.Add(f);
            return fieldCache[t] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in AllFields(type))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        static object CopyObject(Object o, Dictionary<object, object> map)
        {
            var copy = (Object)Activator.CreateInstance(o.GetType(), true);
            map[o] = copy;
            CopyFields(o, copy, o.GetType(), map);
            copy._name = o._name + "(Clone)";
            return copy;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Object || v is Type) return v;
            // Delegate fields that AllFields picks are copied, with targets inside the tree
            // pointed at their copies. Unity does not serialize delegates, so its clone keeps
            // whatever the constructor set.
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    object target = part.Target != null && map.TryGetValue(part.Target, out var mt) ? mt : part.Target;
                    result = Delegate.Combine(result, target == part.Target ? part : Delegate.CreateDelegate(part.GetType(), target, part.Method));
                }
                return result;
            }
            if (t.IsValueType)
            {
                if (AllFields(t).All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType.IsValueType && f.FieldType.Namespace == "UnityEngine")) return v;
                object boxed = v;
                CopyFields(v, boxed, t, map);
                return boxed;
            }
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.IsSerializable || t.Namespace == "UnityEngine.Events" || t.GetCustomAttribute<SerializableAttribute>() != null)
            {
                object copy = Activator.CreateInstance(t, true);
                map[v] = copy;
                CopyFields(v, copy, t, map);
                return copy;
            }
            return v;
        }
    }
}
