/*
 * After the first qualifying event other than Despawned in each spawn, it optionally stops
 * emission, waits m_DespawnTimer seconds, detaches the root element and despawns it one frame
 * later. mTimerStarted is reset on every spawn and stops repeated events from starting more
 * timers.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    // automatically despawns after a specific time.
    public sealed class FXDespawnTimerEvent : FXEventBase
    {
        [SerializeField]
        private float m_DespawnTimer;

        // should we stop emitting particles ?
        [SerializeField]
        private bool m_StopFXEmissionOnTimerStart;

        // do not restart the timer
        private bool mTimerStarted;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSpawned(FXSpawnOptions spawnDeps)
        {
            mTimerStarted = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnQualifiedEvent(FXElement sender, FXElement.FXEvents ev, FXSpawnOptions data)
        {
            // Despawned events never start a timer, even when EventTrigger is None.
            if (mTimerStarted || ev == FXElement.FXEvents.Despawned) return;

            StartCoroutine(DespawnCoroutine(gameObject, m_DespawnTimer));

            mTimerStarted = true;
        }

        private IEnumerator DespawnCoroutine(GameObject obj, float seconds)
        {
            if(m_StopFXEmissionOnTimerStart)
                RootFXElement.StopFXEmission();
            yield return new WaitForSeconds(seconds);
            // DetachElement posts Detached once and starts its own wait for sub-effects.
            RootFXElement.DetachElement();
            yield return null;
            // Despawns the root one frame after detaching it, without waiting for that detach to
            // finish.
            RootFXElement.Despawn();
        }
    }
}
