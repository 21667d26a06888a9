/*
 * Wraps a ReaderWriterLockSlim so that a using block holds a read or write lock: Read or Write
 * enters the lock while constructing, and Dispose exits the same mode.
 */
using System;
using System.Threading;

namespace FenbeRa.SystemUtils;
public class DisposableLock : IDisposable
{
    // | using
    // |     using (DisposableLock.Read(locker))
    // |       {    } 


    readonly ReaderWriterLockSlim _rwLock;
    readonly bool _isWriteLock;

    /// <summary>
    /// The lock is entered here, so an instance only exists once the lock is held; Dispose must run
    /// on the thread that entered, as ReaderWriterLockSlim requires.
    /// </summary>
    DisposableLock(ReaderWriterLockSlim rwLock, bool isWriteLock)
    {
        _rwLock = rwLock;
        _isWriteLock = isWriteLock;

        if (isWriteLock)
            _rwLock.EnterWriteLock();
        else
            _rwLock.EnterReadLock();
    }

    public static DisposableLock Read(ReaderWriterLockSlim rwLock)
    {
        lock (rwLock)
            return new DisposableLock(rwLock, false);
    }

    public static DisposableLock Write(ReaderWriterLockSlim rwLock)
    {
        return new DisposableLock(rwLock, true);
    }

    public void Dispose()
    {
        if (_isWriteLock)
            _rwLock.ExitWriteLock();
        else
            _rwLock.ExitReadLock();
    }
}
