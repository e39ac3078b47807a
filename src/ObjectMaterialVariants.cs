/*
 * Swaps a GameObject's renderer materials between preset families: each family supplies a
 * replacement material for each slot, and a null entry keeps what that slot already holds. The
 * extension methods on GameObject find the single ObjectMaterialVariants component and either
 * count its families or apply one of them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    [DisallowMultipleComponent]
    public class ObjectMaterialVariants : MonoBehaviour
    {
        public ObjectMaterialFamily[] MaterialFamilies;

        private int             mCurrentFamily;
        private Material[]      mOriginalMaterials;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMaterialFamily(int index)
        {
            // Asserts only that index is below the number of families.
            Log.Assert(MaterialFamilies.LengthSafe() > index, "MaterialFamilies != null && MaterialFamilies.Length > mMaterialFamilyIndex");

            if(mOriginalMaterials == null)
            { mOriginalMaterials = new Material[gameObject.GetComponent<Renderer>().materials.Length]; }

            mCurrentFamily = index;
            // Renderer.materials returns a copy of the array, so the edited copy has to be
            // assigned back below for the swap to take effect.
            Material[] swap = gameObject.GetComponent<Renderer>().materials;

            for(int i = 0; i < swap.Length; ++i)
            {
                // The family's Materials array needs at least as many entries as the renderer has
                // slots; a null entry leaves that slot unchanged, so a family can override only
                // some of the slots.
                if(MaterialFamilies[mCurrentFamily].Materials[i] != null)
                {
                    swap[i] = MaterialFamilies[mCurrentFamily].Materials[i];
                }
            }

            gameObject.GetComponent<Renderer>().materials = swap;
        }
    }

    public static class ObjectMaterialHelpers
    {
        /// <summary>
        /// Shared by every call, so GetComponents refills it instead of allocating a new list each
        /// time.
        /// </summary>
        private static List<ObjectMaterialVariants> mMaterialOptionsScratchpad = new List<ObjectMaterialVariants>(4);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetObjectMaterialVariantCount(this GameObject go)
        {
            // Counts the families of the one component (DisallowMultipleComponent), 0 without it.
            go.GetComponents(mMaterialOptionsScratchpad);
            return mMaterialOptionsScratchpad.Count > 0 ? mMaterialOptionsScratchpad[0].MaterialFamilies.LengthSafe() : 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetObjectMaterialVariant(this GameObject go, int variantIndex)
        {
            ObjectMaterialVariants variants = go.GetComponent<ObjectMaterialVariants>();
            // Without the component, the call does nothing.
            if(variants != null)
            { variants.SetMaterialFamily(variantIndex); }
        }
    }
}
