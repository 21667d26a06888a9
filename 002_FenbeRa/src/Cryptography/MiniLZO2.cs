using FenbeRa.Performance;

namespace FenbeRa.Cryptography;

/// <summary>
/// MiniLZO with its work table and output buffer kept between calls, for compressing one frame
/// after another without new allocations. The returned ByteArray is reused by the next call.
/// </summary>
public class MiniLZO2
{
	private readonly int[] dict = new int[1 << 14];

	private readonly ByteArray output = new ByteArray();

	public ByteArray Compress(byte[] data)
	{
		return Compress(data, data.Length);
	}

	public ByteArray Compress(byte[] data, int length)
	{
		int maxSize = MiniLZO.MaxCompressedSize(length);
		if (output.MaxLength < maxSize)
		{
			output.IncreaseMaxSize(maxSize);
		}
		output.UsedLength = MiniLZO.Compress(data, length, output.Array, dict);
		return output;
	}
}
