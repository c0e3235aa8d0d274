// Stand-in for UnityEngine's LayerMask: an int bit mask and a layer name table, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly string[] userNames = new string[24];

        int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int bits) => new LayerMask { mask = bits };

        // Unknown names get the next free layer from 8 up; -1 when none is left.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = Array.IndexOf(names, layerName);
            if (i >= 0) return i;
            lock (userNames)
            {
                for (i = 0; i < userNames.Length; i++)
                {
                    if (userNames[i] == null) userNames[i] = layerName;
                    if (userNames[i] == layerName) return i + 8;
                }
            }
            return -1;
        }
    }
}
