using System.Security.Cryptography;
using FenbeRa.Cryptography;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

public class LEC3Crypter
{
	private uint counter;

	private bool useCrypt = true;

	private byte[] key = new byte[32];

	private byte[] nonce = new byte[12];

	private MiniLZO2 compressor = new MiniLZO2();

	private ByteArray workBuffer = new ByteArray();

	private ByteArray outputBuffer = new ByteArray();

	public bool UseCrypt
	{
		get
		{
			return useCrypt;
		}
		set
		{
			useCrypt = value;
		}
	}

	public byte[] Key => key;

	public byte[] Nonce => nonce;

	public uint Counter => counter;

	/// <summary>
	/// Gives a fresh random key and nonce, and a starting counter in the range 0 to int.MaxValue -
	/// 1.
	/// </summary>
	public void Init()
	{
		RandomNumberGenerator.Fill(nonce);
		RandomNumberGenerator.Fill(key);
		counter = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);
	}

	public ByteArray Compress(byte[] data)
	{
		return compressor.Compress(data);
	}

	/// <summary>
	/// Packs data as the device unpacks it: a 32-byte CRPT header (checksum and size of the raw
	/// data, compressed and crypted sizes, flags), then the LZO-compressed data, ChaCha20-encrypted
	/// when UseCrypt is on. The returned buffer is reused by the next call.
	/// </summary>
	public ByteArray CreateCRPTCmd(byte[] data)
	{
		ByteArray payload = Compress(data);
		int compressedSize = payload.UsedLength;
		LEC3Structs.CryptedDataHeader.DataProperties properties = LEC3Structs.CryptedDataHeader.DataProperties.Compressed;
		if (useCrypt)
		{
			EncryptFast(payload, workBuffer);
			payload = workBuffer;
			properties |= LEC3Structs.CryptedDataHeader.DataProperties.Crypted;
		}
		LEC3Structs.CryptedDataHeader header = default;
		header.Init(LEC3Utils.CountChecksum(data), useCrypt ? (uint)payload.UsedLength : 0u, (uint)compressedSize, (uint)data.Length, properties);
		outputBuffer.Clear();
		outputBuffer.Append(MarshalUtils.ConvertStructureToByte(header));
		outputBuffer.Append(payload);
		return outputBuffer;
	}

	public void EncryptFast(ByteArray src, ByteArray dst)
	{
		// A new cipher is built from the same key, nonce and counter on every call, and the
		// counter never changes here, so each frame uses the same keystream.
		ChaCha20Cipher chaCha20Cipher = new ChaCha20Cipher(key, nonce, counter);
		if (dst.MaxLength < src.UsedLength)
		{
			// Grows dst only when it is too small, so its buffer can be reused between frames.
			dst.IncreaseMaxSize(src.UsedLength);
		}
		dst.Clear();
		chaCha20Cipher.EncryptBytes(dst.Array, src.Array, src.UsedLength);
		dst.UsedLength = src.UsedLength;
	}
}
