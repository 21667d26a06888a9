/*
 * A process-wide reader/writer lock built from two static thread lists guarded by one monitor. A
 * writer waits until both lists are empty, and a reader waits until no writer is listed; both poll
 * once a millisecond. Dispose removes the current thread's entry, and IsAlreadyLocked reports
 * whether the calling thread holds either kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FenbeRa.SystemUtils;
public class DisposableLock2 : IDisposable
{
    // | using
    // |     using (DisposableLock2.Read(locker))
    // |       {    } 
    // | usage
    // |   DisposableLock2.IsAlreadyLocked
    // |   evaluates to true if cant get lock on current thread

    static readonly object accountingLock = new object();
    /// <summary>
    /// These are static, so every instance shares them; a thread appears once for each lock it
    /// holds, and a reader that takes the lock twice is listed twice.
    /// </summary>
    static List<Thread> lockedWrite = new List<Thread>();
    static List<Thread> lockedRead = new List<Thread>();

    bool _isWriteLock;

    public DisposableLock2(bool isWriteLock)
    {
        _isWriteLock = isWriteLock;

        Thread ct = Thread.CurrentThread;
        if (isWriteLock)
        {
            do
            {
                lock (accountingLock)
                {
                    // A thread already listed in either list keeps this test false and waits on
                    // itself forever, which IsAlreadyLocked lets callers check before asking.
                    if (lockedWrite.Count == 0 && lockedRead.Count == 0)
                    {
                        lockedWrite.Add(ct);
                        break;
                    }
                }
                Thread.Sleep(1);
            } while (true);
        }
        else
        {
            do
            {
                lock (accountingLock)
                {
                    if (lockedWrite.Count == 0)
                    {
                        lockedRead.Add(ct);
                        break;
                    }
                }
                Thread.Sleep(1);
            } while (true);
        }
    }

    /// <summary>
    /// Remove drops one entry for the current thread, so the object must be disposed on the thread
    /// that created it; on any other thread nothing is removed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Thread ct = Thread.CurrentThread;
            if (_isWriteLock)
            {
                lock (accountingLock)
                {
                    lockedWrite.Remove(ct);
                }
            }
            else
            {
                lock (accountingLock)
                {
                    lockedRead.Remove(ct);
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    static public bool IsAlreadyLocked
    {
        get
        {
            Thread ct = Thread.CurrentThread;
            lock (accountingLock)         // no access to locked list allowed
            {
                if (lockedWrite.Contains(ct))
                    return true;
                if (lockedRead.Contains(ct))
                    return true;
            }
            return false;
        }

    }
}
