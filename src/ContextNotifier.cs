/*
 * Hands out pooled context hooks that carry an identifier, and routes "instance attached" calls
 * from those hooks to listeners registered on this notifier. SetUp creates the static hook pool,
 * through the bound PoolManager if Bind ran first, and TearDown drops all listeners and releases
 * that pool. Get reserves a hook and stores in it the identifier and the listener delegate current
 * at that moment. When an asset instance is attached, the hook calls that delegate with the
 * identifier and the instance. The pool is a static field of the nested generic type, so every
 * notifier closed over the same type arguments shares it.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public abstract class ContextNotifier<TBase, TIdentifier, THook>
        : ISetUp, IUse<PoolManager> where THook : ContextNotifier<TBase, TIdentifier, THook>.SpecializedContextHook<THook>, new()
    {
        /// <summary>
        /// Multicast delegate built by AddListener and RemoveListener. Delegates are immutable, so
        /// a hook keeps the value it got from Get, and later listener changes do not reach hooks
        /// already reserved.
        /// </summary>
        private SpecializedContextHook<THook>.Listener mInstanceAttachListener;

        /// <summary>
        /// Set by Bind and read only in SetUp, so Bind must come first for the manager's pool to be
        /// used.
        /// </summary>
        private PoolManager mPoolManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssetContextHook Get(TIdentifier identifier)
        {
            // Needs SetUp to have run, since Reserve takes from the static pool that SetUp
            // creates.
            return SpecializedContextHook<THook>.Reserve(identifier, mInstanceAttachListener);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddListener(SpecializedContextHook<THook>.Listener listener)
        {
            // Adding the same listener twice makes it fire twice per attach, and each
            // RemoveListener takes out one occurrence.
            mInstanceAttachListener += listener;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveListener(SpecializedContextHook<THook>.Listener listener)
        {
            mInstanceAttachListener -= listener;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.SetUp()
        {
            // Initialize returns early when the pool exists, so the first notifier of this closed
            // type decides how the pool is made.
            SpecializedContextHook<THook>.Initialize(mPoolManager);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.TearDown()
        {
            mInstanceAttachListener = null;
            // Releases every pooled hook and clears the shared pool, which affects all notifiers
            // sharing these type arguments.
            SpecializedContextHook<THook>.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolManager>.Bind(PoolManager service)
        {
            mPoolManager = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolManager>.Unbind(PoolManager service)
        {
            mPoolManager = null;
        }

        /// <summary>
        /// A pooled hook that stores an identifier and a listener and passes them on in
        /// AttachInstance. TDerived is the concrete type the pool creates through new().
        /// </summary>
        public abstract class SpecializedContextHook<TDerived> : AssetContextHook
            where TDerived : SpecializedContextHook<TDerived>, new()
        {
            private static StackPool<TDerived> sPool;

            private Listener mDelegate;
            private TIdentifier mIdentifier;
            /// <summary>
            /// Set by Reserve, cleared by Reset, and also set by the constructor, so a freshly
            /// created instance reports reserved.
            /// </summary>
            private bool mIsReserved;

            public override bool IsReserved
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return mIsReserved; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void Initialize(PoolManager poolManager)
            {
                if (sPool != null) return;

                // Both paths give a pool sized for 20 hooks; without a manager a standalone
                // StackPool is built with 0 passed as its second argument.
                sPool = poolManager != null
                    ? poolManager.CreateStackPool<TDerived>(20)
                    : new StackPool<TDerived>(20, 0);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void Shutdown()
            {
                if (sPool == null) return;

                sPool.ReleaseAll();
                sPool = null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static TDerived Reserve(TIdentifier identifier, Listener handler)
            {
                // Reuses a pooled hook or creates one, then overwrites all three fields, so
                // nothing carries over from an earlier use.
                var i = sPool.GetOrCreate();

                i.mIdentifier = identifier;
                i.mIsReserved = true;
                i.mDelegate = handler;
                return i;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Release()
            {
                // Hooks the pool does not report as its own are left untouched, so their fields
                // stay set.
                if (!sPool.Contains((TDerived) this)) return;

                // Reset runs before the hook returns to the pool, so a pooled hook keeps no
                // identifier or listener.
                Reset();
                sPool.Release((TDerived) this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void AttachInstance(GameObject instance)
            {
                // After Release the delegate is null, so attaching an instance through a released
                // hook does nothing.
                if (mDelegate != null) mDelegate(mIdentifier, instance);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override AssetContextHook Clone()
            {
                // The copy is a separate pooled hook with the same identifier and listener, and it
                // must be released on its own.
                var i = Reserve(mIdentifier, mDelegate);
                return i;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void Reset()
            {
                mIsReserved = false;
                mIdentifier = default(TIdentifier);
                mDelegate = null;
            }

            protected SpecializedContextHook()
            {
                mIsReserved = true;
            }

            /// <summary>
            /// The assets identifier. This is used by the contexthook to know the identifier that was used
            /// to load the asset.
            /// </summary>
            /// <param name="dataId">this is the identifier you loaded the asset with, usually an int athats an index into a table somewhere</param>
            /// <param name="instance">the instance that had the contexthook attached to it.</param>
            public delegate void Listener(TIdentifier dataId, GameObject instance);
        }
    }
}
