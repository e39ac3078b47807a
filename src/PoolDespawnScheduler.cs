/*
 * Holds one pool's delayed despawns, grouped into buckets of instances keyed by the absolute
 * Time.time at which they fall due. ScheduleDespawnAt files an instance into the bucket for its
 * timestamp and records it in mAwaitingDespawn. The pool's Update calls Iterate for as long as
 * HasNext reports a due bucket. Iterate despawns each instance in a popped bucket through the
 * pool, then clears the bucket and keeps it in mRetiredList, so a later schedule reuses it instead
 * of allocating a new one.
 */
using Carbon.Core.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Unity
{
    internal sealed class PoolDespawnScheduler
    {
        // --- Constants ---
        private const int kDefaultDespawnListCapacity = 100;

        // --- Types ---
        private struct DespawnData : System.IEquatable<DespawnData>
        {
            private UnityEngine.Object mInstance;
            private object mData;

            // --- Properties ---
            public UnityEngine.Object Instance
            {
                get => mInstance;
                set => mInstance = value;
            }

            public object Data {
                get => mData;
                private set => mData = value;
            }

            // --- Constructors ---
            public DespawnData(UnityEngine.Object instance, object data)
            {
                mInstance = instance;
                mData = data;
            }

            // --- Methods ---
            public override int GetHashCode()
            {
                return Instance.GetHashCode();
            }

            /// <summary>
            /// Two entries are equal when they name the same instance, and the data is ignored. A
            /// bucket therefore holds at most one entry per instance. Scheduling the same instance
            /// twice at one timestamp keeps the first entry's data, because HashSet.Add leaves an
            /// existing equal element in place.
            /// </summary>
            public bool Equals(DespawnData other)
            {
                return Instance == other.Instance;
            }
        }

        // --- Fields ---

        private HashSet<UnityEngine.Object> mAwaitingDespawn;
        private List<HashSet<DespawnData>> mRetiredList;
        private SortedCollection<float, HashSet<DespawnData>> mSchedule;
        private PrefabPoolBase mSpawnPool;
        /// <summary>
        /// Scratch entry reused for adds and lookups. Lookups fill in only the instance, which is
        /// all that equality and the hash read.
        /// </summary>
        private static DespawnData sDespawnDataComparer = new DespawnData(null, null);

        // --- Properties ---
        public int Count => mAwaitingDespawn.Count;

        // --- Constructors ---
        public PoolDespawnScheduler(PrefabPoolBase spawnPool)
        {
            mAwaitingDespawn = new HashSet<UnityEngine.Object>();
            mRetiredList = new List<HashSet<DespawnData>>();
            mSchedule = new SortedCollection<float, HashSet<DespawnData>>();
            mSpawnPool = spawnPool;
        }

        // --- Methods ---

        public bool HasNext()
        {
            // True only when a bucket exists and the earliest scheduled timestamp is not later
            // than the current Time.time.
            var result = mSchedule.Count > 0 && UnityEngine.Time.time >= mSchedule.MinTimestamp;
            return result;
        }

        public bool Contains(UnityEngine.Object instance)
        {
            return mAwaitingDespawn.Contains(instance);
        }

        public void ScheduleDespawnAt(float time, UnityEngine.Object instance, object data)
        {
            sDespawnDataComparer = new DespawnData(instance, data);

            // Entries share a bucket only when their float timestamps are exactly equal. Two
            // instances due at 5.0 give one bucket of two, while 5.0 and 5.01 give two buckets.
            if (mSchedule.TryGetValue(time, out var bucketForTimestamp))
            {
                bucketForTimestamp.Add(sDespawnDataComparer);
            }
            else
            {
                if (!mRetiredList.TryTakeLast(out var bucket))
                    bucket = new HashSet<DespawnData>();

                bucket.Add(sDespawnDataComparer);
                mSchedule.Add(time, bucket);
            }
            // Rescheduling at a different time adds a second entry; the first to fire despawns the
            // instance, and the despawn drops the other.
            mAwaitingDespawn.Add(instance);
        }

        public void Iterate()
        {
            var time = UnityEngine.Time.time;
            // Handles at most one bucket per call. The pool's Update repeats the call while
            // HasNext holds, so several due timestamps are drained in one frame.
            if(mSchedule.TryPopDataAt(time, out var despawnBucket))
            {
                foreach(var despawnData in despawnBucket)
                {
                    var instance = despawnData.Instance;
                    mSpawnPool.Despawn(instance, despawnData.Data);
                    mAwaitingDespawn.Remove(instance);
                }

                despawnBucket.Clear();
                mRetiredList.Add(despawnBucket);
            }
        }

        public float GetDespawnTimeForInstance(UnityEngine.Object instance)
        {
            sDespawnDataComparer = new DespawnData(instance, null);
            // Returns the key of the first bucket, in the schedule's enumeration order, that holds
            // the instance. An instance with no entry ends in the exception below.
            foreach(var kvp in mSchedule)
            {
                if (kvp.Value.Contains(sDespawnDataComparer))
                    return kvp.Key;
            }

            throw new System.Exception($"{nameof(PoolDespawnScheduler)}.{nameof(GetDespawnTimeForInstance)}: Could not find instance {instance}");
        }

        public void Remove(UnityEngine.Object instance)
        {
            // Drops the instance's entries from every bucket, so a cancelled despawn never fires.
            sDespawnDataComparer = new DespawnData(instance, null);
            foreach(var kvp in mSchedule)
                kvp.Value.Remove(sDespawnDataComparer);
            mAwaitingDespawn.Remove(instance);
        }

        public void Clear()
        {
            mSchedule.Clear();
            mRetiredList.Clear();
            mAwaitingDespawn.Clear();
        }
    }
}
