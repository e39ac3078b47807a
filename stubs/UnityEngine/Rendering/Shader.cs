// Stand-in for the Unity engine (not Unity's code): Shader, property ids and the global shader properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly object sLock = new object();
        private static readonly Dictionary<string, int> sPropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, float> sGlobalFloats = new Dictionary<int, float>();
        private static readonly Dictionary<int, Matrix4x4> sGlobalMatrices = new Dictionary<int, Matrix4x4>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // One id per name for the whole run; ids are never reused for another name.
        public static int PropertyToID(string name)
        {
            lock (sLock)
            {
                if (!sPropertyIds.TryGetValue(name, out int id))
                {
                    id = sPropertyIds.Count + 1;
                    sPropertyIds.Add(name, id);
                }
                return id;
            }
        }

        // The stand-in has no shader list, so every name resolves; the same name gives the same
        // Shader until that object is destroyed.
        public static Shader Find(string name)
        {
            lock (sLock)
            {
                if (!sShaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader(name);
                    sShaders[name] = shader;
                }
                return shader;
            }
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            sGlobalFloats[nameID] = value;
        }

        public static void SetGlobalMatrix(int nameID, Matrix4x4 value)
        {
            sGlobalMatrices[nameID] = value;
        }

        // Unset globals read as zero, as in Unity.
        public static float GetGlobalFloat(int nameID)
        {
            return sGlobalFloats.TryGetValue(nameID, out float value) ? value : 0f;
        }

        public static Matrix4x4 GetGlobalMatrix(int nameID)
        {
            return sGlobalMatrices.TryGetValue(nameID, out Matrix4x4 value) ? value : default;
        }

        internal static void StandInReset()
        {
            sGlobalFloats.Clear();
            sGlobalMatrices.Clear();
        }
    }
}
