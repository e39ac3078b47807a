// Stand-in for the Unity engine (not Unity's code): Renderer and the renderer components (enabled flag and materials).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool mEnabled = true;
        private Material[] mMaterials = new Material[0];

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        // The materials as assigned, shared with whoever else uses them.
        public Material[] sharedMaterials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = (Material[])value.Clone(); }
        }

        // As in Unity: reading gives the renderer its own copy of each material it does not yet
        // own ("<name> (Instance)") and returns a new array; changes to the array apply only
        // when it is assigned back.
        public Material[] materials
        {
            get
            {
                var result = new Material[mMaterials.Length];
                for (int i = 0; i < mMaterials.Length; ++i)
                {
                    var material = mMaterials[i];
                    if (material != null && !ReferenceEquals(material.mInstanceOwner, this))
                    {
                        material = new Material(material) { name = material.name + " (Instance)" };
                        material.mInstanceOwner = this;
                    }
                    result[i] = material;
                }
                mMaterials = result;
                return (Material[])result.Clone();
            }
            set { mMaterials = (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
