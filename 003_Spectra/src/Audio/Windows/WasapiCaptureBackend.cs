/*
 * Lists active WASAPI capture and render endpoints, then captures one of them, delivering samples
 * as floats to a caller-supplied callback. Open parses the prefixed device ID and checks the
 * endpoint's format, sample rate and channels. It then initializes a shared-mode, event-driven
 * client and allocates every buffer once. Start starts the client and a background thread running
 * CaptureLoop, which waits for the frame-ready or stop event and drains packets through
 * ReadAvailablePackets and ConvertSamples into the callback. Stop signals the stop event and joins
 * the thread. When the thread exits, DisposeSession releases all session state under _gate, so
 * each capture needs Open, then Start, then Stop, and Open must run again before the next Start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Spectra.Audio.Internal;

namespace Spectra.Audio.Windows;

/// <summary>
/// Opens one WASAPI endpoint in event-driven shared mode and publishes its samples
/// through the registered sample callback.
/// </summary>
/// <remarks>
/// This backend accepts only IEEE-float or PCM endpoint samples.
/// </remarks>
internal sealed class WasapiCaptureBackend : IAudioCaptureBackend, IDisposable
{
	/// <summary>
	/// These prefixes are added to endpoint IDs by GetAvailableInputs and removed again in Open to
	/// tell plain capture from loopback.
	/// </summary>
	private const string CapturePrefix = "wasapi:";
	private const string LoopbackPrefix = "wasapi-loopback:";
	/// <summary>
	/// Serializes the handoff of _captureThread and the teardown in DisposeSession between the
	/// caller's thread and the capture thread.
	/// </summary>
	private readonly object _gate = new();

	private MMDevice? _device;
	private AudioClient? _audioClient;
	private AudioCaptureClient? _captureClient;
	private EventWaitHandle? _frameAvailableEvent;
	private ManualResetEvent? _stopEvent;
	private WaitHandle[]? _waitHandles;
	private Thread? _captureThread;
	private AudioSamplesAvailable? _samplesAvailable;
	private Action<string>? _captureError;
	private byte[]? _byteBuffer;
	private float[]? _conversionBuffer;
	private WaveFormat? _standardFormat;
	/// <summary>
	/// The capture loop reads this flag without the lock. Stop also sets _stopEvent, so a blocked
	/// WaitAny wakes up and sees the flag.
	/// </summary>
	private bool _stopRequested;
	private bool _disposed;

	public IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs()
	{
		EnsureWindows();
		ThrowIfDisposed();

		var devices = new List<AvailableAudioInputDevice>();
		using MMDeviceEnumerator enumerator = new();
		AddDevices(devices, enumerator.EnumerateAudioEndPoints(DataFlow.Capture,
			DeviceState.Active), CapturePrefix, AudioInputBackend.Wasapi,
			isLoopback: false);
		// Render endpoints are listed as loopback sources, meaning the audio they play back can be
		// captured.
		AddDevices(devices, enumerator.EnumerateAudioEndPoints(DataFlow.Render,
			DeviceState.Active), LoopbackPrefix, AudioInputBackend.WasapiLoopback,
			isLoopback: true);
		return devices;
	}

	public AudioStartResult Open(AudioInputSelection selection,
		AudioSamplesAvailable samplesAvailable, Action<string> captureError)
	{
		EnsureWindows();
		ThrowIfDisposed();
		// A non-null client means a session is already open, and only one session is allowed at a
		// time.
		if (_audioClient is not null)
			return AudioStartResult.Failure("A WASAPI stream is already open.");

		bool isLoopback;
		string deviceSuffix;
		if (selection.DeviceId.StartsWith(LoopbackPrefix, StringComparison.Ordinal))
		{
			isLoopback = true;
			deviceSuffix = selection.DeviceId[LoopbackPrefix.Length..];
		}
		else if (selection.DeviceId.StartsWith(CapturePrefix, StringComparison.Ordinal))
		{
			isLoopback = false;
			deviceSuffix = selection.DeviceId[CapturePrefix.Length..];
		}
		else
		{
			return AudioStartResult.Failure(
				$"'{selection.DeviceId}' is not a WASAPI or WASAPI-loopback device ID.");
		}

		try
		{
			using MMDeviceEnumerator enumerator = new();
			_device = enumerator.GetDevice(deviceSuffix);
			_audioClient = _device.AudioClient;

			WaveFormat mixFormat = _audioClient.MixFormat;
			// A WaveFormatExtensible is reduced to its standard form, so that Encoding reports
			// IeeeFloat or Pcm for validation and conversion. The original mixFormat is still what
			// gets passed to Initialize.
			_standardFormat = mixFormat is WaveFormatExtensible extensible
				? extensible.ToStandardWaveFormat()
				: mixFormat;
			ValidateSampleFormat(_standardFormat);

			// The endpoint's mix rate is never changed here. A requested rate that differs is
			// rejected, and the device opened above is released first.
			if (selection.RequestedSampleRate is not null &&
				selection.RequestedSampleRate.Value != _standardFormat.SampleRate)
			{
				DisposeSession();
				return AudioStartResult.Failure($"The selected shared-mode device runs at " +
					$"{_standardFormat.SampleRate} Hz, not the requested " +
					$"{selection.RequestedSampleRate.Value} Hz.");
			}

			foreach (AudioChannelSelection selected in selection.Channels)
			{
				// Channel indices are zero-based. On a 2-channel endpoint, index 2 or higher is
				// rejected.
				if (selected.ChannelIndex >= _standardFormat.Channels)
				{
					// The channel count is read first because DisposeSession clears
					// _standardFormat.
					int availableChannels = _standardFormat.Channels;
					DisposeSession();
					return AudioStartResult.Failure(
						$"Selected channel {selected.ChannelIndex} does not exist on the " +
						$"{availableChannels}-channel WASAPI endpoint.");
				}
			}

			AudioClientStreamFlags streamFlags =
				AudioClientStreamFlags.SrcDefaultQuality |
				AudioClientStreamFlags.EventCallback |
				AudioClientStreamFlags.AutoConvertPcm;
			if (isLoopback)
				streamFlags |= AudioClientStreamFlags.Loopback;

			// The buffer duration is passed in 100-nanosecond units, the same unit as TimeSpan
			// ticks. The periodicity is 0, which shared mode requires.
			_audioClient.Initialize(
				AudioClientShareMode.Shared,
				streamFlags,
				selection.CaptureBufferDuration.Ticks,
				0,
				mixFormat,
				Guid.Empty);

			// Every WASAPI packet never exceeds the active endpoint buffer. Allocating once
			// during setup keeps the NAudio callback path allocation-free.
			int endpointBufferFrameCount = _audioClient.BufferSize;
			// A zero frame count would allocate empty buffers, and every packet would then fail
			// the size check in ReadAvailablePackets.
			if (endpointBufferFrameCount <= 0)
			{
				throw new InvalidOperationException(
					"WASAPI returned an empty endpoint buffer.");
			}
			_captureClient = _audioClient.AudioCaptureClient;
			_frameAvailableEvent = new EventWaitHandle(initialState: false,
				EventResetMode.AutoReset);
			_stopEvent = new ManualResetEvent(initialState: false);
			// Reuse one array so each `WaitAny` call stays allocation-free.
			_waitHandles = new WaitHandle[] { _frameAvailableEvent, _stopEvent };
			// WASAPI signals this event each time a packet is ready. The signal wakes WaitAny in
			// CaptureLoop.
			_audioClient.SetEventHandle(_frameAvailableEvent.SafeWaitHandle.DangerousGetHandle());
			// For example, 480 frames of 2-channel 32-bit float take 480 × 8 = 3840 bytes and 960
			// floats. If the multiplication overflows, it throws and the catch below releases the
			// session.
			_byteBuffer = new byte[checked(endpointBufferFrameCount *
				_standardFormat.BlockAlign)];
			_conversionBuffer = new float[checked(endpointBufferFrameCount *
				_standardFormat.Channels)];

			_samplesAvailable = samplesAvailable;
			_captureError = captureError;
			_stopRequested = false;

			// For example, 480 frames at 48000 Hz give a 10 ms endpoint buffer.
			TimeSpan endpointBufferDuration = TimeSpan.FromSeconds(
				(double)endpointBufferFrameCount / _standardFormat.SampleRate);
			AudioCaptureFormat captureFormat = new(
				_standardFormat.SampleRate,
				_standardFormat.Channels,
				_standardFormat.Encoding == WaveFormatEncoding.IeeeFloat
					? AudioSampleEncoding.Float32
					: AudioSampleEncoding.PcmInteger,
				_standardFormat.BitsPerSample,
				endpointBufferDuration,
				TimeSpan.FromTicks(_audioClient.DefaultDevicePeriod),
				TimeSpan.FromTicks(_audioClient.StreamLatency));
			return AudioStartResult.Success(captureFormat);
		}
		catch (Exception exception)
		{
			// Any failure part-way through setup releases whatever was already acquired, and the
			// exception message is returned as a failure instead of being thrown.
			DisposeSession();
			return AudioStartResult.Failure(exception.Message);
		}
	}

	public void Start()
	{
		ThrowIfDisposed();
		// Start requires a successful Open that has not yet been torn down. After a capture thread
		// ends, the client is null again.
		AudioClient audioClient = _audioClient
			?? throw new InvalidOperationException(
				"Open must succeed before WASAPI capture can start.");
		if (_captureThread is not null)
			throw new InvalidOperationException("WASAPI capture is already running.");

		_stopRequested = false;
		// Ensures the manual-reset stop event is not already signaled, which would end the loop at
		// once.
		_stopEvent!.Reset();

		// The client starts before the thread. If the thread cannot be created, the client is
		// stopped again and the exception propagates.
		audioClient.Start();
		try
		{
			_captureThread = new Thread(CaptureLoop)
			{
				IsBackground = true,
				Name = "Spectra WASAPI capture",
			};
			_captureThread.Start();
		}
		catch
		{
			audioClient.Stop();
			_captureThread = null;
			throw;
		}
	}

	public void Stop()
	{
		Thread? captureThread;
		lock (_gate)
		{
			// The flag, the event and the thread snapshot are handled together under the lock, so
			// Stop sees either a running thread or one that has already cleared itself.
			_stopRequested = true;
			_stopEvent?.Set();
			captureThread = _captureThread;
		}

		// Joining is skipped when Stop runs on the capture thread itself, for example from the
		// sample callback, because a thread cannot wait for itself. That thread's finally block
		// then stops the client and disposes the session.
		if (captureThread is not null && Thread.CurrentThread != captureThread)
			captureThread.Join();
		// No thread means the session was opened but never started, or the thread has already
		// finished. In either case the session is released here.
		if (captureThread is null)
			DisposeSession();
	}

	public void Dispose()
	{
		if (_disposed)
			return;

		Stop();
		_disposed = true;
	}

	private void CaptureLoop()
	{
		try
		{
			while (!_stopRequested)
			{
				WaitHandle[] waitHandles = _waitHandles
					?? throw new InvalidOperationException(
						"WASAPI wait handles are unavailable.");
				// Index 0 is the frame event and index 1 is the stop event. When both are
				// signaled, WaitAny reports 0, so the flag is checked as well.
				int result = WaitHandle.WaitAny(waitHandles);
				if (result == 1 || _stopRequested)
					break;

				ReadAvailablePackets();
			}
		}
		catch (Exception exception)
		{
			// Errors raised after a stop request are expected during teardown and are not
			// reported.
			if (!_stopRequested)
				_captureError?.Invoke(exception.ToString());
		}
		finally
		{
			try
			{
				_audioClient?.Stop();
			}
			catch (Exception stopException)
			{
				if (!_stopRequested)
					_captureError?.Invoke(stopException.ToString());
			}

			// The thread reference is cleared before disposal, so a later Stop finds no thread and
			// a later Start is not blocked by a stale reference.
			lock (_gate)
			{
				_captureThread = null;
			}
			DisposeSession();
		}
	}

	private void ReadAvailablePackets()
	{
		AudioCaptureClient captureClient = _captureClient
			?? throw new InvalidOperationException(
				"WASAPI capture client is unavailable.");
		WaveFormat standardFormat = _standardFormat
			?? throw new InvalidOperationException("WASAPI format is unavailable.");
		byte[] byteBuffer = _byteBuffer
			?? throw new InvalidOperationException("WASAPI byte buffer is unavailable.");
		float[] conversionBuffer = _conversionBuffer
			?? throw new InvalidOperationException(
				"WASAPI conversion buffer is unavailable.");

		// Returns the frame count of the next waiting packet, or 0 once the queue is drained,
		// which ends the loop.
		int packetFrameCount = captureClient.GetNextPacketSize();
		while (packetFrameCount > 0)
		{
			nint packetPointer = captureClient.GetBuffer(out int framesAvailable,
				out AudioClientBufferFlags flags, out _, out long qpcPosition);
			try
			{
				int bytesRecorded = checked(framesAvailable *
					standardFormat.BlockAlign);
				// Ensures a packet can never overrun the buffers that Open sized from the endpoint
				// buffer.
				if (bytesRecorded > byteBuffer.Length)
				{
					throw new InvalidOperationException(
						$"WASAPI packet of {framesAvailable} frames exceeded its " +
						$"reported endpoint-buffer capacity of " +
						$"{byteBuffer.Length / standardFormat.BlockAlign} frames.");
				}
				// WASAPI marks packets whose data should be treated as silence, so zeros are
				// written instead of copying the packet memory.
				if (flags.HasFlag(AudioClientBufferFlags.Silent))
					Array.Clear(byteBuffer, 0, bytesRecorded);
				else
				{
					Marshal.Copy(packetPointer, byteBuffer, 0, bytesRecorded);
				}

				// The same conversion array is reused for every packet. Only the first
				// framesAvailable × channels values are valid, and the next packet overwrites
				// them.
				ConvertSamples(byteBuffer, bytesRecorded, standardFormat,
					conversionBuffer);
				AudioSamplesAvailable? handlers = _samplesAvailable;
				if (handlers is not null)
				{
					// The packet's performance-counter timestamp is used when WASAPI supplies a
					// positive one. Otherwise the monotonic clock is read at delivery time.
					long capturedTimestampTicks = qpcPosition > 0
						? qpcPosition
						: MonotonicAudioClock.GetTimestampTicks();
					handlers(conversionBuffer, framesAvailable, standardFormat.Channels,
						capturedTimestampTicks);
				}
			}
			finally
			{
				// The packet is released even when conversion or the handler throws, so WASAPI can
				// reuse that buffer space.
				captureClient.ReleaseBuffer(framesAvailable);
			}

			// With an event-driven packet callback, the next packet commonly arrives
			// immediately. The size query still rechecks its final absence before `WaitAny`.
			packetFrameCount = captureClient.GetNextPacketSize();
		}
	}

	private static void ConvertSamples(byte[] source, int bytesRecorded,
		WaveFormat format, float[] destination)
	{
		int destinationIndex = 0;
		// Each 32-bit float sample is copied as-is, 4 bytes at a time.
		if (format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32)
		{
			for (int sourceIndex = 0; sourceIndex < bytesRecorded; sourceIndex += 4)
				destination[destinationIndex++] = BitConverter.ToSingle(source, sourceIndex);
			return;
		}

		if (format.Encoding != WaveFormatEncoding.Pcm)
		{
			throw new NotSupportedException(
				$"WASAPI sample encoding {format.Encoding} is not supported.");
		}

		switch (format.BitsPerSample)
		{
			case 8:
				for (int index = 0; index < bytesRecorded; index++)
					destination[destinationIndex++] = (source[index] - 128) / 128f;
				break;
			case 16:
				for (int index = 0; index < bytesRecorded; index += 2)
					destination[destinationIndex++] = BitConverter.ToInt16(source, index) / 32768f;
				break;
			case 24:
				const float TwentyFourBitScale = 8388608f;
				for (int index = 0; index < bytesRecorded; index += 3)
				{
					// Three little-endian bytes are assembled into one value. Bytes 00 00 80 give
					// 0x800000, sign extension makes that -8388608, and the result maps to -1.0.
					int sample = source[index] | (source[index + 1] << 8) |
						(source[index + 2] << 16);
					if ((sample & 0x00800000) != 0)
						sample |= unchecked((int)0xFF000000);
					destination[destinationIndex++] = sample / TwentyFourBitScale;
				}
				break;
			case 32:
				for (int index = 0; index < bytesRecorded; index += 4)
					destination[destinationIndex++] = BitConverter.ToInt32(source, index) /
						2147483648f;
				break;
			default:
				throw new NotSupportedException(
					$"WASAPI PCM with {format.BitsPerSample} bits per sample is not supported.");
		}
	}

	private static void ValidateSampleFormat(WaveFormat format)
	{
		// The accepted formats are exactly the cases ConvertSamples handles, so conversion never
		// reaches its NotSupportedException paths for a validated endpoint.
		bool floatingPoint = format.Encoding == WaveFormatEncoding.IeeeFloat &&
			format.BitsPerSample == 32;
		bool pcm = format.Encoding == WaveFormatEncoding.Pcm &&
			format.BitsPerSample is 8 or 16 or 24 or 32;
		if (!floatingPoint && !pcm)
		{
			throw new NotSupportedException(
				$"WASAPI format {format.Encoding}/{format.BitsPerSample}-bit is not supported.");
		}
	}

	private static void AddDevices(List<AvailableAudioInputDevice> target,
		MMDeviceCollection devices, string prefix, AudioInputBackend backend,
		bool isLoopback)
	{
		foreach (MMDevice device in devices)
		{
			// Each device and its client are disposed once its mix format has been read. Only the
			// ID, name, channel count and sample rate are kept.
			using (device)
			using (AudioClient audioClient = device.AudioClient)
			{
				WaveFormat format = audioClient.MixFormat;
				target.Add(new AvailableAudioInputDevice(
					prefix + device.ID,
					device.FriendlyName,
					backend,
					format.Channels,
					format.SampleRate,
					isLoopback,
					true));
			}
		}
	}

	private void DisposeSession()
	{
		// Every field is disposed if present and then set to null. A second call, from the
		// caller's thread or from the capture thread, therefore does nothing.
		lock (_gate)
		{
			_captureClient?.Dispose();
			_captureClient = null;
			_audioClient?.Dispose();
			_audioClient = null;
			_device?.Dispose();
			_device = null;
			_frameAvailableEvent?.Dispose();
			_frameAvailableEvent = null;
			_stopEvent?.Dispose();
			_stopEvent = null;
			_waitHandles = null;
			_byteBuffer = null;
			_conversionBuffer = null;
			_standardFormat = null;
			_samplesAvailable = null;
			_captureError = null;
		}
	}

	private void ThrowIfDisposed()
	{
		if (_disposed)
			throw new ObjectDisposedException(nameof(WasapiCaptureBackend));
	}

	private static void EnsureWindows()
	{
		// Called by GetAvailableInputs and Open before any Core Audio object is created.
		if (!OperatingSystem.IsWindows())
			throw new PlatformNotSupportedException("WASAPI capture is only available on Windows.");
	}
}
