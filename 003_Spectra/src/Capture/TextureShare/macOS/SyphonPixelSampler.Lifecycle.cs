using System;
using System.Threading;

namespace Spectra.Capture.TextureShare.macOS;

/// <summary>
/// Connection state, Stop and Dispose of the Syphon pixel sampler, under _lifecycleLock like the
/// rest of the sampler.
/// </summary>
internal sealed partial class SyphonPixelSampler
{
    public bool IsConnected
    {
        get
        {
            lock (_lifecycleLock)
            {
                return !_disposed
                    && _handle != nint.Zero
                    && SyphonClientBridge.syphon_client_is_connected_handle(_handle) != 0;
            }
        }
    }

    public void Dispose()
    {
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return;
            }

            StopNoLock();
            if (_handle != nint.Zero)
            {
                SyphonClientBridge.syphon_client_destroy(_handle);
                _handle = nint.Zero;
            }

            _disposed = true;
        }
    }

    private bool IsFrameNew() =>
        _handle != nint.Zero && SyphonClientBridge.syphon_client_is_frame_new_handle(_handle) != 0;

    /// <summary>
    /// Stops the native client but keeps its handle for the next Start; the cached size and frame
    /// counters are cleared so a stopped sampler reports no sender.
    /// </summary>
    private void StopNoLock()
    {
        if (_handle != nint.Zero)
        {
            SyphonClientBridge.syphon_client_stop_handle(_handle);
        }

        _frameW = 0;
        _frameH = 0;
        _sourceFrames.Reset();
        Interlocked.Exchange(ref _callbackFrameRecorded, 0);
    }
}
