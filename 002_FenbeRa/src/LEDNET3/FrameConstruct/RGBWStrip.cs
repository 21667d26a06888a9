/*
 * Holds one LED strip's pixel colours, with its type and index, and moves them to and from two
 * binary forms: LN2, which has a 32-byte LSTR header, and LNT, which has a short strip header.
 * Both imports read a header struct from the stream, then read exactly the pixel bytes it promises
 * and rebuild the pixels through ConvertToPixels. Both exports write the header and then the
 * pixels into one ByteArray field through AppendPixels, so a returned export is overwritten by the
 * next export on the same strip.
 */
using System.Runtime.InteropServices;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.FrameConstruct;

public class RGBWStrip
{
	private StripType.AvTypes type;

	private ushort stripIndex;

	/// <summary>
	/// Bytes per pixel written by the most recent export; AppendPixels sets it.
	/// </summary>
	private int usedNumberOfChannelsOnExport;

	private FenbeRa.Performance.ColorRGBW[] pixels = new FenbeRa.Performance.ColorRGBW[0];

	private FenbeRa.Performance.ByteArray buffer = new FenbeRa.Performance.ByteArray();

	public StripType.AvTypes Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	public ushort StripIndex
	{
		get
		{
			return stripIndex;
		}
		set
		{
			stripIndex = value;
		}
	}

	public int UsedNumberOfChannelsOnExport
	{
		get
		{
			return usedNumberOfChannelsOnExport;
		}
		set
		{
			usedNumberOfChannelsOnExport = value;
		}
	}

	public FenbeRa.Performance.ColorRGBW[] Pixels
	{
		get
		{
			return pixels;
		}
		set
		{
			pixels = value;
		}
	}

	/// <summary>
	/// Gives the copy its own new pixel array and its own new buffer, filled from this strip's
	/// pixels and buffer bytes, so the two strips don't share arrays.
	/// </summary>
	public RGBWStrip Clone()
	{
		RGBWStrip copy = new RGBWStrip();
		copy.pixels = new FenbeRa.Performance.ColorRGBW[pixels.Length];
		for (int i = 0; i < pixels.Length; i++)
		{
			copy.pixels[i] = pixels[i];
		}
		copy.buffer = new FenbeRa.Performance.ByteArray(buffer.ToArray(), 0);
		return copy;
	}

	/// <summary>
	/// Expects the stream to be positioned at the start of an LSTR header. Throws when the
	/// identifier doesn't match, when dataSize is not 3 or 4 bytes per pixel, or when fewer than
	/// dataSize bytes can be read. For example, 10 pixels accept only a dataSize of 30 or 40.
	/// </summary>
	public void ImportFromLN2(Stream s)
	{
		if (!MarshalFileUtils.ReadStructFromStream<LSTRHeader>(s, out var header) || !header.IsHeaderOk)
		{
			throw new Exception("Not a valid file");
		}
		Type = (StripType.AvTypes)header.stripType;
		StripIndex = header.stripIndex;
		if (header.dataSize != (long)(ulong)(header.pixelCount * 3) && header.dataSize != (long)(ulong)(header.pixelCount * 4))
		{
			throw new Exception("Current implementation supports only RGB or RGBW");
		}
		byte[] data = new byte[(int)header.dataSize];
		long start = s.Position;
		if (s.Read(data, 0, (int)header.dataSize) != header.dataSize)
		{
			throw new Exception("Cannot read");
		}
		if (s.Position - start != header.dataSize)
		{
			throw new Exception("Read failed");
		}
		pixels = ConvertToPixels(data, header.pixelCount);
	}

	/// <summary>
	/// Unlike LN2, the byte count is not stored in the header: it is the strip type's bytes per
	/// colour times the LED count.
	/// </summary>
	public void ImportFromLNT(Stream s)
	{
		if (!MarshalFileUtils.ReadStructFromStream<FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs.StripHeader>(s, out var header))
		{
			throw new Exception("Invalid File");
		}
		Type = (StripType.AvTypes)header.stripType;
		StripIndex = header.stripIndex;
		int byteCount = StripType.GetBytesPerColor(Type) * header.numberOfLEDs;
		byte[] data = new byte[byteCount];
		if (s.Read(data, 0, byteCount) != byteCount)
		{
			throw new Exception("Invalid File");
		}
		pixels = ConvertToPixels(data, header.numberOfLEDs);
	}

	/// <summary>
	/// LN2 form: the 32-byte LSTR header, then the pixels with as many bytes each as the strip
	/// type has colours (R, G, B and W for four-colour types). Null when the strip has no pixel
	/// array. The returned buffer is reused by the next export.
	/// </summary>
	public ByteArray ExportToLN2()
	{
		if (pixels == null)
		{
			return null;
		}
		int channels = StripType.GetBytesPerColor(Type);
		LSTRHeader header = default;
		header.Init((uint)(pixels.Length * channels), StripIndex, Type, (ushort)pixels.Length);
		buffer.Clear();
		buffer.Append(MarshalUtils.ConvertStructureToByte(header));
		AppendPixels(channels);
		return buffer;
	}

	/// <summary>
	/// LNT form: the 6-byte strip header (type, index, LED count), then the pixels as in
	/// ExportToLN2.
	/// </summary>
	public ByteArray ExportToLNT()
	{
		if (pixels == null)
		{
			return null;
		}
		int channels = StripType.GetBytesPerColor(Type);
		FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs.StripHeader header = default;
		header.stripType = (ushort)Type;
		header.stripIndex = StripIndex;
		header.numberOfLEDs = (ushort)pixels.Length;
		buffer.Clear();
		buffer.Append(MarshalUtils.ConvertStructureToByte(header));
		AppendPixels(channels);
		return buffer;
	}

	/// <summary>
	/// Packs R, G and B for each pixel, plus W only when channels is 4, with no padding between
	/// pixels; 5 pixels at 4 channels give 20 bytes.
	/// </summary>
	private void AppendPixels(int channels)
	{
		usedNumberOfChannelsOnExport = channels;
		byte[] data = new byte[pixels.Length * channels];
		for (int i = 0; i < pixels.Length; i++)
		{
			int offset = i * channels;
			data[offset] = pixels[i].R;
			data[offset + 1] = pixels[i].G;
			data[offset + 2] = pixels[i].B;
			if (channels == 4)
			{
				data[offset + 3] = pixels[i].W;
			}
		}
		buffer.Append(data);
	}

	/// <summary>
	/// Chooses the layout by length alone: data of exactly pixelCount*4 bytes is read as RGBW, and
	/// anything else as RGB. For 2 pixels, 8 bytes give pixels at offsets 0 and 4, while 6 bytes
	/// give offsets 0 and 3 and use the three-value constructor.
	/// </summary>
	private static FenbeRa.Performance.ColorRGBW[] ConvertToPixels(byte[] data, int pixelCount)
	{
		bool isRgbw = data.Length == pixelCount * 4;
		FenbeRa.Performance.ColorRGBW[] result = new FenbeRa.Performance.ColorRGBW[pixelCount];
		for (int i = 0; i < pixelCount; i++)
		{
			if (isRgbw)
			{
				int offset = i * 4;
				result[i] = new FenbeRa.Performance.ColorRGBW(data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
				continue;
			}
			int offsetRgb = i * 3;
			result[i] = new FenbeRa.Performance.ColorRGBW(data[offsetRgb], data[offsetRgb + 1], data[offsetRgb + 2]);
		}
		return result;
	}

	/// <summary>
	/// Pack = 1 removes padding, so the fields add up to 4+2+4+2+2+2+16 = 32 bytes, the header size
	/// of the LN2 form.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct LSTRHeader
	{
		public const uint LSTRHeaderIdentifier = 1381258060u;

		public const int ReservedSize = 16;

		public uint header;

		public ushort stripIndex;

		public uint dataSize;

		public ushort stripType;

		public ushort pixelCount;

		public ushort hwBrightness;

		public fixed byte reserved[ReservedSize];

		public bool IsHeaderOk => header == LSTRHeaderIdentifier;

		/// <summary>
		/// Sets every field except hwBrightness and zeroes the reserved bytes. hwBrightness keeps
		/// its previous value, which is zero when the struct starts as default, as in ExportToLN2.
		/// </summary>
		public void Init(uint dataSize, ushort stripIndex, StripType.AvTypes stripType, ushort pixelCount)
		{
			header = LSTRHeaderIdentifier;
			this.stripIndex = stripIndex;
			this.dataSize = dataSize;
			this.stripType = (ushort)stripType;
			this.pixelCount = pixelCount;
			for (int i = 0; i < ReservedSize; i++)
			{
				reserved[i] = 0;
			}
		}
	}
}
