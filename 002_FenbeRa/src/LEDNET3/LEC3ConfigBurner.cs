/*
 * Writes a bootloader configuration to a device that doesn't yet report a serial number, then
 * waits for the device to accept it. The properties must be set first; TryToBurnConfig checks
 * them, builds the command data from the key database entry for LSSSerial, sends it as a Config
 * command and polls for the reply.
 */
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

public class LEC3ConfigBurner
{
	private int lssSerial;

	private DateTime burnProductionDate;

	private byte[] macAddress;

	private byte[] hwVer;

	private LEC3Structs.BLConfig3.ProductType productType;

	private string lastErr = string.Empty;

	public string LastErr => lastErr;

	public int LSSSerial
	{
		get
		{
			return lssSerial;
		}
		set
		{
			lssSerial = value;
		}
	}

	public DateTime BurnProductionDate
	{
		get
		{
			return burnProductionDate;
		}
		set
		{
			burnProductionDate = value;
		}
	}

	public byte[] MacAddress
	{
		get
		{
			return macAddress;
		}
		set
		{
			macAddress = value;
		}
	}

	public byte[] HwVer
	{
		get
		{
			return hwVer;
		}
		set
		{
			hwVer = value;
		}
	}

	public LEC3Structs.BLConfig3.ProductType ProductType
	{
		get
		{
			return productType;
		}
		set
		{
			productType = value;
		}
	}

	/// <summary>
	/// Throws on bad parameters, on a connection not made within 10 s, or on a failed send. Returns
	/// false with LastErr set when the device already has a serial number. Otherwise returns true
	/// only if a Config reply whose first data byte is 0 arrives within 10 s while the device stays
	/// connected.
	/// </summary>
	public bool TryToBurnConfig(LEC3Device ld, LEC3KeyDatabase keyDatabase)
	{
		if (keyDatabase.KeyDatabase.Length <= LSSSerial)
		{
			throw new Exception("Provided key database does not contains key for serial: " + LSSSerial);
		}
		ValidateParameters();
		if (!ld.WaitForConnection(10000L))
		{
			throw new Exception("Unable to open connection to device.");
		}
		if (ld.Config.Value.blConfig.SerialNumber > 0)
		{
			lastErr = "Another controller is connected. IP address: " + ld.TcpSocket.ConnectedIPAddress.ToString() + ". Serial number: " + ld.Config.Value.blConfig.SerialNumber + "! 原喙できない。";
			return false;
		}
		byte[] blConfigCommandData = keyDatabase.KeyDatabase[LSSSerial - 1].GetBlConfigCommandData(ProductType, MacAddress, HwVer, EncodeDate(BurnProductionDate));
		if (!ld.SendCommand(LEC3Command.Commands.Config, blConfigCommandData, false))
		{
			throw new Exception("Unable to write to device");
		}
		long deadline = MiscSystemUtils.CurrentTimeMs + 10000;
		bool result = false;
		while (!result && deadline > MiscSystemUtils.CurrentTimeMs)
		{
			// The lock on the device surrounds the connection check and the reply lookup; the 10
			// ms sleep happens outside it.
			lock (ld)
			{
				if (!ld.IsConnected())
				{
					break;
				}
				LEC3Command receivedCommand = ld.GetReceivedCommand(LEC3Command.Commands.Config);
				if (receivedCommand != null && receivedCommand.CmdData.Length != 0 && receivedCommand.CmdData[0] == 0)
				{
					result = true;
					break;
				}
			}
			Thread.Sleep(10);
		}
		return result;
	}

	/// <summary>
	/// Requires a product type other than None, a 6-byte MAC address and a 2-byte hardware version.
	/// </summary>
	private void ValidateParameters()
	{
		if (ProductType == LEC3Structs.BLConfig3.ProductType.None)
		{
			throw new Exception("Product type must be defined");
		}
		if (MacAddress.Length != 6)
		{
			throw new Exception("Specified bad MAC address: " + BitConverter.ToString(MacAddress));
		}
		if (HwVer.Length != 2)
		{
			throw new Exception("Specified bad hw version: " + BitConverter.ToString(HwVer));
		}
	}

	/// <summary>
	/// Only the last two digits of the year are kept, so the first byte holds them and the second
	/// byte is zero; month and day follow.
	/// </summary>
	private static byte[] EncodeDate(DateTime date)
	{
		int year = date.Year % 100;
		return new byte[4]
		{
			(byte)year,
			(byte)(year >> 8),
			(byte)date.Month,
			(byte)date.Day
		};
	}
}
