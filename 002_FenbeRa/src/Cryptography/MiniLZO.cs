using FenbeRa;

namespace FenbeRa.Cryptography;

/// <summary>
/// LZO1X compression, the format the controllers' firmware unpacks: literal runs and back
/// references (M2 up to 0x800 back, M3 up to 0x4000, M4 up to 0xBFFF), ended by 0x11 0x00 0x00.
/// </summary>
public static class MiniLZO
{
	private const int M2MaxLen = 8;
	private const int M2MaxOffset = 0x0800;
	private const int M3MaxOffset = 0x4000;
	private const int M4MaxOffset = 0xBFFF;
	private const int M4MaxLen = 9;
	private const int M3MaxLen = 33;
	private const int DictBits = 14;

	/// <summary>
	/// Largest output Compress can give for a given input length.
	/// </summary>
	public static int MaxCompressedSize(int srcLength)
	{
		return srcLength + srcLength / 16 + 64 + 3;
	}

	public static void Compress(byte[] src, out byte[] dst)
	{
		byte[] buffer = new byte[MaxCompressedSize(src.Length)];
		int len = Compress(src, src.Length, buffer, new int[1 << DictBits]);
		dst = new byte[len];
		Buffer.BlockCopy(buffer, 0, dst, 0, len);
	}

	/// <summary>
	/// Compresses srcLength bytes of src into dst, which must hold MaxCompressedSize(srcLength)
	/// bytes; dict is a work table of 2^14 entries. Returns the number of bytes written.
	/// </summary>
	public static int Compress(byte[] src, int srcLength, byte[] dst, int[] dict)
	{
		Array.Clear(dict, 0, dict.Length);
		int op = 0;
		int ip = 0;
		int ii = 0;
		while (ip + 3 < srcLength)
		{
			int key = ((src[ip] | src[ip + 1] << 8 | src[ip + 2] << 16) * 0x1824429D) >>> (32 - DictBits);
			int candidate = dict[key] - 1;
			dict[key] = ip + 1;
			int mOff = ip - candidate;
			if (candidate < 0 || mOff > M4MaxOffset || src[candidate] != src[ip] || src[candidate + 1] != src[ip + 1] || src[candidate + 2] != src[ip + 2])
			{
				ip++;
				continue;
			}
			op = StoreLiterals(src, ii, ip - ii, dst, op);
			int mLen = 3;
			while (ip + mLen < srcLength && src[candidate + mLen] == src[ip + mLen])
			{
				mLen++;
			}
			op = StoreMatch(dst, op, mLen, mOff);
			ip += mLen;
			ii = ip;
		}
		op = StoreLiterals(src, ii, srcLength - ii, dst, op);
		dst[op++] = 0x11;
		dst[op++] = 0;
		dst[op++] = 0;
		return op;
	}

	private static int StoreLiterals(byte[] src, int from, int t, byte[] dst, int op)
	{
		if (t == 0)
		{
			return op;
		}
		if (op == 0 && t <= 238)
		{
			dst[op++] = (byte)(17 + t);
		}
		else if (t <= 3)
		{
			// Up to three literals after a match ride in the low two bits of its offset byte.
			dst[op - 2] |= (byte)t;
		}
		else if (t <= 18)
		{
			dst[op++] = (byte)(t - 3);
		}
		else
		{
			int tt = t - 18;
			dst[op++] = 0;
			while (tt > 255)
			{
				tt -= 255;
				dst[op++] = 0;
			}
			dst[op++] = (byte)tt;
		}
		Buffer.BlockCopy(src, from, dst, op, t);
		return op + t;
	}

	private static int StoreMatch(byte[] dst, int op, int mLen, int mOff)
	{
		if (mLen <= M2MaxLen && mOff <= M2MaxOffset)
		{
			mOff -= 1;
			dst[op++] = (byte)(((mLen - 1) << 5) | ((mOff & 7) << 2));
			dst[op++] = (byte)(mOff >> 3);
			return op;
		}
		if (mOff <= M3MaxOffset)
		{
			mOff -= 1;
			op = StoreLength(dst, op, 32, mLen, M3MaxLen, 31);
		}
		else
		{
			mOff -= M3MaxOffset;
			op = StoreLength(dst, op, 16 | ((mOff >> 11) & 8), mLen, M4MaxLen, 7);
		}
		dst[op++] = (byte)(mOff << 2);
		dst[op++] = (byte)(mOff >> 6);
		return op;
	}

	private static int StoreLength(byte[] dst, int op, int code, int mLen, int maxShort, int mask)
	{
		if (mLen <= maxShort)
		{
			dst[op++] = (byte)(code | (mLen - 2));
			return op;
		}
		mLen -= maxShort;
		dst[op++] = (byte)code;
		while (mLen > 255)
		{
			mLen -= 255;
			dst[op++] = 0;
		}
		dst[op++] = (byte)mLen;
		return op;
	}

	/// <summary>
	/// Unpacks an LZO1X stream into dst and returns the number of bytes written; throws
	/// InvalidDataException when the stream is damaged or dst is too small.
	/// </summary>
	public static int Decompress(byte[] src, byte[] dst)
	{
		return Decompress(src, src.Length, dst);
	}

	public static int Decompress(byte[] src, int srcLength, byte[] dst)
	{
		const int Loop = 0, AfterLiterals = 1, Match = 2, MatchDone = 3;
		int ip = 0;
		int op = 0;
		int t = 0;
		int state = Loop;
		try
		{
			if (src[0] > 17)
			{
				t = src[ip++] - 17;
				op = CopyLiterals(src, ref ip, dst, op, t);
				if (t < 4)
				{
					t = src[ip++];
					state = Match;
				}
				else
				{
					state = AfterLiterals;
				}
			}
			while (ip <= srcLength)
			{
				switch (state)
				{
					case Loop:
						t = src[ip++];
						if (t >= 16)
						{
							state = Match;
							break;
						}
						if (t == 0)
						{
							t = 15 + ReadRunLength(src, ref ip);
						}
						op = CopyLiterals(src, ref ip, dst, op, t + 3);
						state = AfterLiterals;
						break;
					case AfterLiterals:
						t = src[ip++];
						if (t >= 16)
						{
							state = Match;
							break;
						}
						// A code below 16 right after a literal run is a 3-byte match 0x801 or
						// more back.
						op = CopyMatch(dst, op, op - (1 + M2MaxOffset) - (t >> 2) - (src[ip++] << 2), 3);
						state = MatchDone;
						break;
					case Match:
						if (t >= 64)
						{
							op = CopyMatch(dst, op, op - 1 - ((t >> 2) & 7) - (src[ip++] << 3), (t >> 5) + 1);
						}
						else if (t >= 32)
						{
							t &= 31;
							if (t == 0)
							{
								t = 31 + ReadRunLength(src, ref ip);
							}
							int mPos = op - 1 - ((src[ip] | src[ip + 1] << 8) >> 2);
							ip += 2;
							op = CopyMatch(dst, op, mPos, t + 2);
						}
						else if (t >= 16)
						{
							int mPos = op - ((t & 8) << 11);
							t &= 7;
							if (t == 0)
							{
								t = 7 + ReadRunLength(src, ref ip);
							}
							mPos -= (src[ip] | src[ip + 1] << 8) >> 2;
							ip += 2;
							if (mPos == op)
							{
								return op;
							}
							op = CopyMatch(dst, op, mPos - M3MaxOffset, t + 2);
						}
						else
						{
							op = CopyMatch(dst, op, op - 1 - (t >> 2) - (src[ip++] << 2), 2);
						}
						state = MatchDone;
						break;
					default:
						t = src[ip - 2] & 3;
						if (t == 0)
						{
							state = Loop;
							break;
						}
						op = CopyLiterals(src, ref ip, dst, op, t);
						t = src[ip++];
						state = Match;
						break;
				}
			}
		}
		catch (IndexOutOfRangeException)
		{
		}
		catch (ArgumentException)
		{
		}
		throw new InvalidDataException("LZO data is damaged or the output buffer is too small");
	}

	private static int ReadRunLength(byte[] src, ref int ip)
	{
		int t = 0;
		while (src[ip] == 0)
		{
			t += 255;
			ip++;
		}
		return t + src[ip++];
	}

	private static int CopyLiterals(byte[] src, ref int ip, byte[] dst, int op, int count)
	{
		Buffer.BlockCopy(src, ip, dst, op, count);
		ip += count;
		return op + count;
	}

	private static int CopyMatch(byte[] dst, int op, int mPos, int count)
	{
		if (mPos < 0)
		{
			throw new InvalidDataException("LZO match points before the start of the output");
		}
		// Byte by byte, because an overlapping match repeats the bytes it has just written.
		for (int i = 0; i < count; i++)
		{
			dst[op + i] = dst[mPos + i];
		}
		return op + count;
	}
}
