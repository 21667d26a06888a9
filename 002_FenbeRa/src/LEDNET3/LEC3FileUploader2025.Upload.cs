using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3
{
	public partial class LEC3FileUploader2025
	{
		/// <summary>
		/// Sends each file in numbered packets (command PacketedUpload): a PacketUpload2025 header
		/// with the 8.3 name, file size, packet index, size and checksum, then the packet's bytes.
		/// The device answers each packet with a 2-byte UploadError: NeedNewPacket asks for the
		/// next one, Ok ends the file, anything else ends the batch with an error.
		/// </summary>
		public void UploadMultipleFiles(List<(string, Stream)> items)
		{
			if (items.Count == 0) return;
			stopRequested = false;
			statusText = string.Empty;
			endStatus = false;
			endUploadStatus = LEC3Structs.UploadError.Err;
			percFinish = 0f;
			uploadCounter = 0;
			var duration = new MeasureDuration(true);

			long total = 0;
			foreach (var item in items) total += item.Item2.Length;
			long sent = 0;

			var device = new LEC3Device();
			device.SetIP(ipAddress);
			device.SetUDPTarget(port);
			device.SetCmdTimeout(confirmationWaitTimeout);
			string name = string.Empty;
			try
			{
				if (!device.EnsureConnected()) throw new Exception("failed to connect");
				foreach (var (fileName, stream) in items)
				{
					name = fileName;
					UploadFile(device, fileName, stream, ref sent, total);
					OnUploadedFile(fileName, uploadCounter);
					uploadCounter++;
				}
				endStatus = true;
			}
			catch (Exception ex)
			{
				statusText = "failed " + ipAddress + "] reason: " + ex.Message;
				OnErrorOccurred(name, uploadCounter, ex.Message);
			}
			finally
			{
				device.CloseConnection();
				uploadDurationMs = duration.MeasuredTime;
			}
		}

		private unsafe void UploadFile(LEC3Device device, string fileName, Stream stream, ref long sent, long total)
		{
			char[] packedName = LEC3Utils.PackFilename(fileName);
			long fileSize = stream.Length;
			stream.Seek(0, SeekOrigin.Begin);
			byte[] data = new byte[packetSize];
			uint packetIndex = 0;
			while (true)
			{
				if (stopRequested) throw new Exception("Stop");
				int read = stream.Read(data, 0, data.Length);

				var header = new LEC3Structs.PacketUpload2025
				{
					version = 0x100,
					checksum = LEC3Utils.CountChecksum(data, (uint)read),
					fileSize = (ulong)fileSize,
					dataSize = (ushort)read,
					packetIndex = packetIndex
				};
				for (int i = 0; i < packedName.Length; i++) header.fileName[i] = (byte)packedName[i];

				byte[] headerBytes = MarshalUtils.ConvertStructureToByte(header);
				byte[] payload = new byte[headerBytes.Length + read];
				headerBytes.CopyTo(payload, 0);
				Buffer.BlockCopy(data, 0, payload, headerBytes.Length, read);
				var sendTimer = new MeasureDuration(true);
				while (!device.WriteLEC3Cmd(LEC3Command.Commands.PacketedUpload, payload))
				{
					if (sendTimer.MeasuredTime > sendTimeout) throw new Exception("timeout");
				}

				frameTimeTracker.RememberTime();
				long now = MiscSystemUtils.CurrentTimeMs;
				bool logDue = now >= lastFpsLogTimeMs + 2000;
				LogFps();
				if (logDue) lastFpsLogTimeMs = now;

				sent += read;
				percFinish = total == 0 ? 100f : 100f * sent / total;
				OnUploadedData((int)sent, (int)total);
				statusText = fileName + " [sent byte: " + sent + "] size: " + fileSize;

				endUploadStatus = ReadStatus(device);
				if (endUploadStatus == LEC3Structs.UploadError.Ok) return;
				if (endUploadStatus != LEC3Structs.UploadError.NeedNewPacket)
					throw new Exception("Error occurred during upload: " + fileName + " upload_status: " + endUploadStatus);
				if (read == 0) throw new Exception("device asks for data past the end of the file");
				packetIndex++;
			}
		}

		private LEC3Structs.UploadError ReadStatus(LEC3Device device)
		{
			if (!device.TryRecvLEC3CmdPacket(buffer, out int size, confirmationWaitTimeout))
				throw new Exception("failed to receive upload confirm ACK");
			var packet = new LEC3Command();
			if (!packet.TryConvertFromRaw(buffer, size) || packet.CmdType != (uint)LEC3Command.Commands.PacketedUpload || packet.CmdData.Length != 2)
				throw new Exception("wrong packet received");
			return (LEC3Structs.UploadError)BitConverter.ToUInt16(packet.CmdData, 0);
		}
	}
}
