/*
 * Receives frames from a texture-share sender named by a server key and exposes them through two
 * read paths. A pixel sampler serves colour reads and last-frame copies, and a phase-locked reader
 * serves time-aligned reads and the background frame capture. Every access path calls
 * MarkActivity, which stamps the access time and arms an idle timer; after about a second without
 * access, and with no capture pending, that timer disposes the reader, sampler and receiver and
 * drops the cached frame. RequestFrame queues a PendingFrame and fires a one-shot capture timer,
 * which checks a 32x32 probe for content, copies the requested size, caches it and raises
 * FrameReady. Nested locks are taken in the order _syncLock, then _captureLock, then _frameLock.
 */
using Spectra.Capture.TextureShare;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

/// <inheritdoc />
public sealed partial class TextureShareReceiver : CaptureSourceBase, IReceiverLifecycle, IDisposable, IFrameReceiver
{
	/// <summary>
	/// Idle timeout used by OnIdleTimer, and also the delay each MarkActivity schedules before the
	/// next idle check.
	/// </summary>
	private const int IdleDelayMilliseconds = 1000;
	/// <summary>
	/// Re-poll delay used when a capture attempt ran but the job is still not ready, for example
	/// because the full-size copy failed after a good probe.
	/// </summary>
	private const int FramePollDelayMilliseconds = 100;
	/// <summary>
	/// Retry delay after a failed attempt: no reader, a failed probe copy, a probe without content,
	/// a replaced job, or nothing to publish.
	/// </summary>
	private const int FrameRetryDelayMilliseconds = 500;
	/// <summary>
	/// Side of the square probe copied before the full-size copy; RequestFrame() with no arguments
	/// asks for this size too.
	/// </summary>
	private const int ProbeSize = 32;
	/// <summary>
	/// Probe buffer size in bytes: 32 x 32 pixels x 4 bytes = 4096.
	/// </summary>
	private const int ProbeBufferSize = 4096;
	/// <summary>
	/// Used twice in AnalyzeFrame: a pixel counts when its brightest channel is at least 16, and
	/// the frame has content when at least 16 pixels count.
	/// </summary>
	private const int ContentThreshold = 16;
	/// <summary>
	/// Kept whole for FrameReady and ConnectionChanged arguments and for the server-active check in
	/// EnsurePhaseReader.
	/// </summary>
	private readonly string _serverKey;
	/// <summary>
	/// The two parts the constructor splits out of the key; each Start call takes both.
	/// </summary>
	private readonly string _serverName;
	private readonly string _senderName;
	/// <summary>
	/// Created by EnsureSampler; colour reads and last-frame copies go through it.
	/// </summary>
	private IPixelSampler? _pixelSampler;
	/// <summary>
	/// Created by EnsurePhaseReader only while the server manager reports the server active;
	/// time-aligned reads and the capture job use it.
	/// </summary>
	private IPhaseLockedTextureReader? _phaseReader;
	private ITextureReceiver? _receiver;
	/// <summary>
	/// Keeps AttachReceiverEvents from subscribing twice and DetachReceiverEvents from
	/// unsubscribing handlers that were never added.
	/// </summary>
	private bool _receiverEventsAttached;
	/// <summary>
	/// True from RequestFrame until a job becomes ready, or until a mode change, idle release or
	/// Dispose clears it.
	/// </summary>
	private bool _frameRequested;
	/// <summary>
	/// Set when a captured frame becomes ready; ConsumeFrameReady reports it once and clears it.
	/// </summary>
	private bool _frameReady;
	private bool _disposed;
	/// <summary>
	/// Last captured frame, 4 bytes per pixel, read and written only under _frameLock.
	/// </summary>
	private byte[]? _latestFrame;
	private int _latestFrameWidth;
	private int _latestFrameHeight;
	private readonly object _frameLock = new object();
	/// <summary>
	/// ApplyMode compares each request with this; a change drops the pending job and the cached
	/// frame.
	/// </summary>
	private TextureShareProcessingMode _mode = DefaultMode();
	private readonly object _captureLock = new object();
	/// <summary>
	/// One-shot timer; every arming uses an infinite period, so OnCaptureTimer runs again only when
	/// re-armed.
	/// </summary>
	private Timer? _captureTimer;
	/// <summary>
	/// Current capture job; replaced for a new size and compared by reference so a stale job cannot
	/// publish.
	/// </summary>
	private PendingFrame? _pendingFrame;
	/// <summary>
	/// Set to 1 through Interlocked while OnCaptureTimer runs, so an overlapping callback returns
	/// at once; HasPendingCapture also reads it.
	/// </summary>
	private int _captureBusy;
	private Timer? _idleTimer;
	private int _idleCheckBusy;
	/// <summary>
	/// Stopwatch timestamp of the last access; 0 means never accessed, and then idle checks stop
	/// without re-arming.
	/// </summary>
	private long _lastAccessTimestamp;
	private bool _isPaused;
	private readonly object _syncLock = new object();
	/// <summary>
	/// Output rate handed to the phase reader and used by CreateFrameInfo to push the display time
	/// one output frame ahead.
	/// </summary>
	private double _outputFps = 30d;
	private double _phaseRatio;
	/// <summary>
	/// Set to 1 by MarkActivity; ConsumeAccessFlag reads and resets it atomically.
	/// </summary>
	private int _accessFlag;
	/// <summary>
	/// Serializes calls into the sampler or the phase reader for colour reads and last-frame
	/// copies.
	/// </summary>
	private readonly object _readLock = new object();
	private EntryStatus _state;

	public TextureShareReceiver(string previewId)
	{
		_serverKey = previewId;
		// Splits the key into the server and sender names that each Start call takes.
		TextureServerRegistry.SplitServerKey(previewId, out _serverName, out _senderName);
	}

	/// <summary>
	/// Idle timeout in Stopwatch ticks; at a frequency of 10,000,000 this is 10,000,000 * 1000 /
	/// 1000 = 10,000,000 ticks, and Math.Max keeps it at least 1.
	/// </summary>
	private static readonly long IdleTimeoutTicks = Math.Max(1, Stopwatch.Frequency
			* (long)IdleDelayMilliseconds / 1000);
	/// <summary>
	/// Static, so CopyReceiverFrame calls are serialized across all instances, not only within one.
	/// </summary>
	private static readonly object ReceiverCopyLock = new object();

	/// <summary>
	/// Every entry point requests this mode, and _mode starts with it.
	/// </summary>
	private static TextureShareProcessingMode DefaultMode()
	{
		return TextureShareProcessingMode.PixelTransferBgra;
	}

	/// <summary>
	/// TryCopyFrameToBuffer uses this to choose the sampler copy (Windows) or the phase-reader copy
	/// (other platforms).
	/// </summary>
	private static PlatformKind GetPlatform()
	{
		if (OperatingSystem.IsWindows())
			return PlatformKind.Windows;
		return PlatformKind.Other;
	}

	/// <inheritdoc />
	public event Action<string>? ConnectionChanged;

	/// <inheritdoc />
	public event Action<string>? FrameReady;

	/// <inheritdoc />
	public bool IsConnected
	{
		get 
		{
			// Connected when any one of the three objects reports connected, checked as phase
			// reader, then receiver, then sampler.
			bool b = _phaseReader?.IsConnected == true;
			if ( !b )
				b = _receiver?.IsConnected == true;
			if ( !b )
				return _pixelSampler?.IsConnected == true;
			return true;
		}
	}

	/// <inheritdoc />
	public int SenderWidth
	{
		get
		{
			// The phase reader's width wins when positive; otherwise the sampler's width, and 0
			// when neither exists.
			int width = _phaseReader?.SenderWidth ?? 0;
			if (width > 0)
				return width;
			return _pixelSampler?.SenderWidth ?? 0;
		}
	}

	/// <inheritdoc />
	public int SenderHeight
	{
		get
		{
			int height = _phaseReader?.SenderHeight ?? 0;
			if (height > 0)
				return height;
			return _pixelSampler?.SenderHeight ?? 0;
		}
	}

	/// <inheritdoc />
	public double SourceFps
	{
		get
		{
			// Same fallback as the size: the phase reader's rate when above zero, otherwise the
			// sampler's, and 0 when neither exists.
			double fps = _phaseReader?.SourceFps ?? 0;
			if (fps > 0.0)
				return fps;
			return _pixelSampler?.SourceFps ?? 0;
		}
	}

	/// <inheritdoc />
	public double ReportedSourceFps
	{
		get
		{
			double fps = _phaseReader?.ReportedSourceFps ?? 0;
			if (fps > 0.0)
				return fps;
			return _pixelSampler?.ReportedSourceFps ?? 0;
		}
	}

	/// <inheritdoc />
	public TextureSourceFpsOrigin SourceFpsOrigin
	{
		get
		{
			// Falls back to the sampler only when the phase reader is missing or reports
			// Unavailable.
			TextureSourceFpsOrigin origin = _phaseReader?.SourceFpsOrigin
					?? TextureSourceFpsOrigin.Unavailable;
			if (origin != TextureSourceFpsOrigin.Unavailable)
				return origin;

			return _pixelSampler?.SourceFpsOrigin
					?? TextureSourceFpsOrigin.Unavailable;
		}
	}

	/// <inheritdoc />
	public long SourceFrameNumber
	{
		get
		{
			// -1 means no frame number; the phase reader's number is used when it is 0 or more.
			long frameNumber = _phaseReader?.SourceFrameNumber ?? -1;
			if (frameNumber >= 0)
				return frameNumber;
			return _pixelSampler?.SourceFrameNumber ?? -1;
		}
	}

	/// <inheritdoc />
	public EntryStatus State
	{
		get { return _state; }
	}

	private void SetState(EntryStatus state)
	{
		_state = state;
	}

	internal bool IsFrameRequested() => _frameRequested;

	internal void ApplyState(EntryStatus state) =>
			SetState(state);

	internal bool TryMarkReady()
	{
		// Only Connecting moves to Connected; in any other state this returns false and leaves the
		// state as it is.
		if (State != EntryStatus.Connecting)
			return false;

		SetState(EntryStatus.Connected);
		return true;
	}

	internal bool TryStartSampler()
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// Returns whether a connected sampler exists or a new one started; a failed start sets
			// Idle.
			return EnsureSampler();
		}
	}

	internal bool TryStartPhaseReader()
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			return EnsurePhaseReader();
		}
	}

	internal void StartPhaseReader()
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// Same as TryStartPhaseReader, but the caller gets no result.
			EnsurePhaseReader();
		}
	}

	internal void SetPaused(bool isEnabled)
	{
		lock (_syncLock)
		{
			if (_disposed)
				return;

			// While paused the idle timer is stopped, so nothing is released however long no
			// access occurs.
			_isPaused = isEnabled;
			if (isEnabled)
			{
				_idleTimer?.Change(Timeout.Infinite, Timeout.Infinite);
				return;
			}

			// On unpause the idle check is re-armed only if there was an earlier access; otherwise
			// it stays off until MarkActivity.
			if (_lastAccessTimestamp > 0)
				ScheduleIdleCheck(IdleDelayMilliseconds);
		}
	}

	/// <summary>
	/// Default probe-sized request: 32 x 32.
	/// </summary>
	internal void RequestFrame() => RequestFrame(ProbeSize, ProbeSize);

	/// <inheritdoc />
	public void RequestFrame(
			int width, int height)
	{
		// Non-positive sizes return before MarkActivity, so they neither start anything nor
		// postpone the idle release.
		if (width <= 0 || height <= 0)
			return;

		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// The capture reads through the phase reader, so no job is queued when it cannot be
			// created.
			if (!EnsurePhaseReader())
				return;
		}

		lock (_captureLock)
		{
			// A pending job of the same size is kept, so repeated requests do not restart a
			// capture already under way.
			if (_pendingFrame != null
					&& _pendingFrame.Width() == width
					&& _pendingFrame.Height() == height)
			{
				return;
			}

			_frameRequested = true;
			_frameReady = false;
			// Any job of another size is replaced; TryCaptureFrame and OnCaptureTimer compare by
			// reference, so the old job's results are dropped.
			_pendingFrame = new PendingFrame(width, height);
			EnsureCaptureTimer();
			// Due time 0 runs the callback at once on a pool thread; the infinite period makes it
			// one-shot.
			_captureTimer?.Change(0, Timeout.Infinite);
		}
	}

	internal bool ConsumeFrameReady()
	{
		// Reports a ready frame once and clears the flag for the next one.
		if (_frameReady == false)
			return false;

		_frameReady = false;
		return true;
	}

	internal bool ConsumeAccessFlag()
	{
		// Exchange returns the previous value, so this is true once for any number of accesses
		// since the last call.
		return Interlocked.Exchange(ref _accessFlag, 0) != 0;
	}

	private void MarkActivity()
	{
		// Set before the lock and the disposed check, so the flag is raised even after Dispose.
		Interlocked.Exchange(ref _accessFlag, 1);
		lock (_syncLock)
		{
			if (_disposed)
				return;

			// Each access pushes the idle check a full timeout into the future.
			_lastAccessTimestamp = Stopwatch.GetTimestamp();
			if (!_isPaused)
				ScheduleIdleCheck(IdleDelayMilliseconds);
		}
	}

	private void ScheduleIdleCheck(int delayMilliseconds)
	{
		// Every caller in this class holds _syncLock, so creating and arming the timer does not
		// race with Dispose clearing it.
		if (_disposed)
			return;

		_idleTimer ??= new Timer(OnIdleTimer, null, Timeout.Infinite, Timeout.Infinite);
		// Math.Max turns a zero or negative delay into 1 ms, and the infinite period makes each
		// arming fire once.
		_idleTimer.Change(Math.Max(1, delayMilliseconds), Timeout.Infinite);
	}

	private void OnIdleTimer(object? state)
	{
		// _idleCheckBusy stops a second callback from running while one is still inside.
		if (_disposed || Interlocked.Exchange(ref _idleCheckBusy, 1) == 1)
			return;

		try
		{
			lock (_syncLock)
			{
				if (_disposed || _isPaused)
					return;

				// A requested, queued or running capture still needs the reader, so the release
				// waits another full timeout.
				if (HasPendingCapture())
				{
					ScheduleIdleCheck(IdleDelayMilliseconds);
					return;
				}

				long lastSinkPollTimestamp = Volatile.Read(ref _lastAccessTimestamp);
				// Never accessed: the check ends without re-arming.
				if (lastSinkPollTimestamp <= 0)
					return;

				long elapsedTicks = Stopwatch.GetTimestamp() - lastSinkPollTimestamp;
				// Not idle yet: re-armed for the remaining time; with 400 ms elapsed of 1000 ms,
				// the next check comes about 600 ms later.
				if (elapsedTicks < IdleTimeoutTicks)
				{
					ScheduleIdleCheck(TicksToMilliseconds(IdleTimeoutTicks - elapsedTicks));
					return;
				}

				// Reached only after a full timeout without access, with no pending capture and
				// not paused.
				ReleaseIdleResources();
				return;
			}
		}
		finally
		{
			Interlocked.Exchange(ref _idleCheckBusy, 0);
		}
	}

	private bool HasPendingCapture()
	{
		lock (_captureLock)
		{
			return _frameRequested == true
					|| _pendingFrame != null
					|| _captureBusy != 0;
		}
	}

	private void ReleaseIdleResources()
	{
		// Runs under _syncLock from OnIdleTimer; later Ensure calls recreate whatever is released
		// here.
		SetState(EntryStatus.Idle);
		_frameRequested = false;
		_frameReady = false;
		Interlocked.Exchange(ref _accessFlag, 0);
		lock (_captureLock)
		{
			_pendingFrame = null;
			if (_captureTimer != null)
				_captureTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		lock (_frameLock)
		{
			_latestFrame = null;
			_latestFrameWidth = 0;
			_latestFrameHeight = 0;
		}

		_phaseReader?.Dispose();
		_phaseReader = null;
		ReleaseSampler();
		ReleaseReceiver();
	}

	private bool ApplyMode(TextureShareProcessingMode modeToRequest)
	{
		// The library-wide mode is set on every call, even when this instance's mode is unchanged.
		TextureShare.Mode = modeToRequest;
		// Returns true only on a change; TryCaptureFrame treats true as a reason to drop the
		// attempt.
		if (_mode == modeToRequest)
			return false;

		_mode = modeToRequest;
		_frameRequested = false;
		_frameReady = false;
		lock (_captureLock)
		{
			_pendingFrame = null;
			if (_captureTimer != null)
				_captureTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		lock (_frameLock)
		{
			_latestFrame = null;
			_latestFrameWidth = 0;
			_latestFrameHeight = 0;
		}

		return true;
	}

	private static int TicksToMilliseconds(long ticks)
	{
		if (ticks <= 0)
			return 1;

		// Rounds up: at a frequency of 10,000,000, 6,000,001 ticks gives (6,000,001,000 +
		// 9,999,999) / 10,000,000 = 601 ms.
		long ms = (ticks * 1000 + Stopwatch.Frequency - 1)
				/ Stopwatch.Frequency;
		// Clamped to 1 ms at least and int.MaxValue at most, because Timer.Change takes an int.
		return (int)Math.Min(
				int.MaxValue, Math.Max(1, ms));
	}

	/// <inheritdoc />
	public void ConfigurePhaseLock(
			double outputFps,
			double phaseRatio = 0.0)
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// Stored so that a phase reader created later by EnsurePhaseReader starts with the
			// same settings.
			_outputFps = outputFps;
			_phaseRatio = phaseRatio;
			if (_phaseReader is IPhaseLockedTextureReader phaseReader)
			{
				// A running reader is reconfigured now; the extension below hands it only the
				// output rate.
				phaseReader.ConfigurePhaseLock(
						outputFps,
						PhaseLockAlignmentMode.InputLagSeconds,
						phaseRatio);
			}
		}
	}

	/// <inheritdoc />
	public bool TryReadColors(
			SamplePoint[] points,
			PixelColor[] colors,
			long targetStopwatchTimestamp,
			out TextureFrameInfo frameInfo,
			int airGap)
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		// Sampler path: a read here may dispose an idle phase reader (see ReadColorsCore).
		return ReadColorsCore(
				points,
				colors,
				targetStopwatchTimestamp,
				out frameInfo,
				airGap,
				modeToRequest);
	}

	/// <inheritdoc />
	public bool TryReadColorsAtTime(
			SamplePoint[] points,
			PixelColor[] colors,
			long targetStopwatchTimestamp,
			out TextureFrameInfo frameInfo,
			int airGap)
	{
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// Phase-reader path; when the reader is missing, colours are cleared and the status is
			// WaitingForSender.
			if (EnsurePhaseReader() == false)
			{
				Array.Clear(colors, 0, colors.Length);
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return false;
			}

			if (_phaseReader is not IPhaseLockedTextureReader phaseReader)
			{
				Array.Clear(colors, 0, colors.Length);
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return false;
			}

			lock (_readLock)
			{
				// The reader's result and frame info are returned as it gives them.
				return phaseReader.ReadColorsAtTime(
						points,
						colors,
						targetStopwatchTimestamp,
						out frameInfo,
						airGap);
			}
		}
	}

	private bool ReadColorsCore(
			SamplePoint[] points,
			PixelColor[] colors,
			long targetStopwatchTimestamp,
			out TextureFrameInfo frameInfo,
			int airGap,
			TextureShareProcessingMode modeToRequest)
	{
		IPixelSampler? sampler;
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			// The phase reader is released unless a capture still needs it, so a caller that only
			// reads colours keeps just the sampler.
			ReleasePhaseReaderIfIdle();
			if (EnsureSampler() == false)
			{
				Array.Clear(colors, 0, colors.Length);
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return false;
			}

			sampler = _pixelSampler;
			if (sampler == null)
			{
				Array.Clear(colors, 0, colors.Length);
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return false;
			}

			try
			{
				bool success;
				lock (_readLock)
				{
					success = sampler.ReadColors(
							points,
							colors,
							airGap);
				}

				// On a failed read the status is AirGapUnavailable if the sampler is connected and
				// WaitingForSender if not; colours are left as the sampler wrote them.
				if (success == false)
				{
					frameInfo = TextureFrameInfo.Unavailable(
							sampler.IsConnected ?
							TextureFrameStatus.AirGapUnavailable :
							TextureFrameStatus.WaitingForSender);
					return false;
				}

				frameInfo = CreateFrameInfo(
						sampler,
						targetStopwatchTimestamp);
				// After a successful read the state follows the sampler's connection.
				SetState(sampler.IsConnected
						? EntryStatus.Connected
						: EntryStatus.Idle);
				return true;
			}
			catch
			{
				// Any exception from the read clears the colours and reports AirGapUnavailable.
				Array.Clear(colors, 0, colors.Length);
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.AirGapUnavailable);
				return false;
			}
		}
	}

	private TextureFrameInfo CreateFrameInfo(
			IPixelSampler sampler,
			long readTime)
	{
		long displayTime = readTime;
		// Display time is one output interval after the read; at a frequency of 10,000,000 and 30
		// fps that is round(333,333.3) = 333,333 ticks.
		if (_outputFps > 0)
		{
			long outputIntervalTicks = Math.Max(
					1,
					(long)Math.Round(
							Stopwatch.Frequency / _outputFps));
			displayTime += outputIntervalTicks;
		}

		long frameNumber = sampler.SourceFrameNumber;
		return new TextureFrameInfo(
				frameNumber,
				sampler.SourceFps,
				sampler.ReportedSourceFps,
				sampler.ReportedSourceFps,
				sampler.SourceFpsOrigin,
				sampler.SenderWidth,
				sampler.SenderHeight,
				readTime,
				readTime,
				displayTime,
				false,
				frameNumber >= 0
						? TextureFrameNumberSource.Native
						: TextureFrameNumberSource.Unavailable,
				TextureFrameStatus.Ok);
	}

	/// <inheritdoc />
	public int CopyFrameRgbaDownscaled(
			IntPtr destinationBuffer,
			int destinationBufferSize,
			out int actualFrameWidth,
			out int actualFrameHeight,
			int destinationWidth,
			int destinationHeight)
	{
		// Uses the current time as the target and discards the frame info.
		long copyResultTimestamp = Stopwatch.GetTimestamp();
		return CopyFrameRgbaDownscaledAtTime(
				destinationBuffer,
				destinationBufferSize,
				out actualFrameWidth,
				out actualFrameHeight,
				destinationWidth,
				destinationHeight,
				copyResultTimestamp,
				out _);
	}

	/// <inheritdoc />
	public int CopyLastFrameRgbaDownscaled(
			IntPtr destinationBuffer,
			int destinationBufferSize,
			out int actualFrameWidth,
			out int actualFrameHeight,
			int destinationWidth,
			int destinationHeight)
	{
		// Zeroed first so every early return reports a 0 x 0 frame.
		actualFrameWidth = 0;
		actualFrameHeight = 0;
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			if (EnsureSampler() == false)
				return 0;

			IPixelSampler? sampler = _pixelSampler;
			if (sampler == null)
				return 0;

			lock (_readLock)
			{
				// The sampler's return value is passed back unchanged.
				return sampler.CopyLastFrameRgbaDownscaled(
						destinationBuffer,
						destinationBufferSize,
						out actualFrameWidth,
						out actualFrameHeight,
						destinationWidth,
						destinationHeight);
			}
		}
	}

	/// <inheritdoc />
	public int CopyFrameRgbaDownscaledAtTime(
			IntPtr destinationBuffer,
			int destinationBufferSize,
			out int actualFrameWidth,
			out int actualFrameHeight,
			int destinationWidth,
			int destinationHeight,
			long copyResultTimestamp,
			out TextureFrameInfo frameInfo)
	{
		actualFrameWidth = 0;
		actualFrameHeight = 0;
		MarkActivity();
		TextureShareProcessingMode modeToRequest = DefaultMode();
		lock (_syncLock)
		{
			ApplyMode(modeToRequest);
			if (EnsurePhaseReader() == false)
			{
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return 0;
			}

			if (_phaseReader is not IPhaseLockedTextureReader phaseReader)
			{
				frameInfo = TextureFrameInfo.Unavailable(
						TextureFrameStatus.WaitingForSender);
				return 0;
			}

			// Runs under _syncLock but not _readLock, unlike the sampler copy.
			return phaseReader.CopyFrameRgbaDownscaledAtTime(
					destinationBuffer,
					destinationBufferSize,
					out actualFrameWidth,
					out actualFrameHeight,
					destinationWidth,
					destinationHeight,
					copyResultTimestamp,
					out frameInfo);
		}
	}

	/// <inheritdoc />
	public bool TryCopyLatestFrameRgba(
			out byte[]? frame,
			out int frameWidth,
			out int frameHeight)
	{
		lock (_syncLock)
		{
			// Calls no MarkActivity, so reading the cache does not postpone the idle release.
			ApplyMode(DefaultMode());
		}

		lock (_frameLock)
		{
			if (_latestFrame != null && _latestFrame.Length > 0)
			{
				// Hands out the cached array itself; each capture stores a new array, so it is
				// never written into after this.
				frame = _latestFrame;
				frameWidth = _latestFrameWidth;
				frameHeight = _latestFrameHeight;
			}
			else
			{
				frame = null;
				frameWidth = 0;
				frameHeight = 0;
			}
		}

		return frame != null;
	}

	// The name TextureServerRegistry reads the latest frame by.
	public bool TryReadFrame(out byte[]? frame, out int frameWidth, out int frameHeight)
		=> TryCopyLatestFrameRgba(out frame, out frameWidth, out frameHeight);

	// IReceiverLifecycle and IFrameReceiver under this receiver's own names (the same signatures;
	// the texture-share presenters' repeats call them in the same places).
	bool IReceiverLifecycle.IsReady() => IsConnected;
	int IReceiverLifecycle.GetWidth() => SenderWidth;
	int IReceiverLifecycle.GetHeight() => SenderHeight;
	TextureSourceFpsOrigin IReceiverLifecycle.GetFpsOrigin() => SourceFpsOrigin;
	/// <summary>
	/// Forwards x as the output rate and y as the phase ratio.
	/// </summary>
	void IReceiverLifecycle.SetOffset(double x, double y) => ConfigurePhaseLock(x, y);
	bool IReceiverLifecycle.TrySamplePixels(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout)
		=> TryReadColors(points, colors, timestamp, out frameInfo, timeout);
	bool IReceiverLifecycle.TrySamplePixelsLinear(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout)
		=> TryReadColorsAtTime(points, colors, timestamp, out frameInfo, timeout);
	int IReceiverLifecycle.ReadRegion(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight)
		=> CopyFrameRgbaDownscaled(buffer, mode, out width, out height, requestedWidth, requestedHeight);
	bool IFrameReceiver.IsRunning() => IsConnected;
	EntryStatus IFrameReceiver.GetFrameInfo() => State;
	int IFrameReceiver.ReadPixels(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight)
		=> CopyFrameRgbaDownscaled(buffer, mode, out width, out height, requestedWidth, requestedHeight);
	int IFrameReceiver.ReadPixelsWithInfo(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight, long timestamp, out TextureFrameInfo frameInfo)
		=> CopyFrameRgbaDownscaledAtTime(buffer, mode, out width, out height, requestedWidth, requestedHeight, timestamp, out frameInfo);
	/// <summary>
	/// The null-forgiving operator only silences the nullable warning; data is null when this
	/// returns false.
	/// </summary>
	bool IFrameReceiver.TryGetFrame(out byte[] data, out int width, out int height)
		=> TryCopyLatestFrameRgba(out data!, out width, out height);
	/// <summary>
	/// A size that differs from the pending job's starts a new capture.
	/// </summary>
	void IFrameReceiver.EnsureSize(int width, int height) => RequestFrame(width, height);

	/// <inheritdoc />
	public bool TryCopyFrameToBuffer(
			byte[] frame,
			int width,
			int height,
			long copyResultTimestamp,
			out int actualWidth,
			out int actualHeight)
	{
		actualWidth = 0;
		actualHeight = 0;
		// Computed in long so large sizes cannot overflow; 1920 x 1080 x 4 = 8,294,400 bytes.
		long requiredBytes = (long)width * height * 4;
		if (frame == null
				|| width <= 0
				|| height <= 0
				|| requiredBytes <= 0
				|| requiredBytes > frame.Length
				|| requiredBytes > int.MaxValue)
		{
			return false;
		}

		MarkActivity();
		// Pinned so the native copy writes to a fixed address; the handle is freed in finally even
		// if the copy throws.
		var pinnedFrame = GCHandle.Alloc(frame,
				GCHandleType.Pinned);
		int result;
		try
		{
			// Windows copies the sampler's last frame; other platforms copy the phase reader's
			// frame for the given time.
			if (GetPlatform() == PlatformKind.Windows)
			{
				int frameHeight;
				int frameWidth;
				result = CopyLastFrameRgbaDownscaled(
						pinnedFrame.AddrOfPinnedObject(),
						frame.Length,
						out frameWidth,
						out frameHeight,
						width,
						height);
			}
			else
			{
				TextureFrameInfo frameInfo;
				int frameHeight;
				int frameWidth;
				result = CopyFrameRgbaDownscaledAtTime(
						pinnedFrame.AddrOfPinnedObject(),
						frame.Length,
						out frameHeight,
						out frameWidth,
						width,
						height,
						copyResultTimestamp,
						out frameInfo);
			}
		}
		finally
		{
			pinnedFrame.Free();
		}

		// Only a result of 1 counts as success; the sizes reported are the requested ones, not the
		// source's.
		if (result != 1)
			return false;

		actualWidth = width;
		actualHeight = height;
		return true;
	}

	/// <summary>
	/// Releases native resources and incoming notification delegates.
	/// </summary>
	public void Dispose()
	{
		Timer? connectedTimer;
		lock (_syncLock)
		{
			// Set first, so timer callbacks, MarkActivity, ScheduleIdleCheck and ScheduleCapture
			// return early from now on.
			_disposed = true;
			// The idle timer is taken out under the lock and disposed only after the lock is
			// released.
			connectedTimer = _idleTimer;
			_idleTimer = null;
			SetState(EntryStatus.Idle);
			_frameRequested = false;
			_frameReady = false;
			lock (_captureLock)
			{
				_pendingFrame = null;
				_captureTimer?.Dispose();
				_captureTimer = null;
			}

			lock (_frameLock)
			{
				_latestFrame = null;
				_latestFrameWidth = 0;
				_latestFrameHeight = 0;
			}

			// Handlers are removed before the receiver is disposed, so its events stop reaching
			// this object.
			DetachReceiverEvents();
			_phaseReader?.Dispose();
			_pixelSampler?.Dispose();
			_receiver?.Dispose();
			_phaseReader = null;
			_pixelSampler = null;
			_receiver = null;
		}

		connectedTimer?.Dispose();
	}

	private void EnsureCaptureTimer()
	{
		// Created disarmed; RequestFrame and ScheduleCapture arm it.
		_captureTimer ??= new Timer(
				OnCaptureTimer,
				null,
				Timeout.Infinite,
				Timeout.Infinite);
	}

	private void OnCaptureTimer(object? state)
	{
		if (_disposed || Interlocked.Exchange(ref _captureBusy, 1)
				== 1)
		{
			return;
		}

		try
		{
			PendingFrame? job;
			lock (_captureLock)
			{
				// Only the job reference is read under the lock; the capture itself runs outside
				// _captureLock.
				job = _pendingFrame;
			}

			if (job == null)
				return;

			// A failed attempt retries after 500 ms; an attempt that ran without making the job
			// ready polls after 100 ms.
			if (TryCaptureFrame(job, out bool sawFrame) == false)
			{
				ScheduleCapture(FrameRetryDelayMilliseconds);
				return;
			}

			if (sawFrame == false)
			{
				ScheduleCapture(FramePollDelayMilliseconds);
				return;
			}

			byte[]? frameToPublish = null;
			lock (_captureLock)
			{
				// The job may have been replaced or cleared meanwhile; only the current job
				// publishes.
				if (_pendingFrame == job)
				{
					frameToPublish = job.Data();
					if (frameToPublish != null)
					{
						// Clearing the job ends the capture loop, because ScheduleCapture arms
						// nothing without a job.
						_pendingFrame = null;
						lock (_frameLock)
						{
							_latestFrame = frameToPublish;
							_latestFrameWidth = job.Width();
							_latestFrameHeight = job.Height();
						}

						_frameRequested = false;
						_frameReady = true;
					}
				}
			}

			if (frameToPublish == null)
			{
				ScheduleCapture(FrameRetryDelayMilliseconds);
				return;
			}

			// Raised after all locks are released.
			FrameReady?.Invoke(_serverKey);
		}
		finally
		{
			Interlocked.Exchange(ref _captureBusy, 0);
		}
	}

	/// <summary>
	/// Copies the reader's frame for the given time, scaled to width x height, into the RGBA
	/// buffer (pinned for the call); the reader's result is returned as it gives it.
	/// </summary>
	private static int CopyFrameFromReader(
			IPhaseLockedTextureReader reader,
			byte[] destination,
			int width,
			int height,
			long presentationTimestamp,
			out int sourceWidth,
			out int sourceHeight)
	{
		// Pinned for the single native copy and freed in finally.
		GCHandle handle = GCHandle.Alloc(destination, GCHandleType.Pinned);
		try
		{
			return reader.CopyFrameRgbaDownscaledAtTime(
					handle.AddrOfPinnedObject(),
					destination.Length,
					out sourceWidth,
					out sourceHeight,
					width,
					height,
					presentationTimestamp,
					out _);
		}
		finally
		{
			handle.Free();
		}
	}

	private bool TryCaptureFrame(
			PendingFrame job,
			out bool sawFrame)
	{
		sawFrame = false;
		// Both the probe and the full copy use this one timestamp, so they target the same frame
		// time.
		long readTime = Stopwatch.GetTimestamp();
		int result;
		byte[] rgbaFrame;
		lock (_syncLock)
		{
			// A mode change clears the job and the cache, so the attempt is dropped.
			if (ApplyMode(DefaultMode()))
				return false;
			if (EnsurePhaseReader() == false)
				return false;

			if (_phaseReader is not IPhaseLockedTextureReader phaseReader)
				return false;

			// Probe: 32 x 32 pixels into 4096 bytes.
			rgbaFrame = new byte[ProbeBufferSize];
			result = CopyFrameFromReader(
					phaseReader,
					rgbaFrame,
					ProbeSize,
					ProbeSize,
					readTime,
					out var _,
					out var _);
			if (result != 1)
			{
				return false;
			}
		}

		FrameStats analysis = AnalyzeFrame(rgbaFrame);
		// A probe without content ends the attempt, and the capture retries after 500 ms.
		if (!analysis.IsBright())
		{
			return false;
		}

		int requestedByteCount = job.Width()
				* job.Height() * 4;
		var rgbaFrameToCopy =
				new byte[requestedByteCount];

		lock (_syncLock)
		{
			if (ApplyMode(DefaultMode()))
				return false;
			if (EnsurePhaseReader() == false)
				return false;

			if (_phaseReader is not IPhaseLockedTextureReader reReadFrame)
				return false;

			result = CopyFrameFromReader(
					reReadFrame,
					rgbaFrameToCopy,
					job.Width(),
					job.Height(),
					readTime,
					out var _,
					out var _);
		}

		if (result == 1)
		{
			lock (_captureLock)
			{
				// A job replaced during the copy gets nothing; the new job is captured on its own.
				if (_pendingFrame != job)
					return false;

				// Stores the probe score.
				job.SetScore(analysis.Brightness());
				job.SetData(rgbaFrameToCopy);
				lock (_frameLock)
				{
					_latestFrame = rgbaFrameToCopy;
					_latestFrameWidth = job.Width();
					_latestFrameHeight = job.Height();
				}

				// The first successful copy marks the job ready.
				if (job.IsReady() == false)
				{
					job.SetReady(true);
					_frameRequested = false;
					_frameReady = true;
				}
			}
		}

		// True whenever the job is ready, even if this attempt's full copy failed after an earlier
		// success.
		sawFrame = job.IsReady();
		return true;
	}

	private static int CopyReceiverFrame(
			ITextureReceiver receiver,
			IntPtr destination,
			int size,
			out int frameWidth,
			out int frameHeight,
			int maxCopyWidth,
			int maxCopyHeight)
	{
		// The static lock serializes copies from every instance's receiver.
		lock (ReceiverCopyLock)
		{
			return receiver.CopyFrameRgbaDownscaled(
					destination,
					size,
					out frameWidth,
					out frameHeight,
					maxCopyWidth,
					maxCopyHeight);
		}
	}

	private void ScheduleCapture(int delayMilliseconds)
	{
		lock (_captureLock)
		{
			// Re-armed only while not disposed and a job exists; otherwise the capture loop stops.
			if (_disposed == false
					&& _pendingFrame != null
					&& _captureTimer != null)
				_captureTimer.Change(delayMilliseconds, Timeout.Infinite);
		}
	}

	/// <summary>
	/// Worked example for the 32x32 probe (1024 pixels): 20 pixels peaking at 200 and the rest
	/// black give 20 visible pixels (content), a total of 4000, an average of 4000 / 255 / 1024 ≈
	/// 0.0153, and a score of about 20.0153.
	/// </summary>
	private static FrameStats AnalyzeFrame(byte[] rgbaFrame)
	{
		int visibleColoredPixelCount = 0;
		long brightnessTotal = 0;

		// Alpha is ignored, and a trailing run of fewer than 4 bytes is skipped.
		for (int index = 0; index + 3 < rgbaFrame.Length; index += 4)
		{
			byte red = rgbaFrame[index];
			byte green = rgbaFrame[index + 1];
			byte blue = rgbaFrame[index + 2];
			// Brightness is the largest of the three channels.
			byte pixelBrightness = Math.Max(
					red,
					Math.Max(green, blue));
			brightnessTotal += pixelBrightness;
			if (pixelBrightness >= ContentThreshold)
				visibleColoredPixelCount++;
		}

		bool containsContent = visibleColoredPixelCount >= ContentThreshold;
		double averageBrightness = brightnessTotal
				/ 255.0 / Math.Max(
						1,
						rgbaFrame.Length / 4);
		// A count of pixels plus an average between 0 and 1, so the count dominates the score.
		double averageContrast = visibleColoredPixelCount
				+ averageBrightness;
		return new FrameStats(
				containsContent,
				averageContrast);
	}

	private bool EnsureSamplerSynchronized()
	{
		lock (_syncLock)
		{
			return EnsureSampler();
		}
	}

	private bool EnsureSampler()
	{
		// The caller holds _syncLock; a connected sampler is reused, and a disconnected one is
		// disposed and replaced.
		if (_pixelSampler != null)
		{
			if (_pixelSampler.IsConnected)
				return true;

			ReleaseSampler();
		}

		_pixelSampler = PixelSampler.Create();
		bool started = _pixelSampler.Start(_serverName, _senderName);
		if (!started)
		{
			_pixelSampler.Dispose();
			_pixelSampler = null;
			SetState(EntryStatus.Idle);
			return false;
		}

		// Success only means started; TryMarkReady moves Connecting to Connected.
		SetState(EntryStatus.Connecting);
		return true;
	}

	private bool EnsurePhaseReaderSynchronized()
	{
		lock (_syncLock)
		{
			return EnsurePhaseReader();
		}
	}

	private bool EnsurePhaseReader()
	{
		// An existing reader is reused without checking its connection, unlike the sampler.
		if (_phaseReader != null)
			return true;

		ApplicationController? controller = ApplicationController.GetInstance();
		bool serverInactive;
		// A missing controller or server manager counts as an inactive server.
		if (controller == null)
			serverInactive = true;
		else
			serverInactive = controller.TextureServerManager?.IsServerActive(_serverKey) != true;

		if (serverInactive)
		{
			SetState(EntryStatus.Idle);
			return false;
		}

		// The event receiver is released before the phase reader is created.
		ReleaseReceiver();
		IPhaseLockedTextureReader reader = TextureShare.CreatePhaseLockedReader();
		try
		{
			// Configured before Start with the stored rate.
			reader.ConfigurePhaseLock(
					_outputFps,
					PhaseLockAlignmentMode.InputLagSeconds,
					_phaseRatio);
			if (!reader.Start(_serverName, _senderName))
			{
				reader.Dispose();
				SetState(EntryStatus.Idle);
				return false;
			}
		}
		catch (Exception)
		{
			// An exception from configuring or starting disposes the reader and sets Idle.
			reader.Dispose();
			SetState(EntryStatus.Idle);
			return false;
		}

		_phaseReader = reader;
		SetState(EntryStatus.Connecting);
		return true;
	}

	private void ReleasePhaseReaderIfIdle()
	{
		// Kept while a capture is pending, because the capture reads through it.
		if (_phaseReader == null || HasPendingCapture())
			return;

		IPhaseLockedTextureReader reader = _phaseReader;
		_phaseReader = null;
		// Disposed on the thread pool so this call, which holds _syncLock, does not wait;
		// exceptions from Dispose are swallowed.
		ThreadPool.QueueUserWorkItem(static state =>
		{
			try
			{
				((IPhaseLockedTextureReader)state!).Dispose();
			}
			catch
			{
			}
		}, reader);
	}

	private bool EnsureReceiverSynchronized()
	{
		lock (_syncLock)
		{
			return EnsureReceiver();
		}
	}

	private bool EnsureReceiver()
	{
		// Same reuse rule as the sampler; here events are attached before Start, so early
		// notifications are not missed.
		if (_receiver != null)
		{
			if (_receiver.IsConnected)
				return true;

			ReleaseReceiver();
		}

		_receiver = TextureShare.CreateReceiver();
		AttachReceiverEvents();
		bool started = _receiver.Start(_serverName, _senderName);
		if (!started)
		{
			ReleaseReceiver();
			SetState(EntryStatus.Idle);
			return false;
		}

		SetState(EntryStatus.Connecting);
		return true;
	}

	private void AttachReceiverEvents()
	{
		if (_receiver == null || _receiverEventsAttached)
			return;

		_receiver.OnConnectionChanged += OnReceiverConnectionChanged;
		_receiver.OnFrameAvailable += OnReceiverFrameAvailable;
		_receiverEventsAttached = true;
	}

	private void DetachReceiverEvents()
	{
		if (_receiver == null || !_receiverEventsAttached)
			return;

		_receiver.OnConnectionChanged -= OnReceiverConnectionChanged;
		_receiver.OnFrameAvailable -= OnReceiverFrameAvailable;
		_receiverEventsAttached = false;
	}

	private void ReleaseSampler()
	{
		_pixelSampler?.Dispose();
		_pixelSampler = null;
	}

	private void ReleaseReceiver()
	{
		DetachReceiverEvents();
		_receiver?.Dispose();
		_receiver = null;
	}

	private void OnReceiverConnectionChanged()
	{
		// Both receiver events are forwarded with this receiver's key.
		ConnectionChanged?.Invoke(_serverKey);
	}

	private void OnReceiverFrameAvailable()
	{
		FrameReady?.Invoke(_serverKey);
	}

	/// <summary>
	/// Result of AnalyzeFrame: whether the probe has content, and its score.
	/// </summary>
	private readonly struct FrameStats
	{
		private readonly bool _isBright;
		private readonly double _brightness;
		internal FrameStats(
				bool containsContent,
				double averageContrast)
		{
			_isBright = containsContent;
			_brightness = averageContrast;
		}

		internal bool IsBright()
		{
			return this._isBright;
		}

		internal double Brightness()
		{
			return this._brightness;
		}
	}

	/// <summary>
	/// A capture job: the requested size, the copied data and score, and a ready flag set by the
	/// first successful copy.
	/// </summary>
	private sealed class PendingFrame
	{
		private readonly int _width;
		private readonly int _height;
		/// <summary>
		/// Stays at the lowest value until a copy succeeds.
		/// </summary>
		private double _score = double.MinValue;
		private byte[]? _data;
		private bool _ready;
		internal PendingFrame(int maxWidth, int maxHeight)
		{
			_width = maxWidth;
			_height = maxHeight;
		}

		internal int Width()
		{
			return this._width;
		}

		internal int Height()
		{
			return this._height;
		}

		internal byte[]? Data()
		{
			return this._data;
		}

		internal void SetData(byte[]? frame)
		{
			_data = frame;
		}

		internal double Score()
		{
			return this._score;
		}

		internal void SetScore(double averageContrast)
		{
			_score = averageContrast;
		}

		internal bool IsReady()
		{
			return this._ready;
		}

		internal void SetReady(bool value)
		{
			_ready = value;
		}
	}
}

/// <summary>
/// The base of a capture source (the texture-share receiver): the status and error messages it
/// reports, and the scale and time of the frames it hands on, which it takes as they come
/// (scale 1; no frame time of its own).
/// </summary>
public abstract class CaptureSourceBase
{
	public event Action<string>? MessageReceived;

	public event Action<string>? ErrorReceived;

	/// <summary>
	/// Raises the event only when it has handlers.
	/// </summary>
	protected void ReportMessage(string message) => MessageReceived?.Invoke(message);

	protected void ReportError(string error) => ErrorReceived?.Invoke(error);

	public virtual double GetScaleX() => 1.0;

	public virtual double GetScaleY() => 1.0;

	public virtual long GetFrameTimestamp() => 0;
}

/// <summary>
/// The state of a texture-share receiver's link to its server: Idle (no link), Connecting,
/// Connected; the registry moves a receiver whose link changed to Pending unless it is Active.
/// Nothing saves or sends the values, so they stand in plain order.
/// </summary>
public enum EntryStatus
{
	Idle,
	Connecting,
	Connected,
	Pending,
	Active
}

/// <summary>
/// How a texture-share source's frames are read on this platform: on Windows the default (Auto)
/// read, elsewhere passed through without the frame lock. The other names are those the callers
/// give the two.
/// </summary>
public enum PlatformKind
{
	Default,
	PassthroughOnlyWithoutLock,
	/// <summary>
	/// Aliases: Auto and Windows equal Default (0), and Other equals PassthroughOnlyWithoutLock
	/// (1), so comparing with Windows also matches Default and Auto.
	/// </summary>
	Auto = Default,
	Windows = Default,
	Other = PassthroughOnlyWithoutLock
}

/// <summary>
/// How a phase-locked reader aligns the frames it hands on to the output: by the input lag, the
/// one alignment Spectra's reader makes.
/// </summary>
public enum PhaseLockAlignmentMode
{
	InputLagSeconds
}

internal static class PhaseLockedTextureReaderExtensions
{
	/// <summary>
	/// The receiver's form of ConfigurePhaseLock. Spectra's reader aligns by the input lag with
	/// its default buffer and takes no phase ratio, so the ratio stays with the receiver.
	/// </summary>
	public static void ConfigurePhaseLock(this IPhaseLockedTextureReader reader, double destinationFps, PhaseLockAlignmentMode alignment, double phaseRatio)
	{
		// The one-argument call binds to the reader's own method, not back to this extension,
		// which needs four arguments.
		reader.ConfigurePhaseLock(destinationFps);
	}
}
