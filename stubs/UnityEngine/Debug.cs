// Stand-in for Unity (UnityEngine.Debug, UnityEngine.LayerMask): log lines go to standard output,
// warnings and errors prefixed. Layers: Unity's builtin ones fixed; user layers numbered from 8,
// in the order of StandIn.LayerNames, then in the order first named.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Debug
    {
        static readonly object theLock = new object();

        static void Write(string thePrefix, object theMessage)
        {
            lock (theLock)
            {
                Console.Out.WriteLine(thePrefix + (theMessage == null ? "Null" : theMessage.ToString()));
                Console.Out.Flush();
            }
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored here, as it is in each overload that takes one. In Unity
        /// it links the console entry to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Error: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Error: ", exception); }
    }

    public struct LayerMask
    {
        static readonly string[] theBuiltinNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly List<string> theNamedLayers = new List<string>();

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        // -1 for no name, or when the 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            int aBuiltin = Array.IndexOf(theBuiltinNames, layerName);
            if (aBuiltin >= 0)
            {
                return aBuiltin;
            }
            string[] aSet = StandIn.LayerNames ?? new string[0];
            int anIndex = Array.IndexOf(aSet, layerName);
            if (anIndex < 0)
            {
                anIndex = theNamedLayers.IndexOf(layerName);
                if (anIndex < 0)
                {
                    theNamedLayers.Add(layerName);
                    anIndex = theNamedLayers.Count - 1;
                }
                anIndex += aSet.Length;
            }
            return anIndex + 8 < 32 ? anIndex + 8 : -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer >= 0 && layer < theBuiltinNames.Length)
            {
                return theBuiltinNames[layer] ?? "";
            }
            string[] aSet = StandIn.LayerNames ?? new string[0];
            int anIndex = layer - 8;
            if (anIndex >= 0 && anIndex < aSet.Length)
            {
                return aSet[anIndex];
            }
            anIndex -= aSet.Length;
            return anIndex >= 0 && anIndex < theNamedLayers.Count ? theNamedLayers[anIndex] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int aMask = 0;
            foreach (string aName in layerNames)
            {
                int aLayer = NameToLayer(aName);
                if (aLayer >= 0) aMask |= 1 << aLayer;
            }
            return aMask;
        }

        internal static void Reset() { theNamedLayers.Clear(); }
    }
}
