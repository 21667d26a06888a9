using System;
using System.Threading;

namespace Spectra.Capture.TextureShare.macOS;

/// <summary>
/// Connection state, Stop and Dispose of the Syphon receiver. The native client handle is created
/// on the first Start and kept across Stop/Start cycles; only Dispose destroys it.
/// </summary>
internal sealed partial class SyphonReceiver
{
    public bool IsConnected =>
        !_disposed
        && _handle != IntPtr.Zero
        && SyphonClientBridge.syphon_client_is_connected_handle(_handle) != 0;

    public void Stop()
    {
        StopWatcher();
        if (_handle != IntPtr.Zero)
        {
            SyphonClientBridge.syphon_client_stop_handle(_handle);
        }

        UpdateConnectionState(false);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        StopWatcher();
        var handle = _handle;
        _handle = IntPtr.Zero;
        if (handle != IntPtr.Zero)
        {
            SyphonClientBridge.syphon_client_stop_handle(handle);
            SyphonClientBridge.syphon_client_destroy(handle);
        }

        UpdateConnectionState(false);
    }

    /// <summary>
    /// Asks the native client whether it is connected, at most once every ReconnectPollIntervalMs;
    /// calls inside that interval report "not connected" without touching the native side.
    /// </summary>
    private bool PollConnection()
    {
        var now = Environment.TickCount64;
        if (now < Interlocked.Read(ref _nextReconnectPollTicks))
        {
            return false;
        }

        Interlocked.Exchange(ref _nextReconnectPollTicks, now + ReconnectPollIntervalMs);
        return IsConnected;
    }
}
