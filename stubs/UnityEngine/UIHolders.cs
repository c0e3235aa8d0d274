// Stand-in for UnityEngine's RectTransform and CanvasGroup: plain holders of the layout values the scripts set; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    // A GameObject starts with a plain Transform; AddComponent<RectTransform>() swaps it for this one.
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;

        // Puts a RectTransform in place of go's Transform, keeping its pose, parent, sibling index and children.
        internal static RectTransform Replace(GameObject go, Transform old)
        {
            var rt = new RectTransform();
            rt.gameObject_ = go;
            go.components[go.components.IndexOf(old)] = rt;
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            foreach (Transform child in old.children.ToArray()) child.SetParentRaw(rt);
            Transform parent = old.parent;
            if (parent != null)
            {
                int index = old.GetSiblingIndex();
                old.SetParentRaw(null);
                rt.SetParentRaw(parent);
                parent.children.Remove(rt);
                parent.children.Insert(index, rt);
            }
            old.destroyed = true;
            return rt;
        }

        internal void CopyLayout(RectTransform from) => anchoredPosition = from.anchoredPosition;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
