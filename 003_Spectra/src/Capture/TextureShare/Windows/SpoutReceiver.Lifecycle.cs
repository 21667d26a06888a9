using System;
using System.Threading;

namespace Spectra.Capture.TextureShare.Windows;

/// <summary>
/// Start, connection state, Stop and Dispose of the Spout receiver. The native handle is created
/// on the first Start and kept across Stop/Start cycles; only Dispose destroys it.
/// </summary>
internal sealed partial class SpoutReceiver
{
    /// <summary>
    /// Binds the receiver to the named sender and starts the watcher that raises the frame and
    /// connection events. Returns false when the sender is unknown or the receiver is disposed.
    /// </summary>
    public bool Start(string appName, string serverName)
    {
        bool started;
        lock (_handleLock)
        {
            if (_disposed) return false;
            EnsureHandleNoLock();
            started = SpoutClientBridge.spout_receiver_start(_handle, appName, serverName) == 1;
        }

        if (!started) return false;
        // The next watcher pass polls the new sender at once instead of waiting out the throttle.
        Interlocked.Exchange(ref _nextReconnectPollTicks, 0);
        StartWatcher();
        return true;
    }

    public bool IsConnected
    {
        get
        {
            lock (_handleLock)
            {
                return !_disposed
                    && _handle != IntPtr.Zero
                    && SpoutClientBridge.spout_receiver_is_connected(_handle) != 0;
            }
        }
    }

    public void Stop()
    {
        StopWatcher();
        lock (_handleLock)
        {
            if (_handle != IntPtr.Zero)
                SpoutClientBridge.spout_receiver_stop(_handle);
        }

        UpdateConnectionState(false);
    }

    public void Dispose()
    {
        if (_disposed) return;
        StopWatcher();
        lock (_handleLock)
        {
            _disposed = true;
            if (_handle != IntPtr.Zero)
            {
                SpoutClientBridge.spout_receiver_stop(_handle);
                SpoutClientBridge.spout_receiver_destroy(_handle);
                _handle = IntPtr.Zero;
            }
        }

        UpdateConnectionState(false);
    }
}
