using System;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Deactivates a prefab's GameObject while instances are made from it, so the clones start
    /// inactive; Dispose puts back the active state the prefab had.
    /// </summary>
    public sealed class DisablePrefabScope : IDisposable
    {
        // --- Fields ---
        private readonly GameObject mPrefab;
        private readonly bool mWasActive;

        public DisablePrefabScope(Component prefab)
        {
            mPrefab = prefab.gameObject;
            mWasActive = mPrefab.activeSelf;
            mPrefab.SetActive(false);
        }

        public void Dispose()
        {
            mPrefab.SetActive(mWasActive);
        }
    }
}
