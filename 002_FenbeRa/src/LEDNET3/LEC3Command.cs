using static FenbeRa.LEDNET3.LEC3Structs;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

/// <summary>
/// Pairs a command code with its payload; ConvertToRaw builds the bytes that are sent.
/// </summary>
public class LEC3Command
{
	public enum Commands
	{
		None = 0,
		Info = 1,
		Frame = 2,
		DMX = 3,
		CryptedAESFrame = 4,
		CryptedDMX = 5,
		AESKey = 6,
		/// <summary>
		/// The device answers the AES key command (6) under the same number; the AES session
		/// waits for that answer under this name.
		/// </summary>
		SocketInit = AESKey,
		ChaChaKey = 7,
		ChaChaFrame = 8,
		ChaChaDMX = 9,
		FrameRGBW = 0xA,
		/// <summary>
		/// The network connection's name for Frame (the image data of one frame).
		/// </summary>
		CMD_IMAGE_DATA = Frame,
		/// <summary>
		/// A single colour for all LEDs and the dimmer of a slave controller: no caller sends
		/// either, and nothing fixes their numbers; they follow FrameRGBW.
		/// </summary>
		CMD_SINGLE_COLOR_SET = 0xB,
		CMD_SLAVE_DIMMER = 0xC,
		UploadAnyFile = 110,
		/// <summary>
		/// The uploader's name for UploadAnyFile; the device answers under the same number.
		/// </summary>
		UploadFile = UploadAnyFile,
		GetFileInfo = 111,
		DownloadFile = 112,
		/// <summary>
		/// The device answers DownloadFile under the same number, as it answers every command.
		/// </summary>
		DownloadFileConfirm = DownloadFile,
		PacketedUpload = 113,
		Search = 150,
		UDPConfig = 200,
		Config = 1000,
		Master = 1001,
		SpecialSettings = 1002,
		ResetDevice = 9999,
		/// <summary>
		/// Not a device command: bytes LEC3Device writes to the socket as they are.
		/// </summary>
		Raw = -1
	}

	private byte[] cmdData;

	/// <summary>
	/// Starts at uint.MaxValue, which matches none of the Commands values, until Init sets a real
	/// command.
	/// </summary>
	private uint cmdType = 4294967295u;

	public uint CmdType
	{
		get
		{
			return cmdType;
		}
		set
		{
			cmdType = value;
		}
	}

	public byte[] CmdData
	{
		get
		{
			return cmdData;
		}
		set
		{
			cmdData = value;
		}
	}

	public void Init(uint cmd, byte[] data)
	{
		cmdType = cmd;
		cmdData = data;
	}

	/// <summary>
	/// Reads a command back from the first length bytes of raw, as ConvertToRaw writes it. False
	/// when the header is not "LEDN" or the bytes don't hold the data size it names.
	/// </summary>
	public bool TryConvertFromRaw(byte[] raw, int length)
	{
		int headerSize = Marshal.SizeOf(typeof(LEC3Cmd));
		if (raw == null || length < headerSize || length > raw.Length)
		{
			return false;
		}
		LEC3Cmd header = (LEC3Cmd)MarshalUtils.ConvertByteToStruct(raw, 0, typeof(LEC3Cmd));
		if (!header.HeaderIsCorrect || header.dataSize > length - headerSize)
		{
			return false;
		}
		byte[] data = new byte[header.dataSize];
		Buffer.BlockCopy(raw, headerSize, data, 0, data.Length);
		Init(header.cmd, data);
		return true;
	}

	public byte[] ConvertToRaw()
	{
		return FenbeRa.LEDNET3.LEC3Structs.LEC3Cmd.CreateCommand(cmdType, cmdData);
	}
}
