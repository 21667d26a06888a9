/*
 * Watches a caller-supplied server list by polling it on a background task and turns changes in
 * the set of servers into events. Start and Stop switch the loop on and off under a state lock,
 * and RefreshNow runs one extra poll on the thread pool. An interlocked flag makes any poll that
 * overlaps a running one return at once. Each poll compares server identity strings with the
 * previous set, replaces the cached snapshot, and raises ServersChanged and then ServerDiscovered
 * outside the lock. Any exception in a poll, including one from a handler, is sent to PollError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Spectra.Capture.TextureShare
{
    /// <summary>
    /// Polls the published texture-sharing server list and raises events
    /// when servers are detected or removed.
    /// </summary>
    public sealed class TextureServerMonitor : IDisposable
    {
        private static readonly TimeSpan DefaultStopTimeout = TimeSpan.FromSeconds(1);

        private readonly Func<IReadOnlyList<AvailableTextureServer>> _getServers;
        private readonly TimeSpan _pollInterval;
        private readonly TimeSpan _stopTimeout;
        private readonly object _stateLock = new();
        /// <summary>
        /// These are the identity strings from the last poll that changed membership. Only set
        /// equality is compared against them, so a reorder with the same members raises nothing.
        /// </summary>
        private readonly HashSet<string> _knownServerIds = new(StringComparer.Ordinal);

        /// <summary>
        /// 1 while a poll runs and 0 otherwise. It is shared by the loop and RefreshNow so that two
        /// polls never run together.
        /// </summary>
        private int _pollInProgress;
        private CancellationTokenSource? _pollCts;
        private Task? _pollTask;
        /// <summary>
        /// This holds the managed thread id running PollOnce inside the loop, or 0. Stop reads it
        /// to avoid waiting on itself.
        /// </summary>
        private int _pollThreadId;
        private bool _isRunning;
        private bool _disposed;
        /// <summary>
        /// The array is replaced on each change and never modified, so the reference handed out by
        /// CurrentServers stays a consistent snapshot.
        /// </summary>
        private IReadOnlyList<AvailableTextureServer> _latestServers = Array.Empty<AvailableTextureServer>();

        public TextureServerMonitor(
            Func<IReadOnlyList<AvailableTextureServer>> getServers,
            TimeSpan? pollInterval = null,
            TimeSpan? stopTimeout = null)
        {
            _getServers = getServers ?? throw new ArgumentNullException(nameof(getServers));
            _pollInterval = pollInterval ?? TimeSpan.FromMilliseconds(500);
            _stopTimeout = stopTimeout ?? DefaultStopTimeout;

            if (_pollInterval <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(pollInterval), "Poll interval must be positive.");
            if (_stopTimeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(stopTimeout), "Stop timeout must be positive.");
        }

        /// <summary>
        /// Raised whenever the available servers list changes.
        /// </summary>
        public event Action<IReadOnlyList<AvailableTextureServer>>? ServersChanged;

        /// <summary>
        /// Raised for each newly detected server.
        /// </summary>
        public event Action<AvailableTextureServer>? ServerDiscovered;

        /// <summary>
        /// Raised when polling raises an unhandled error.
        /// </summary>
        public event Action<Exception>? PollError;

        /// <summary>
        /// Gets the latest known server list.
        /// </summary>
        public IReadOnlyList<AvailableTextureServer> CurrentServers
        {
            get
            {
                lock (_stateLock)
                    return _latestServers;
            }
        }

        /// <summary>
        /// Starts periodic polling.
        /// </summary>
        public void Start()
        {
            ThrowIfDisposed();

            lock (_stateLock)
            {
                // A second Start while running does nothing, so the loop never runs twice.
                if (_isRunning)
                    return;

                _pollCts = new CancellationTokenSource();
                // The task and its token source are created under the lock together with
                // _isRunning, so Stop always sees them as one consistent set.
                _pollTask = Task.Run(() => PollLoopAsync(_pollCts.Token), _pollCts.Token);
                _isRunning = true;
            }
        }

        /// <summary>
        /// Stops polling.
        /// </summary>
        public void Stop()
        {
            Task? taskToWait = null;
            CancellationTokenSource? cts = null;

            lock (_stateLock)
            {
                // Fields are cleared under the lock, but the wait happens after the lock is
                // released. This lets a concurrent poll still take _stateLock and finish.
                if (!_isRunning)
                    return;

                taskToWait = _pollTask;
                cts = _pollCts;
                _pollTask = null;
                _pollCts = null;
                _isRunning = false;
            }

            if (cts == null)
                return;

            cts.Cancel();

            var disposeNow = true;
            try
            {
                if (taskToWait != null)
                {
                    // A ServersChanged handler that calls Stop runs on the poll thread. Waiting
                    // for its own task would block until the timeout, so the wait is skipped
                    // there.
                    var currentThreadIsPollThread = Environment.CurrentManagedThreadId == Volatile.Read(ref _pollThreadId);
                    disposeNow = currentThreadIsPollThread || taskToWait.Wait(_stopTimeout);
                }
            }
            catch (AggregateException)
            {
                // Task may already be faulted / canceled.
            }
            finally
            {
                if (disposeNow || taskToWait == null)
                {
                    cts.Dispose();
                }
                else
                {
                    // If the loop is still running after the timeout, disposing the token source
                    // now could disturb its pending delay, so disposal waits until the task ends.
                    taskToWait.ContinueWith(
                        _ => cts.Dispose(),
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
                }
            }
        }

        /// <summary>
        /// Runs a single poll immediately on the thread pool.
        /// </summary>
        public void RefreshNow()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(TextureServerMonitor));

            // The poll runs with no token and does not require Start. If a loop poll is already in
            // progress, this one is skipped.
            _ = Task.Run(() => PollOnce(CancellationToken.None));
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set before Stop, so any poll still queued or running sees _disposed and
            // returns early.
            _disposed = true;
            Stop();
        }

        private async Task PollLoopAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // This is written on every pass because the code after the await can resume on
                    // a different pool thread.
                    Volatile.Write(ref _pollThreadId, Environment.CurrentManagedThreadId);
                    try
                    {
                        PollOnce(cancellationToken);
                    }
                    finally
                    {
                        Volatile.Write(ref _pollThreadId, 0);
                    }

                    if (cancellationToken.IsCancellationRequested)
                        break;

                    try
                    {
                        await Task.Delay(_pollInterval, cancellationToken).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation during the delay ends the loop quietly. The finally block
                        // still clears the thread id.
                        break;
                    }
                }
            }
            finally
            {
                Volatile.Write(ref _pollThreadId, 0);
            }
        }

        private void PollOnce(CancellationToken cancellationToken)
        {
            if (_disposed || cancellationToken.IsCancellationRequested)
                return;

            // Only the first caller to change 0 to 1 polls. Any other caller returns without
            // queuing, so that poll is dropped.
            if (Interlocked.CompareExchange(ref _pollInProgress, 1, 0) != 0)
                return;

            try
            {
                // A null result is treated as an empty list, and the copy keeps later changes to
                // the caller's list out of the snapshot.
                var servers = (_getServers() ?? Array.Empty<AvailableTextureServer>()).ToArray();
                var currentIds = new HashSet<string>(servers.Length, StringComparer.Ordinal);

                foreach (var server in servers)
                    currentIds.Add(GetServerId(server));

                IReadOnlyList<AvailableTextureServer> latestSnapshot = Array.Empty<AvailableTextureServer>();
                var discovered = new List<AvailableTextureServer>();

                lock (_stateLock)
                {
                    // For example, known {A,B} and polled {B,C} give added {C} and changed true.
                    // This raises ServersChanged with [B,C] and ServerDiscovered for C. Removals
                    // show only through ServersChanged.
                    var addedIds = currentIds.Except(_knownServerIds, StringComparer.Ordinal).ToHashSet(StringComparer.Ordinal);
                    var membershipChanged = !currentIds.SetEquals(_knownServerIds);

                    // An empty first poll equals the empty initial set, so no event fires and
                    // CurrentServers stays empty.
                    if (!membershipChanged)
                        return;

                    foreach (var server in servers)
                    {
                        var id = GetServerId(server);
                        if (addedIds.Contains(id))
                            discovered.Add(server);
                    }

                    _latestServers = servers;
                    _knownServerIds.Clear();
                    foreach (var id in currentIds)
                        _knownServerIds.Add(id);

                    latestSnapshot = servers;
                }

                // Handlers run after the lock is released, so they can read CurrentServers or call
                // Start and Stop without blocking on _stateLock.
                ServersChanged?.Invoke(latestSnapshot);

                foreach (var server in discovered)
                    ServerDiscovered?.Invoke(server);
            }
            catch (Exception ex)
            {
                PollError?.Invoke(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _pollInProgress, 0);
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(TextureServerMonitor));
        }

        private static string GetServerId(AvailableTextureServer server)
        {
            // Ordinal comparison of app name, server name and UUID joined by '|' decides identity.
            // Entries that match on all three count as one server.
            return $"{server.AppName}|{server.ServerName}|{server.Uuid}";
        }
    }
}
