/*
 * Wraps a translation-only 3D transform: CreateTranslation stores a Vector3 through the private
 * constructor and Translation returns it unchanged; the readonly struct cannot change after
 * creation.
 */
using UnityEngine;

namespace Carbon.Core.XForm
{
    /// <summary>
    /// A 3D transform; it holds a translation.
    /// </summary>
    public readonly struct XForm3D
    {
        // --- Fields ---
        private readonly Vector3 mTranslation;

        private XForm3D(Vector3 translation)
        {
            mTranslation = translation;
        }

        public static XForm3D CreateTranslation(Vector3 translation)
        {
            return new XForm3D(translation);
        }

        public Vector3 Translation()
        {
            return mTranslation;
        }
    }
}
