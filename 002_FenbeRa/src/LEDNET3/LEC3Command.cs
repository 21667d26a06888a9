using FenbeRa.LEDNET3.LEC3Structs;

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
		ChaChaKey = 7,
		ChaChaFrame = 8,
		ChaChaDMX = 9,
		FrameRGBW = 0xA,
		UploadAnyFile = 110,
		GetFileInfo = 111,
		DownloadFile = 112,
		PacketedUpload = 113,
		Search = 150,
		UDPConfig = 200,
		Config = 1000,
		Master = 1001,
		SpecialSettings = 1002,
		ResetDevice = 9999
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

	public byte[] ConvertToRaw()
	{
		return FenbeRa.LEDNET3.LEC3Structs.LEC3Cmd.CreateCommand(cmdType, cmdData);
	}
}
