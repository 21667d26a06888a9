/*
 * Builds an encrypted file from raw data. First comes a header with the raw size, checksum and
 * compressed size, then the compressed bytes. The whole block is encrypted with the key's
 * CryptOverRSA and written after a file header that carries the key's serial number and the
 * checksum and length of the encrypted bytes.
 */
using System.IO;
using FenbeRa.LEDNET3.LEC3Keys;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

public class LEC3CustomFileEncryptor
{
	/// <summary>
	/// Returns false and logs an error when the key is null or encryption returns null; File.Create
	/// replaces any existing file of that name.
	/// </summary>
	public static bool GenerateCustomEncryptedFile(string filename, LEC3Key key, byte[] originalData)
	{
		if (key == null)
		{
			EZLogger.Error("Key is null. Unable to continue");
			return false;
		}
		DataReadyToCrypt cryptHeader = default(DataReadyToCrypt);
		byte[] data = originalData;
		cryptHeader.rawSize = (uint)data.Length;
		cryptHeader.checksum = LEC3Utils.CountChecksum(data);
		byte[] compressed = LEC3Utils.CompressFrame(data);
		cryptHeader.comressedSize = (uint)compressed.Length;
		byte[] buffer = MarshalUtils.ConvertStructureToByte(cryptHeader);
		byte[] payload = new byte[buffer.Length + compressed.Length];
		buffer.CopyTo(payload, 0);
		compressed.CopyTo(payload, buffer.Length);
		byte[] encrypted = key.CryptOverRSA(payload);
		if (encrypted == null)
		{
			EZLogger.Error("Cannot encrypt data");
			return false;
		}
		using (BinaryWriter binaryWriter = new BinaryWriter(File.Create(filename)))
		{
			LEC3PixelCountSet.LEC3SpecialSettingsFileHeader fileHeader = default(LEC3PixelCountSet.LEC3SpecialSettingsFileHeader);
			// The checksum and length here cover the encrypted bytes, not the original data.
			fileHeader.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(encrypted, (uint)encrypted.Length), (uint)encrypted.Length);
			binaryWriter.Write(MarshalUtils.ConvertStructureToByte(fileHeader));
			binaryWriter.Write(encrypted);
		}
		return true;
	}
}
