// Stand-in for the Unity engine (not Unity's code): LayerMask and the layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Indexed by layer number; null where no layer is named.
        private static string[] sLayerNames;

        private int mMask;

        public int value
        {
            get { return mMask; }
            set { mMask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mMask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mMask = intVal };
        }

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            sLayerNames ??= ReadLayerNames();
            return layerName != null ? System.Array.IndexOf(sLayerNames, layerName) : -1;
        }

        // The one place the layer names come from: Unity's built-in layers; the project's own
        // layers (its tag manager settings) are to be read here as well.
        private static string[] ReadLayerNames()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
