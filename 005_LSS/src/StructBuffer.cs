/*
 * Wraps a ByteArray whose leading bytes hold a packed PacketHeader. GetHeader marshals those bytes
 * back into the struct from offset 0. ClearBuffer zeroes everything after the header and keeps the
 * header.
 */
using System.Runtime.InteropServices;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using PacketHeader = StructBuffer.PacketHeader;

internal sealed class StructBuffer
{
	/// <summary>
	/// Pack = 1 leaves no padding, so the header is 8+2+2+1+1+2+2 = 18 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PacketHeader
	{
		public ulong Magic;

		public ushort Prefix;

		public ushort Size;

		public byte Major;

		public byte Minor;

		public ushort Identifier;

		public ushort Port;

		public void Initialize(byte major, byte minor, ushort identifier, ushort port)
		{
			Magic = 32762483742896705uL;
			Prefix = 20480;
			// Size and Port are stored byte-swapped, big-endian on a little-endian host.
			Size = SwapBytes(14);
			Major = major;
			Minor = minor;
			Identifier = identifier;
			Port = SwapBytes(port);
		}

		private static ushort SwapBytes(ushort value)
		{
			// Swaps the two bytes, e.g. 0x1234 becomes 0x3412 and 14 (0x000E) becomes 0x0E00.
			return (ushort)(((value & 0xFF) << 8) | ((value & 0xFF00) >> 8));
		}
	}

	private ByteArray buffer = new ByteArray();

	public ByteArray GetBuffer()
	{
		return buffer;
	}

	public void SetBuffer(ByteArray value)
	{
		buffer = value;
	}

	public PacketHeader GetHeader()
	{
		return (PacketHeader)MarshalUtils.ConvertByteToStruct(buffer.Array, 0, typeof(PacketHeader));
	}

	public void ClearBuffer()
	{
		// Starts past the header; an array no longer than the header is left unchanged.
		for (int i = GetHeaderSize(); i < buffer.Array.Length; i++)
		{
			buffer.Array[i] = 0;
		}
	}

	public int GetHeaderSize()
	{
		return Marshal.SizeOf(typeof(PacketHeader));
	}
}
