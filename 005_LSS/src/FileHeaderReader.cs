/*
 * Reads a fixed 44-byte header from the start of a file into a FileHeader, field by field in
 * declaration order. The header holds six 32-bit and four 16-bit integers plus three
 * four-character ASCII signatures. The only false result is a missing file; open and read failures
 * surface as exceptions.
 */
global using HeaderReader = FileHeaderReader;
global using WaveFileInfo = FileHeaderReader.FileHeader;
using System;
using System.IO;
using System.Text;

#nullable disable warnings

public sealed class FileHeaderReader
{
	/// <summary>
	/// Reads the header at the start of the file at path.
	/// </summary>
	public static bool TryReadHeader(out FileHeader header, string path)
	{
		// The out value is set first so the missing-file path still returns a zeroed header.
		header = default(FileHeader);

		if (!File.Exists(path))
			return false;

		using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			// One eight-byte buffer is reused, and each read fills only its first two or four
			// bytes.
			byte[] buffer = new byte[8];

			stream.Read(buffer, 0, 4);
			// BitConverter decodes in the platform's byte order.
			header.FirstUInt32 = BitConverter.ToUInt32(buffer, 0);
			stream.Read(buffer, 0, 4);
			header.SecondUInt32 = BitConverter.ToUInt32(buffer, 0);

			// Clearing before a signature read means any byte the stream does not supply decodes
			// as a NUL character rather than a leftover from the previous field.
			Array.Clear(buffer, 0, 8);
			stream.Read(buffer, 0, 4);
			header.SignatureOne = Encoding.ASCII.GetChars(buffer, 0, 4);

			Array.Clear(buffer, 0, 8);
			stream.Read(buffer, 0, 4);
			header.SignatureTwo = Encoding.ASCII.GetChars(buffer, 0, 4);

			// Offsets: the signatures sit at bytes 8 and 12 and this value at 16. The 16-bit pair
			// follows at 20 and 22, the next two values at 24 and 28, and the second 16-bit pair
			// at 32 and 34. The last signature is at 36 and the final value at 40.
			stream.Read(buffer, 0, 4);
			header.ThirdUInt32 = BitConverter.ToUInt32(buffer, 0);
			stream.Read(buffer, 0, 2);
			header.FirstUInt16 = BitConverter.ToUInt16(buffer, 0);
			stream.Read(buffer, 0, 2);
			header.SecondUInt16 = BitConverter.ToUInt16(buffer, 0);
			stream.Read(buffer, 0, 4);
			header.FourthUInt32 = BitConverter.ToUInt32(buffer, 0);
			stream.Read(buffer, 0, 4);
			header.FifthUInt32 = BitConverter.ToUInt32(buffer, 0);
			stream.Read(buffer, 0, 2);
			header.ThirdUInt16 = BitConverter.ToUInt16(buffer, 0);
			stream.Read(buffer, 0, 2);
			header.FourthUInt16 = BitConverter.ToUInt16(buffer, 0);

			Array.Clear(buffer, 0, 8);
			stream.Read(buffer, 0, 4);
			header.SignatureThree = Encoding.ASCII.GetChars(buffer, 0, 4);

			stream.Read(buffer, 0, 4);
			header.SixthUInt32 = BitConverter.ToUInt32(buffer, 0);
		}

		return true;
	}

	/// <summary>
	/// The layout attributes apply only when the struct is marshalled; TryReadHeader assigns the
	/// fields directly.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct FileHeader
	{
		public uint FirstUInt32;
		public uint SecondUInt32;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)]
		public char[] SignatureOne;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)]
		public char[] SignatureTwo;
		public uint ThirdUInt32;
		public ushort FirstUInt16;
		public ushort SecondUInt16;
		public uint FourthUInt32;
		public uint FifthUInt32;
		public ushort ThirdUInt16;
		public ushort FourthUInt16;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)]
		public char[] SignatureThree;
		public uint SixthUInt32;

		// Names the wave display and player use: the RIFF size, the channel count, the sample rate,
		// the block align and the bits per sample (AudioSynchronizer.GetVersion reads the same
		// SecondUInt32 * 1000 / (ThirdUInt16 * FourthUInt32) length as WaveDisplay's jsa, jsi, jsg).
		public uint jsa => SecondUInt32;
		public ushort jsf => SecondUInt16;
		public uint jsg => FourthUInt32;
		public ushort jsi => ThirdUInt16;
		public ushort jsj => FourthUInt16;
	}
}
