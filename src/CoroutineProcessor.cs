/*
 * Applies a CoroutineStore's add and remove notifications to a coroutine runner, but defers the
 * work. The store's events only enqueue names; Update or Stop later drains the queues and starts
 * or stops coroutines on the calling thread. Started coroutines are remembered by name so that a
 * removal can stop the running instance.
 */
using System.Collections;
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Threading;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Unity
{
    public class CoroutineProcessor
    {
        private readonly ICoroutineRunner mCoroutineRunner;

        public CoroutineStore Store { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.mStore; } }
        private readonly CoroutineStore mStore;
        /// <summary>
        /// Names the store has added, waiting for the next ProcessAdded.
        /// </summary>
        private readonly ProducerConsumerQueue<string> mAddedQueue;
        private readonly ProducerConsumerQueue<string> mRemovedQueue;
        // The coroutine started for each name, so that a removed name can be stopped.
        private readonly Dictionary<string, IEnumerator> mStarted;

        private bool mRunning;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CoroutineProcessor(ICoroutineRunner coroutineRunner, CoroutineStore store)
        {
            mCoroutineRunner = coroutineRunner;
            mStore = store;
            mAddedQueue = new ProducerConsumerQueue<string>();
            mRemovedQueue = new ProducerConsumerQueue<string>();
            mStarted = new Dictionary<string, IEnumerator>();

            mStore.OnCoroutineAdded += HandleCoroutineAdded;
            mStore.OnCoroutineRemoved += HandleCoroutineRemoved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            mRunning = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            // Removals are applied before the flag clears, so pending stops reach both the store
            // and the runner.
            this.ProcessRemoved();

            mRunning = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            // Pending removals are drained and dropped here without stopping anything; only Stop
            // applies them. Pending additions are then started.
            this.ProcessRemoved(false);
            this.ProcessAdded();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleCoroutineAdded( string name )
        {
            this.mAddedQueue.Enqueue(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleCoroutineRemoved( string name )
        {
            this.mRemovedQueue.Enqueue(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAdded(bool doStart = true)
        {
            string name;
            while ( this.mAddedQueue.TryDequeue(out name) )
            {
                // With doStart false, names are still dequeued and then dropped.
                if ( doStart == false ) continue;
                var coroutine = this.mStore.Start(name);
                // A second add under the same name replaces the tracked coroutine, so a later
                // removal stops only the newest one.
                this.mStarted[name] = coroutine;
                this.mCoroutineRunner.Run(coroutine);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRemoved(bool doStop = true)
        {
            string name;
            while ( this.mRemovedQueue.TryDequeue(out name) )
            {
                if ( doStop == false ) continue;
                this.mStore.Stop(name);
                IEnumerator coroutine;
                // The store is told to stop either way; the runner is asked to stop only a
                // coroutine this processor started.
                if ( this.mStarted.Remove(name, out coroutine) ) this.mCoroutineRunner.Stop(coroutine);
            }
        }
    }
}
