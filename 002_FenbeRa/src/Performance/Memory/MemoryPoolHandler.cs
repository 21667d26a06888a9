using System;
using System.Collections.Generic;
using FenbeRa.Strings;
using FenbeRa.SystemUtils;

namespace FenbeRa.Performance.Memory
{
    /// <summary>
    /// Hands out reusable byte pools. The list is only touched under lock(this), so pools can be
    /// requested and returned from several threads.
    /// </summary>
    public class MemoryPoolHandler
    {
        #region Private

        long poolDeathTimeoutMs = 10*1000;

        /// <summary>
        ///     The memory pools handled by this handler.
        /// </summary>
        List<MemoryPool> memoryPools = new List<MemoryPool>();

        #endregion Private

        public MemoryPoolHandler()
        {
        }

        #region Public API

        /// <summary>
        /// Controls how long time need to pass between a pool is marked as unlock and it is deallocated.
        /// Default value is 10000 = 10 seconds.
        /// </summary>
        public long PoolDeathTimeoutMs
        {
            get => poolDeathTimeoutMs;
            set => poolDeathTimeoutMs = value;
        }

        /// <summary>
        /// Init the pool handler:es memory pools.
        /// Total size of all memory will be numOfPools * poolSize (in bytes).
        /// </summary>
        /// <param name="numOfPools">Number of pools to allocate</param>
        /// <param name="poolSize">Each memory pool:s size (in bytes)</param>
        public void Init(int numOfPools, int poolSize)
        {
            EZLogger.Info("MemoryPoolHandler using " + numOfPools + " pools of " + poolSize);

            // Pools handed out before re-init stay with their callers but are no longer tracked,
            // so UnlockPool later ignores them.
            lock (this)
            {
                Clear();

                for (var i = 0; i < numOfPools; i++)
                    memoryPools.Add(new MemoryPool(poolSize));
            }
        }

        /// <summary>
        /// Tries find an unused pool of the required size and returns it.
        /// If no unused pool of required size is avaliable, a new temporary pool is created.
        /// </summary>
        /// <param name="requiredSize">Memory pool minimum size (in bytes).</param>
        /// <returns></returns>
        public IMemoryPool GetAndLockPool(int requiredSize)
        {
            var timeMs = MiscSystemUtils.CurrentTimeMs;

            lock (this)
            {
                // Idle pools are dropped lazily, only when a pool is requested; nothing runs on a
                // timer.
                CleanPool(timeMs);

                // First fit, not best fit: a 1 KB request can take a much larger idle pool.
                foreach (var mp in memoryPools)
                    if (!mp.Locked && mp.Length >= requiredSize)
                    {
                        mp.Locked = true;
                        // The caller always starts with an empty pool, whatever the previous user
                        // wrote.
                        mp.UsedLength = 0;
                        mp.TimeLocked = timeMs;
                        return mp;
                    }

                // A fresh pool is exactly requiredSize. It joins the list, so after unlocking it
                // can be reused and later expire like the others.
                var newMp = new MemoryPool(requiredSize)
                {
                    Locked = true, 
                    TimeLocked = timeMs
                };

                memoryPools.Add(newMp);

                return newMp;
            }
        }

        /// <summary>
        /// Unlocks the memory pool. (that is, the pool can be used by others if not locked by you)
        /// </summary>
        /// <param name="pool"></param>
        public void UnlockPool(IMemoryPool pool)
        {
            lock (this)
            {
                var p = (MemoryPool) pool;
                // Pools removed by Clear or by expiry are not in the list and are silently
                // ignored.
                if (!memoryPools.Contains(p))
                    return;

                p.Locked = false;
            }
        }

        /// <summary>
        /// Clears the memory pool. This is a dangerous operation and will be equal to free.
        /// Only use this method if you are sure that no other threads etc. are using any of
        /// the memory pool handler:es memory pools.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                memoryPools.Clear();
            }
        }


        /// <summary>
        /// Must be called under the lock. Removal happens in a second pass because changing a List
        /// inside its own ForEach throws InvalidOperationException.
        /// </summary>
        void CleanPool(long nowMs)
        {
            var unlockedPoolsLastChecked = new List<MemoryPool>();

            memoryPools.ForEach(mp =>
            {
                // Nothing to do for locked pools
                if (mp.Locked)
                    return;

                // Collect unlocked pools that have been unlocked for longer than the pool death timeout
                if (nowMs - mp.TimeLastUnlocked > PoolDeathTimeoutMs)
                {
                    unlockedPoolsLastChecked.Add(mp);
                }
            });

            unlockedPoolsLastChecked.ForEach(mp =>
            {
                memoryPools.Remove(mp);
            });
        }

        #endregion Public API
    }
}
