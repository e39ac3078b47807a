// A plain stand-in for the project's decal renderer (which draws decals on the GPU and is not rebuilt here): it keeps what is registered.
using System.Collections.Generic;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// What the decal renderer draws: the registered decal control objects, and each decal
    /// material with the number of registrations it holds.
    /// </summary>
    public static class DecalsRenderer
    {
        // --- Fields ---
        private static readonly List<DecalControlObject> sControlObjects = new List<DecalControlObject>();
        private static readonly Dictionary<Material, int> sMaterialRegistrations = new Dictionary<Material, int>();

        // --- Properties ---
        public static IReadOnlyList<DecalControlObject> ControlObjects => sControlObjects;

        /// <summary>
        /// Each registered material with its registration count; a material leaves when its count
        /// reaches zero.
        /// </summary>
        public static IReadOnlyDictionary<Material, int> MaterialRegistrations => sMaterialRegistrations;

        // --- Methods ---
        public static void RegisterDecalMaterialWithSystem(Material material)
        {
            sMaterialRegistrations.TryGetValue(material, out var count);
            sMaterialRegistrations[material] = count + 1;
        }

        /// <summary>
        /// A material that is not registered is ignored.
        /// </summary>
        public static void DeregisterDecalMaterialWithSystem(Material material)
        {
            if (!sMaterialRegistrations.TryGetValue(material, out var count))
                return;

            if (count > 1)
                sMaterialRegistrations[material] = count - 1;
            else
                sMaterialRegistrations.Remove(material);
        }

        public static void RegisterControlObject(DecalControlObject controlObject)
        {
            sControlObjects.Add(controlObject);
        }

        public static void DeregisterControlObject(DecalControlObject controlObject)
        {
            sControlObjects.Remove(controlObject);
        }
    }
}
