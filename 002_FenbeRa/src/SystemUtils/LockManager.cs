using System;
using System.Threading;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Manages access lock
    /// </summary>
    public class LockManager
    {
        /// <summary>
        /// Private constructor to ensure singleton
        /// </summary>
        private LockManager()
        {
        }

        /// <summary>
        /// _rwLock
        /// </summary>
        public readonly ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Returns the singleton instance of this class
        /// </summary>
        private static readonly Lazy<LockManager> _lazy = new Lazy<LockManager>(() => new LockManager());
        /// <summary>
        /// The instance is built on first access; Lazy's default mode makes that creation
        /// thread-safe, so every caller shares one lock object.
        /// </summary>
        public static LockManager Instance
        {
            get
            {
                return _lazy.Value;
            }
        }

        /// <summary>
        /// Returns a read lock <see cref="DisposableLock2"/>
        /// </summary>
        /// <returns></returns>
        public DisposableLock2? ReadLock()
        {
            // When a lock is already held, null is returned instead of a lock, so callers must
            // check for null before using or disposing the result.
            if (DisposableLock2.IsAlreadyLocked)
            {
                return null;
            }
            return new DisposableLock2(isWriteLock: false);
        }

        /// <summary>
        /// Runs func under a read lock and returns its result.
        /// </summary>
        public T ReadLockFunc<T>(Func<T> func)
        {
            using (ReadLock())
            {
                return func();
            }
        }

        /// <summary>
        /// Returns a write lock <see cref="DisposableLock2"/>
        /// </summary>
        /// <returns></returns>
        public DisposableLock2? WriteLock()
        {
            // This uses the same held-lock check as ReadLock, so a pending write request also gets
            // null while any lock is held.
            if (DisposableLock2.IsAlreadyLocked)
            {
                return null;
            }
            return new DisposableLock2(isWriteLock: true);
        }
    }

}
