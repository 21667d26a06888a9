/*
 * Captures audio from macOS input devices through the native functions in CoreAudioNative.
 * GetAvailableInputs lists devices under a prefixed identifier. Open creates a session for one
 * device, checks the format it reports, and keeps the caller's callbacks and one reusable buffer.
 * Start begins delivery, and Stop or Dispose destroys the session and clears all managed state.
 * Each native callback copies interleaved floats into the same managed buffer and hands it on, so
 * consumers must use or copy the data before the next callback.
 */
using System.Runtime.InteropServices;
using Spectra.Audio.Internal;

namespace Spectra.Audio.macOS;

/// <summary>
/// An instance holds at most one native session, tracked by a non-zero _handle.
/// </summary>
internal sealed class CoreAudioCaptureBackend : IAudioCaptureBackend
{
    private const string DevicePrefix = "coreaudio:";
    private const int IdentifierCapacity = 1024;
    private const int DisplayNameCapacity = 1024;

    private nint _handle;
    private CoreAudioNative.SamplesCallback? _nativeSamplesCallback;
    private CoreAudioNative.ErrorCallback? _nativeErrorCallback;
    private AudioSamplesAvailable? _samplesAvailable;
    private Action<string>? _captureError;
    private float[]? _managedBuffer;
    private int _effectiveChannelCount;

    public IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs()
    {
        EnsureMacOS();
        var count = CoreAudioNative.spectra_audio_device_count();
        // A negative count from the native side gives an empty list rather than a negative
        // capacity.
        var devices = new List<AvailableAudioInputDevice>(Math.Max(0, count));
        for (var index = 0; index < count; index++)
        {
            var identifier = new System.Text.StringBuilder(IdentifierCapacity);
            var displayName = new System.Text.StringBuilder(DisplayNameCapacity);
            // The native call fills the builders up to their capacity. A zero return skips that
            // device.
            if (CoreAudioNative.spectra_audio_device_info(
                    index,
                    identifier,
                    identifier.Capacity,
                    displayName,
                    displayName.Capacity,
                    out var inputChannelCount,
                    out var sampleRate,
                    out _) == 0)
                continue;
            // The prefix lets Open recognize Core Audio identifiers. The reported rate is rounded
            // to whole hertz, e.g. 44100.0 to 44100.
            devices.Add(new AvailableAudioInputDevice(
                DevicePrefix + identifier,
                displayName.ToString(),
                AudioInputBackend.CoreAudio,
                inputChannelCount,
                checked((int)Math.Round(sampleRate, MidpointRounding.AwayFromZero)),
                false,
                true));
        }

        return devices;
    }
    /// <summary>
    /// Creates the native capture session for a device listed by GetAvailableInputs. Capture does
    /// not run until Start; a failed open leaves no handle behind.
    /// </summary>
    public AudioStartResult Open(AudioInputSelection selection, AudioSamplesAvailable samplesAvailable, Action<string> captureError)
    {
        EnsureMacOS();
        // A second Open fails without touching the session that is already open.
        if (_handle != nint.Zero)
            return AudioStartResult.Failure("A Core Audio stream is already open.");
        // Ordinal comparison; the prefix is stripped before the identifier is passed on.
        if (!selection.DeviceId.StartsWith(DevicePrefix, StringComparison.Ordinal))
            return AudioStartResult.Failure($"'{selection.DeviceId}' is not a Core Audio device ID.");

        // The callbacks are kept in fields before the native side sees them, so the GC cannot
        // collect them while capture runs.
        _nativeSamplesCallback = OnNativeSamples;
        _nativeErrorCallback = OnNativeError;
        // A missing requested rate is passed as 0.
        var handle = CoreAudioNative.spectra_audio_capture_create(
            selection.DeviceId[DevicePrefix.Length..],
            selection.RequestedSampleRate ?? 0,
            _nativeSamplesCallback,
            _nativeErrorCallback,
            out var sampleRate,
            out var channelCount,
            out var bufferFrameCount,
            out var latencyFrames,
            out var openStatus);
        string? error = null;
        // Checks run in order and the first failure becomes the message.
        if (handle == nint.Zero || openStatus != 0)
            error = $"Core Audio could not open the device (OSStatus {openStatus}).";
        else if (sampleRate <= 0 || channelCount <= 0 || bufferFrameCount <= 0)
            error = "Core Audio reported an unusable stream format.";
        else if (selection.RequestedSampleRate is not null && selection.RequestedSampleRate.Value != sampleRate)
            error = $"The selected device runs at {sampleRate} Hz, not the requested {selection.RequestedSampleRate.Value} Hz.";
        else if (selection.Channels.FirstOrDefault(channel => channel.ChannelIndex >= channelCount) is { } missing)
            error = $"Selected channel {missing.ChannelIndex} does not exist on the {channelCount}-channel Core Audio device.";
        if (error is not null)
        {
            // The native session is destroyed and callback references dropped, so a failed Open
            // leaves the instance ready for another try.
            if (handle != nint.Zero) CoreAudioNative.spectra_audio_capture_destroy(handle);
            ClearManagedState();
            return AudioStartResult.Failure(error);
        }

        // Callbacks and buffer are set before _handle, so a non-zero handle means the session is
        // fully set up.
        _samplesAvailable = samplesAvailable;
        _captureError = captureError;
        _effectiveChannelCount = channelCount;
        // One device buffer of interleaved floats; the callback copies into it without allocating.
        _managedBuffer = new float[checked(bufferFrameCount * channelCount)];
        _handle = handle;
        // Buffer durations come from frame counts, e.g. 512 frames at 48000 Hz is about 10.7 ms.
        // Negative latency frames are clamped to zero.
        return AudioStartResult.Success(new AudioCaptureFormat(
            sampleRate,
            channelCount,
            AudioSampleEncoding.Float32,
            32,
            TimeSpan.FromSeconds((double)bufferFrameCount / sampleRate),
            TimeSpan.FromSeconds((double)bufferFrameCount / sampleRate),
            TimeSpan.FromSeconds((double)Math.Max(0, latencyFrames) / sampleRate)));
    }
    public void Start()
    {
        // Start needs a successful Open, and a non-zero native status is raised as an exception.
        if (_handle == nint.Zero)
            throw new InvalidOperationException("Open must succeed before Core Audio capture can start.");
        var status = CoreAudioNative.spectra_audio_capture_start(_handle);
        if (status != 0) throw new InvalidOperationException($"Core Audio start failed with OSStatus {status}.");
    }
    public void Stop()
    {
        if (_handle == nint.Zero) return;
        // Stop runs before destroy. A second Stop finds no handle and returns at once.
        CoreAudioNative.spectra_audio_capture_stop(_handle);
        CoreAudioNative.spectra_audio_capture_destroy(_handle);
        _handle = nint.Zero;
        ClearManagedState();
    }
    /// <summary>
    /// Disposal is the same as Stop.
    /// </summary>
    public void Dispose() => Stop();

    private void OnNativeSamples(nint samples, int frameCount, int channelCount, long hostTime)
    {
        // The field is read once, so the rest of this callback uses one array even if
        // ClearManagedState runs meanwhile. Callbacks with a different channel count are dropped.
        var managed = _managedBuffer;
        if (managed is null || channelCount != _effectiveChannelCount) return;
        var sampleCount = checked(frameCount * channelCount);
        // Data larger than the buffer sized at Open is reported through the error callback and
        // dropped, not truncated.
        if (sampleCount > managed.Length)
            { _captureError?.Invoke($"Core Audio returned {frameCount} frames, exceeding the device buffer capacity."); return; }
        Marshal.Copy(samples, managed, 0, sampleCount);
        // A non-positive host time is replaced by the managed monotonic clock reading.
        _samplesAvailable?.Invoke(
            managed,
            frameCount,
            channelCount,
            hostTime > 0 ? hostTime : MonotonicAudioClock.GetTimestampTicks());
    }
    private void OnNativeError(int status)
    {
        _captureError?.Invoke($"Core Audio capture failed with OSStatus {status}.");
    }
    /// <summary>
    /// Releases every reference kept by Open, including the native callback delegates, and resets
    /// the channel count.
    /// </summary>
    private void ClearManagedState() { _nativeSamplesCallback = null; _nativeErrorCallback = null; _samplesAvailable = null; _captureError = null; _managedBuffer = null; _effectiveChannelCount = 0; }
    /// <summary>
    /// Every public entry that reaches native code calls this first, except Start and Stop, which
    /// depend on Open having succeeded.
    /// </summary>
    private static void EnsureMacOS()
    {
        if (!OperatingSystem.IsMacOS())
            throw new PlatformNotSupportedException("Core Audio capture is only available on macOS.");
    }
}
