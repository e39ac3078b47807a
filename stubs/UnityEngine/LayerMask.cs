// Stand-in for the Unity engine (not Unity's code): LayerMask and the layer names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Indexed by layer number; null where no layer is named.
        private static string[] sLayerNames;

        private int mMask;

        public int value => mMask;

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mMask = intVal };
        }

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            sLayerNames ??= ReadLayerNames();
            return layerName != null ? Array.IndexOf(sLayerNames, layerName) : -1;
        }

        // The one place the layer names come from: the project's tag manager settings
        // (ProjectSettings/TagManager.asset, copied beside the program), whose "layers:" list
        // holds the 32 layers in order; an entry with no name is an unnamed layer.
        private static string[] ReadLayerNames()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            var names = new List<string>();
            bool inLayers = false;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line == "  layers:")
                {
                    inLayers = true;
                }
                else if (inLayers && line.StartsWith("  -"))
                {
                    string name = line.Substring(3).Trim();
                    names.Add(name.Length > 0 ? name : null);
                }
                else if (inLayers)
                {
                    break;
                }
            }
            return names.ToArray();
        }
    }
}
