using System;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// One set of materials for a renderer's slots, by slot index; a null entry keeps the slot's
    /// current material.
    /// </summary>
    [Serializable]
    public class ObjectMaterialFamily
    {
        public Material[] Materials;
    }
}
