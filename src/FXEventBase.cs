/*
 * Base for add-on behaviours under an FXElement. In Awake each one finds the nearest FXElement on
 * itself or its parents and adds its cached handler to that root's EventPosted. Each posted event
 * reaches OnQualifiedEvent while the component is active and enabled and EventTrigger is None or
 * matches. Spawned and Despawned also go to OnSpawned and OnDespawned, whether or not the
 * component is enabled. Subclasses that override Awake must call base.Awake so RootFXElement is
 * set.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace Carbon.Core.Unity
{
    // effects source bases
    public abstract class FXEventBase : MonoBehaviour
    {
        public FXElement.FXEvents EventTrigger;
        /// <summary>
        /// HandleFXEvent, cached once by the constructor so the same delegate is added to the
        /// root's list.
        /// </summary>
        private readonly FXElement.FXEventPostDelegate mHandleFXEvent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected FXEventBase()
        {
            mHandleFXEvent = HandleFXEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Awake()
        {
            // Without an FXElement on this object or a parent, RootFXElement stays null and the
            // next line throws.
            RootFXElement = GetComponentInParent<FXElement>();
            RootFXElement.EventPosted.Add(mHandleFXEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleFXEvent(FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions options, object data)
        {
            if (
                isActiveAndEnabled &&
                (EventTrigger == FXElement.FXEvents.None || ev == EventTrigger)
            ) OnQualifiedEvent(fromElement, ev, options);

            // Runs after the qualified-event check, so a Spawned event that matches reaches both
            // OnQualifiedEvent and OnSpawned.
            switch (ev)
            {
                case FXElement.FXEvents.Spawned:
                    OnSpawned(options);
                    break;
                case FXElement.FXEvents.Despawned:
                    OnDespawned(options);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnSpawned(FXSpawnOptions data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnDespawned(FXSpawnOptions data)
        {
        }

        protected abstract void OnQualifiedEvent(FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions data);

        protected FXElement RootFXElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
