/*
 * Schedules clones from one prefab pool to spawn at given game times and spawns them once
 * Time.time reaches those times. Spawns that share exactly the same float time go into one list
 * under that key in a sorted collection. Iterate spawns every batch that is due, places each
 * clone, then removes the batch and moves its emptied list to a retired pool for reuse. Count
 * tracks the waiting spawns across ScheduleSpawnAt, Remove, Clear and Iterate.
 */
using Carbon.Core.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Unity
{
    internal sealed partial class PoolSpawnScheduler
    {
        /// <summary>
        /// The starting capacity of a list made when no retired list is available.
        /// </summary>
        private const int kDefaultSpawnListCapacity = 100;

        /// <summary>
        /// One waiting spawn: the position and rotation for the clone, plus a payload. Contains and
        /// Remove match the payload by reference, but Iterate places the clone without passing the
        /// payload on.
        /// </summary>
        private struct SpawnData
        {
            public readonly Vector3 Spawnpoint;
            public readonly Quaternion SpawnOrientation;
            public readonly object Data;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SpawnData(Vector3 spawnPoint, Quaternion orientation, object data = null)
            {
                Spawnpoint = spawnPoint;
                SpawnOrientation = orientation;
                Data = data;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SpawnData(bool parentOnSpawn, Vector3 spawnPoint, Quaternion additionalOrientation, object data = null)
            {
                Spawnpoint = spawnPoint;
                SpawnOrientation = Quaternion.identity * additionalOrientation;
                Data = data;
            }
        }

        private SortedCollection<float, List<SpawnData>> mSchedule;
        private List<List<SpawnData>> mRetiredList;
        private PrefabPoolBase mSpawnPool;
        /// <summary>
        /// The number of spawns waiting in the schedule.
        /// </summary>
        public int Count { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PoolSpawnScheduler(PrefabPoolBase spawnPool)
        {
            mSchedule = new SortedCollection<float, List<SpawnData>>();
            mRetiredList = new List<List<SpawnData>>();
            mSpawnPool = spawnPool;
        }

        /// <summary>
        /// True when a waiting spawn carries the instance as its data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Object instance)
        {
            foreach (List<SpawnData> spawnList in mSchedule.Values)
            {
                foreach (SpawnData spawnData in spawnList)
                {
                    if (ReferenceEquals(spawnData.Data, instance))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the waiting spawns that carry the instance as their data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(Object instance)
        {
            foreach (List<SpawnData> spawnList in mSchedule.Values)
            {
                // RemoveAll returns how many entries it dropped, which keeps Count in step. A list
                // emptied here stays in the schedule under its time until Iterate or Clear removes
                // it.
                Count -= spawnList.RemoveAll(spawnData => ReferenceEquals(spawnData.Data, instance));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasNext()
        {
            // Only the front key is checked. A batch is due when its time is at or before
            // Time.time, and an empty schedule is never due.
            return mSchedule.Count > 0 && mSchedule.PeekKey() <= UnityEngine.Time.time;
        }

        /// <summary>
        /// The time is an exact float key, so 2.0f and a computed 1.9999999f form two separate
        /// batches. A time already in the past comes due on the next Iterate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScheduleSpawnAt(float time, Vector3 spawnPoint, Quaternion additionalRotation, object data = null)
        {
            List<SpawnData> spawnDataList;

            if (mSchedule.TryGetValue(time, out spawnDataList))
            {
                spawnDataList.Add(new SpawnData(true, spawnPoint, additionalRotation, data));
            }
            else
            {
                List<SpawnData> spawnData = CreateSpawnDataList();
                spawnData.Add(new SpawnData(true, spawnPoint, additionalRotation, data));

                mSchedule.Add(time, spawnData);
            }
            ++Count;
        }

        /// <summary>
        /// Lists are emptied and kept for reuse rather than dropped. Clones that have already
        /// spawned are not affected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            foreach (List<SpawnData> item in mSchedule.Values)
            {
                item.Clear();
                mRetiredList.Add(item);
            }

            mSchedule.Clear();
            Count = 0;
        }

        /// <summary>
        /// Each pass of the loop handles the front batch. Several overdue times are therefore all
        /// handled in one call, in the order the schedule holds them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Iterate()
        {
            if (!HasNext())
            {
                return;
            }

            while (HasNext())
            {
                List<SpawnData> spawnList = mSchedule.Values[0];

                for (int j = 0; j < spawnList.Count; j++)
                {
                    SpawnData chargeData = spawnList[j];
                    // When the pool returns a null clone, the clone is not placed, but its entry
                    // is still counted as done and removed with the batch.
                    GameObject spawned = mSpawnPool.GetClone();

                    if (spawned != null)
                    {
                        spawned.transform.position = chargeData.Spawnpoint;
                        spawned.transform.rotation = chargeData.SpawnOrientation;
                    }
                }

                // The batch is removed only after all its entries have spawned, so HasNext moves
                // on to the next time; it is emptied before it is retired.
                mSchedule.RemoveAt(0);
                Count -= spawnList.Count;
                spawnList.Clear();
                mRetiredList.Add(spawnList);
            }
        }

        /// <summary>
        /// A retired list when there is one, otherwise a new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<SpawnData> CreateSpawnDataList()
        {
            if (!mRetiredList.TryTakeLast(out var spawnDataList))
                spawnDataList = new List<SpawnData>(kDefaultSpawnListCapacity);
            return spawnDataList;
        }
    }
}
