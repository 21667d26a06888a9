/*
 * Queues outgoing UDP datagrams per destination address and port and sends them from one
 * background thread, spacing the sends to each destination by a per-destination delay. TryEnqueue
 * copies the caller's bytes into a pooled array and finds or creates the destination's state. It
 * then applies priority replacement or background trimming under that state's lock, posts the
 * destination key to a shared work list and signals the worker. WorkerLoop takes keys from the
 * list, waits until the destination's next allowed send time, picks a packet (favouring the
 * priority group already being sent), sends it and returns the pooled array. The IsQueued flag
 * lets TryEnqueue post a key only after the worker has marked that destination idle.
 */
using FenbeRa.Ethernet.ImplV2;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FenbeRa.Ethernet
{
    internal sealed class SoltetixSendScheduler
    {
        private readonly Thread _workerThread;
        /// <summary>
        /// WorkerLoop checks this at the top of each pass, so the thread ends after its current
        /// pass once the flag is true.
        /// </summary>
        private volatile bool _shutdownRequested;
        /// <summary>
        /// Holds one state per destination endpoint, created on the first enqueue for it.
        /// </summary>
        private readonly ConcurrentDictionary<QueueKey, SocketQueueState> _queues = new ConcurrentDictionary<QueueKey, SocketQueueState>();
        /// <summary>
        /// Keys of destinations with work; the worker puts a key back while its destination is
        /// waiting or still has packets.
        /// </summary>
        private readonly ConcurrentQueue<QueueKey> _activeKeys = new ConcurrentQueue<QueueKey>();
        /// <summary>
        /// Wakes the worker when a packet arrives; it also ends WaitForTicks sleeps early, after
        /// which the remaining time is recomputed.
        /// </summary>
        private readonly AutoResetEvent _workSignal = new AutoResetEvent(false);

        private SoltetixSendScheduler()
        {
            _workerThread = new Thread(WorkerLoop);
            // As a background thread, the worker does not keep the process alive on exit.
            _workerThread.IsBackground = true;
            _workerThread.Name = Config.I.GetLang("NetClient_SendSchedulerName");
            _workerThread.Start();
        }

        /// <summary>
        /// Created by static initialisation, so the worker thread starts the first time the type is
        /// used.
        /// </summary>
        public static readonly SoltetixSendScheduler Instance = new SoltetixSendScheduler();

        /// <summary>
        /// Returns false only for null arguments or a non-positive size; it returns true even when
        /// a lower-priority packet is discarded.
        /// </summary>
        public bool TryEnqueue(SoltetixUDPSocket socket, byte[] buffer, int offset, int size, IPEndPoint target, int delayMs, bool replaceByPriority, long priorityValue)
        {
            if (socket == null || buffer == null || target == null)
            {
                return false;
            }
            if (size <= 0)
            {
                return false;
            }
            SocketQueueState packet;
            // Rent may hand back a larger array, so Size records the real length; the copy frees
            // the caller to reuse its buffer at once.
            var rentedBuffer = ArrayPool<byte>.Shared.Rent(size);
            Buffer.BlockCopy(buffer, offset, rentedBuffer, 0, size);
            var key = new QueueKey(target.Address, target.Port);
            packet = _queues.GetOrAdd(key, static _ => new SocketQueueState());
            // Negative delays count as 0; for example, 20 ms with a Stopwatch frequency of
            // 10,000,000 gives 200,000 ticks.
            long dueTicks = ComputeDueTicks(Math.Max(0, delayMs));
            // The spacing only grows, so the largest delay ever requested for a destination stays
            // in force.
            if (dueTicks > packet.DelayTicks)
            {
                packet.DelayTicks = dueTicks;
            }
            lock (packet.SyncRoot)
            {
                // A higher value becomes FuturePriority and purges stale priority packets, a lower
                // value is discarded, and an equal value is queued. For example, with
                // FuturePriority 5, enqueuing 7 makes it 7, while enqueuing 3 drops that packet.
                // Because FuturePriority starts at 0, negative values are dropped until a higher
                // one has been set.
                if (replaceByPriority)
                {
                    if (priorityValue > packet.FuturePriority)
                    {
                        packet.FuturePriority = priorityValue;
                        RemoveOlderPriorityPackets(packet);
                    }
                    else if (priorityValue < packet.FuturePriority)
                    {
                        ArrayPool<byte>.Shared.Return(rentedBuffer);
                        return true;
                    }
                }
                packet.Queue.Enqueue(new SendPacket
                {
                    Socket = socket,
                    Target = target,
                    Buffer = rentedBuffer,
                    Size = size,
                    ReplaceByPriority = replaceByPriority,
                    PriorityValue = priorityValue
                });
                // Only non-priority packets trigger the 512-packet cap on background traffic.
                if (!replaceByPriority)
                {
                    TrimPacketBackground(packet);
                }
            }
            // Exchange returns the old value, so only the call that moves the flag from 0 to 1
            // posts the key.
            if (Interlocked.Exchange(ref packet.IsQueued, 1) == 0)
            {
                _activeKeys.Enqueue(key);
            }
            _workSignal.Set();
            return true;
        }

        private void WorkerLoop()
        {
            while (_shutdownRequested == false)
            {
                QueueKey key;
                if (_activeKeys.TryDequeue(out key) == false)
                {
                    // Waits at most 5 ms while idle, so the shutdown flag is rechecked regularly.
                    _workSignal.WaitOne(5);
                    continue;
                }
                if (_queues.TryGetValue(key, out var packet) == false)
                {
                    continue;
                }
                SendPacket next = null;
                long waitTicks = 0;
                lock (packet.SyncRoot)
                {
                    // An empty queue marks the destination idle and drops its key; leaving the
                    // lock by continue releases it.
                    if (packet.Queue.Count == 0)
                    {
                        Interlocked.Exchange(ref packet.IsQueued, 0);
                        continue;
                    }
                    long now = Stopwatch.GetTimestamp();
                    // The destination is still inside its spacing window, so only the remaining
                    // time is computed.
                    if (packet.NextSendTicks > now)
                    {
                        waitTicks = packet.NextSendTicks - now;
                    }
                    else
                    {
                        next = packet.Queue.Dequeue();
                        if (next.ReplaceByPriority)
                        {
                            // The first priority packet taken while no group is active starts the
                            // group with its own value.
                            if (packet.CurrentPriority == 0)
                            {
                                packet.CurrentPriority = next.PriorityValue;
                            }
                            // If the head packet belongs to another group, a single pass over the
                            // queue pulls out the first packet of the current group, keeps
                            // everything else in order and moves the head packet to the tail. For
                            // example, with CurrentPriority 5 and a queue of [7, 5], the 5 is sent
                            // and the queue becomes [7].
                            if (next.PriorityValue != packet.CurrentPriority)
                            {
                                var deferred = next;
                                SendPacket alternate = null;
                                int qc = packet.Queue.Count;
                                for (int i = 0; i < qc; i++)
                                {
                                    var item = packet.Queue.Dequeue();
                                    if (alternate == null && item.ReplaceByPriority && item.PriorityValue == packet.CurrentPriority)
                                    {
                                        alternate = item;
                                    }
                                    else
                                    {
                                        packet.Queue.Enqueue(item);
                                    }
                                }
                                packet.Queue.Enqueue(deferred);
                                if (alternate != null)
                                {
                                    next = alternate;
                                }
                                else
                                {
                                    // With no packet of the current group left, the group ends.
                                    // Here now is at or past NextSendTicks, so the wait equals
                                    // DelayTicks, and a delay of 0 falls through to the retry
                                    // below.
                                    packet.CurrentPriority = 0;
                                    next = null;
                                    waitTicks = packet.NextSendTicks > now ? packet.NextSendTicks - now : packet.DelayTicks;
                                }
                            }
                        }
                    }
                }
                if (waitTicks > 0)
                {
                    // The key is requeued before waiting. The sleep blocks the single worker, so
                    // every other destination waits too.
                    _activeKeys.Enqueue(key);
                    WaitForTicks(waitTicks);
                    continue;
                }
                if (next == null)
                {
                    _activeKeys.Enqueue(key);
                    continue;
                }
                try
                {
                    // The pooled array goes back in the finally block even if SendRaw throws.
                    next.Socket?.SendRaw(next.Buffer, 0, next.Size, next.Target);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(next.Buffer);
                }
                lock (packet.SyncRoot)
                {
                    // Spacing is measured from the end of this send.
                    packet.NextSendTicks = Stopwatch.GetTimestamp() + packet.DelayTicks;
                }
                bool hasMore = false;
                lock (packet.SyncRoot)
                {
                    hasMore = packet.Queue.Count > 0;
                    // The group ends once no queued packet of its priority remains, so the next
                    // priority packet starts a new group.
                    if (packet.CurrentPriority != 0)
                    {
                    bool hasPriority = false;
                    foreach (var item in packet.Queue)
                    {
                        if (item.ReplaceByPriority && item.PriorityValue == packet.CurrentPriority)
                        {
                            hasPriority = true;
                            break;
                        }
                    }
                    if (hasPriority == false)
                    {
                        packet.CurrentPriority = 0;
                    }
                }
                    // The flag is cleared inside the lock, so an enqueue that adds a packet
                    // afterwards finds it at 0 and posts the key itself.
                    if (hasMore == false)
                    {
                        Interlocked.Exchange(ref packet.IsQueued, 0);
                    }
                }
                if (hasMore)
                {
                    _activeKeys.Enqueue(key);
                    _workSignal.Set();
                }
            }
        }
        /// <summary>
        /// Called under the lock right after FuturePriority rises. It keeps every non-priority
        /// packet, plus priority packets of the group being sent or of the new highest priority,
        /// and returns the arrays of all the others. A single rotation through the original count
        /// preserves queue order.
        /// </summary>
        private static void RemoveOlderPriorityPackets(SocketQueueState packetState)
        {
            int count = packetState.Queue.Count;
            long queuedPriority = packetState.CurrentPriority;
            long futurePriority = packetState.FuturePriority;
            if (packetState.Queue.Count == 0)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                var item = packetState.Queue.Dequeue();
                if (item.ReplaceByPriority == false)
                {
                    packetState.Queue.Enqueue(item);
                    continue;
                }
                bool keep =
                    (queuedPriority != 0 && item.PriorityValue == queuedPriority) ||
                    (futurePriority != 0 && item.PriorityValue == futurePriority);
                if (keep)
                {
                    packetState.Queue.Enqueue(item);
                }
                else
                {
                    ArrayPool<byte>.Shared.Return(item.Buffer);
                }
            }
        }
        /// <summary>
        /// Drops the oldest non-priority packets beyond 512 and leaves priority packets and order
        /// untouched; for example, 515 background packets lose the first 3.
        /// </summary>
        private static void TrimPacketBackground(SocketQueueState packetState)
        {
            if (packetState.Queue.Count == 0)
            {
                return;
            }
            int backgroundCount = 0;
            foreach (var item in packetState.Queue)
            {
                if (item.ReplaceByPriority == false)
                {
                    backgroundCount++;
                }
            }
            if (backgroundCount <= 512)
            {
                return;
            }
            int needRemove = backgroundCount - 512;
            int qc = packetState.Queue.Count;
            for (int i = 0; i < qc; i++)
            {
                var item = packetState.Queue.Dequeue();
                if (needRemove > 0 && item.ReplaceByPriority == false)
                {
                    needRemove--;
                    ArrayPool<byte>.Shared.Return(item.Buffer);
                }
                else
                {
                    packetState.Queue.Enqueue(item);
                }
            }
        }
        private static long ComputeDueTicks(int delayMs)
        {
            // Uses double arithmetic so that delayMs times the frequency cannot overflow an int.
            return (long)(delayMs * (double)Stopwatch.Frequency / 1000.0);
        }
        /// <summary>
        /// Sleeps on the signal while more than 0.3 ms remains and stops about 1 ms early to allow
        /// for timer granularity. It yields when 2 ms or less remains and spins only in the final
        /// window. For example, 100,000 remaining ticks at 10 MHz gives waitMs 10, so it waits 9
        /// ms.
        /// </summary>
        private void WaitForTicks(long waitTicks)
        {
            if (waitTicks <= 0)
            {
                return;
            }
            long targetTimestamp = Stopwatch.GetTimestamp() + waitTicks;
            long spinWindowTicks = (long)(Stopwatch.Frequency * 0.0003);
            while (true)
            {
                long now = Stopwatch.GetTimestamp();
                long remainTicks = targetTimestamp - now;
                if (remainTicks <= 0)
                {
                    return;
                }
                if (remainTicks > spinWindowTicks)
                {
                    int waitMs = (int)((remainTicks * 1000.0) / Stopwatch.Frequency);
                    if (waitMs > 1)
                    {
                        _workSignal.WaitOne(waitMs - 1);
                    }
                    else
                    {
                        Thread.Yield();
                    }
                    continue;
                }
                Thread.SpinWait(150);
            }
        }
        /// <summary>
        /// Identifies a destination by address and port; the static Equals call also handles a null
        /// address.
        /// </summary>
        private readonly struct QueueKey : IEquatable<QueueKey>
        {
            public readonly IPAddress Ip;
            public readonly int Port;
            public QueueKey(IPAddress ip, int port)
            {
                Ip = ip;
                Port = port;
            }
            public bool Equals(QueueKey other)
            {
                return Equals(Ip, other.Ip) && Port == other.Port;
            }
            public override bool Equals(object obj)
            {
                if (obj is QueueKey other)
                {
                    return Equals(other);
                }
                return false;
            }
            public override int GetHashCode()
            {
                return (527 + (Ip != null ? Ip.GetHashCode() : 0)) * 31 + Port.GetHashCode();
            }
        }
        private sealed class SocketQueueState
        {
            /// <summary>
            /// Stopwatch timestamp before which this destination may not send.
            /// </summary>
            public long NextSendTicks;
            public long DelayTicks;
            /// <summary>
            /// The highest priority accepted so far; priority packets below it are dropped or
            /// purged.
            /// </summary>
            public long FuturePriority;
            /// <summary>
            /// Priority of the group being sent, or 0 when no group is active.
            /// </summary>
            public long CurrentPriority;
            /// <summary>
            /// An int so it can be used with Interlocked.Exchange; 1 means the key is on the work
            /// list or being handled.
            /// </summary>
            public int IsQueued;
            public readonly object SyncRoot = new object();
            public readonly Queue<SendPacket> Queue = new Queue<SendPacket>();
        }
        private sealed class SendPacket
        {
            public SoltetixUDPSocket Socket;
            public IPEndPoint Target;
            /// <summary>
            /// Rented from ArrayPool and returned once the packet is sent, purged, trimmed or
            /// dropped.
            /// </summary>
            public byte[] Buffer;
            public int Size;
            public bool ReplaceByPriority;
            public long PriorityValue;
        }
    }
}
