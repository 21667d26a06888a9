/*
 * Holds the settings and status of an uploader aimed at one IP address and port: packet size, send
 * and confirmation timeouts, progress percentage, end status and duration, all exposed as plain
 * get/set properties with no checks. Progress, per-file completion and errors reach listeners
 * through three events, each raised by a private helper. Stop only raises a flag and returns at
 * once, and LogFps writes the frame tracker's FPS to Trace no sooner than 2000 after the last
 * logged time.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace FenbeRa.LEDNET3
{	
	public partial class LEC3FileUploader2025 : ILEC3FileUploader
	{
		string statusText;

		bool endStatus;

		LEC3Structs.UploadError endUploadStatus;

		long uploadDurationMs;

		float percFinish;

		public event Action<int, int> UploadedDataEvent;

		public event Action<string, int> UploadedFileEvent;

		public event Action<string, int, string> ErrorOccurredEvent;

		int uploadCounter;

		long lastFpsLogTimeMs;

		bool stopRequested;

		IPAddress ipAddress;

		/// <summary>
		/// The packet size and the send buffer both start at 4096; the PacketSize setter changes
		/// only the size field.
		/// </summary>
		int packetSize = 4096;

		byte[] buffer = new byte[4096];

		Performance.FrameTrackers.FrameTimeTracker frameTimeTracker = new();

		/// <summary>
		/// The constructor overwrites this default with its own port argument, whose default is the
		/// same 9764.
		/// </summary>
		int port = 9764;

		/// <summary>
		/// Both timeouts start at 2000 and can be changed through their properties.
		/// </summary>
		long sendTimeout = 2000L;

		long confirmationWaitTimeout = 2000L;

		public int PacketSize
		{
			get
			{
				return packetSize;
			}
			set
			{
				packetSize = value;
			}
		}

		public long ConfirmationWaitTimeout
		{
			get
			{
				return confirmationWaitTimeout;
			}
			set
			{
				confirmationWaitTimeout = value;
			}
		}

		public string StatusText
		{
			get
			{
				return statusText;
			}
			set
			{
				statusText = value;
			}
		}

		public bool EndStatus
		{
			get
			{
				return endStatus;
			}
			set
			{
				endStatus = value;
			}
		}

		public IPAddress IP
		{
			get
			{
				return ipAddress;
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
		}

		public LEC3Structs.UploadError EndUploadStatus
		{
			get
			{
				return endUploadStatus;
			}
			set
			{
				endUploadStatus = value;
			}
		}

		public long UploadDurationMs
		{
			get
			{
				return uploadDurationMs;
			}
			set
			{
				uploadDurationMs = value;
			}
		}

		public long SendTimeout
		{
			get
			{
				return sendTimeout;
			}
			set
			{
				sendTimeout = value;
			}
		}

		public float PercFinish
		{
			get
			{
				return percFinish;
			}
			set
			{
				percFinish = value;
			}
		}

		public LEC3FileUploader2025(IPAddress ip, int port = 9764)
		{
			ipAddress = ip;
			this.port = port;
		}

		/// <summary>
		/// Sets the flag without waiting for any upload to finish.
		/// </summary>
		public void Stop()
		{
			stopRequested = true;
		}

		/// <summary>
		/// The null-conditional invoke makes raising an event with no subscribers a no-op; the
		/// other two helpers work the same way.
		/// </summary>
		private void OnUploadedData(int sent, int total)
		{
			this.UploadedDataEvent?.Invoke(sent, total);
		}

		private void OnUploadedFile(string fileName, int index)
		{
			this.UploadedFileEvent?.Invoke(fileName, index);
		}

		private void OnErrorOccurred(string fileName, int index, string message)
		{
			this.ErrorOccurredEvent?.Invoke(fileName, index, message);
		}

		/// <summary>
		/// Throttle: with lastFpsLogTimeMs at 10000, a call at 11999 returns early and a call at
		/// 12000 writes the trace line.
		/// </summary>
		private void LogFps()
		{
			if (SystemUtils.MiscSystemUtils.CurrentTimeMs < lastFpsLogTimeMs + 2000)
			{
				return;
			}
			Trace.WriteLine($"{"\u200b".dje_zXRHBEJBK()}{frameTimeTracker.GetFPS()}");
		}
	}
}
