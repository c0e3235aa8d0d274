// Stand-in for UnityEngine's LayerMask: an int bit mask and a layer name table, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private const int FirstUserLayer = 8;
        private static readonly string[] s_Names = NewNameTable();
        private static readonly object s_Lock = new object();

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m = new LayerMask();
            m.m_Mask = intVal;
            return m;
        }

        private static string[] NewNameTable()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        // Unknown names get the next free layer from 8 up; -1 when none is left.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (s_Lock)
            {
                for (int i = 0; i < 32; i++)
                {
                    if (s_Names[i] == layerName)
                    {
                        return i;
                    }
                }
                for (int i = FirstUserLayer; i < 32; i++)
                {
                    if (s_Names[i] == null)
                    {
                        s_Names[i] = layerName;
                        return i;
                    }
                }
                return -1;
            }
        }
    }
}
