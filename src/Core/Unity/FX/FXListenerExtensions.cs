/*
 * Extension methods that fire an effect's listener lists: one overload for LOD changes, one for
 * posted FX events and a generic one for single-argument actions, each passing its arguments
 * unchanged to every listener in the list.
 */
using System;
using System.Collections.Generic;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Calls every listener in an effect's listener list, in the order they were added. Null
    /// entries are skipped.
    /// </summary>
    public static class FXListenerExtensions
    {
        public static void Fire(this List<FXElement.LODChangedDelegate> listeners, FXElement elementChanged, LOD fromLOD, LOD toLOD)
        {
            // Count is read again on each step, so a listener that a call adds to the list during
            // the loop is also called in this same pass.
            for (int i = 0; i < listeners.Count; ++i)
            {
                listeners[i]?.Invoke(elementChanged, fromLOD, toLOD);
            }
        }

        public static void Fire(this List<FXElement.FXEventPostDelegate> listeners, FXElement fromElement, FXElement.FXEvents ev, FXSpawnOptions options, object data)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                listeners[i]?.Invoke(fromElement, ev, options, data);
            }
        }

        public static void Fire<T>(this List<Action<T>> listeners, T arg)
        {
            for (int i = 0; i < listeners.Count; ++i)
            {
                listeners[i]?.Invoke(arg);
            }
        }
    }
}
