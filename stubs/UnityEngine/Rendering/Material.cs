// Stand-in for the Unity engine (not Unity's code): Material and MaterialPropertyBlock (they hold values, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, float> mFloats = new Dictionary<int, float>();

        // The renderer that made this material as its own instance (Renderer.materials).
        internal Renderer mInstanceOwner;

        public Material(Shader shader)
        {
            if (shader == null)
            {
                throw new ArgumentNullException(nameof(shader));
            }
            this.shader = shader;
        }

        // A copy of the source: same shader, name and property values.
        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            shader = source.shader;
            name = source.name;
            foreach (var entry in source.mFloats)
            {
                mFloats[entry.Key] = entry.Value;
            }
        }

        public Shader shader { get; private set; }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            mFloats[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return mFloats.TryGetValue(nameID, out float value) ? value : 0f;
        }
    }

    // Per-draw property overrides; the callers only create and hold blocks.
    public sealed class MaterialPropertyBlock
    {
    }
}
