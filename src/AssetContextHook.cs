using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// contexthooks are a way to specialize asset loading callbacks as well as making some common
    /// scenarios easier to implement.
    /// </summary>
    public abstract class AssetContextHook : IDisposable, IReleasable
    {
        // A nice helper to just release any variant instance
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(AssetContextHook assetContextHook)
        {
            // Hooks that do not implement IReleasable are left alone; every hook deriving from
            // this class does, so the check only matters for a null argument.
            IReleasable releasable = assetContextHook as IReleasable;
            if (releasable != null) releasable.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetContextHook Clone(AssetContextHook source)
        {
            // Returns null for a null source so callers can clone optional hooks without checking
            // first.
            return source?.Clone();
        }

        public abstract void AttachInstance(GameObject instance);

        public abstract void Release();

        public abstract bool IsReserved { get; }

        protected abstract AssetContextHook Clone();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IDisposable.Dispose() { this.Release(); }
    }
}
