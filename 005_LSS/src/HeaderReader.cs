/*
 * Reads the first 44 bytes of a file, in RIFF/WAVE header order, into a WaveFileInfo as thirteen
 * fields of 2 or 4 bytes read one after another. Numbers are converted with BitConverter in the
 * machine's byte order, and IdentifierOne, IdentifierTwo and IdentifierThree are decoded as ASCII
 * characters. The method returns false only when the file does not exist and otherwise returns
 * true after reading. The stream is disposed in finally even if a read throws.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

public sealed class HeaderReader
{
    public static bool TryReadHeader(out WaveFileInfo wHeader, string fileName)
    {
        // wHeader is assigned before any return, as an out parameter requires, so a missing file
        // yields a default struct whose arrays are null.
        wHeader = new WaveFileInfo();
        
        if(!File.Exists(fileName))
        {
            return false;  // File does not exist
        }
        
        FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        try
        {
            byte[] buffer = new byte[8];
            // riff
            fs.Read(buffer, 0, 4/*RIFF_FOURCC_SIZE*/);
            wHeader.LeadSize = BitConverter.ToUInt32(buffer, 0);

            // chunk size
            fs.Read(buffer, 0, 4/*RIFF_SIZE_SIZE*/);
            wHeader.LeadCount = BitConverter.ToUInt32(buffer, 0);

            buffer = new byte[8];

            // WAVE
            fs.Read(buffer, 0, 4/*RIFF_FORMAT_SIZE*/);
            wHeader.IdentifierOne = System.Text.Encoding.ASCII.GetChars(buffer, 0, 4);

            buffer = new byte[8];

            // fmt
            fs.Read(buffer, 0, 4/*RIFF_FOURCC_SIZE*/);
            wHeader.IdentifierTwo = System.Text.Encoding.ASCII.GetChars(buffer, 0, 4);

            fs.Read(buffer, 0, 4/*RIFF_SIZE_SIZE */);
            wHeader.Length = BitConverter.ToUInt32(buffer, 0);

            // Only two bytes are read here. Bytes 2 and up still hold older data, but ToUInt16
            // looks at bytes 0 and 1 alone.
            fs.Read(buffer, 0, 2);
            wHeader.Kind = BitConverter.ToUInt16(buffer, 0);

            fs.Read(buffer, 0, 2);
            wHeader.Flags = BitConverter.ToUInt16(buffer, 0);

            fs.Read(buffer, 0, 4);
            wHeader.Offset = BitConverter.ToUInt32(buffer, 0);

            fs.Read(buffer, 0, 4);
            wHeader.Stride = BitConverter.ToUInt32(buffer, 0);

            fs.Read(buffer, 0, 2);
            wHeader.Depth = BitConverter.ToUInt16(buffer, 0);

            fs.Read(buffer, 0, 2);
            wHeader.Revision = BitConverter.ToUInt16(buffer, 0);

            buffer = new byte[8];

            // "data"
            fs.Read(buffer, 0, 4);
            wHeader.IdentifierThree = System.Text.Encoding.ASCII.GetChars(buffer, 0, 4);

            fs.Read(buffer, 0, 4);
            wHeader.Checksum = BitConverter.ToUInt32(buffer, 0);
        }
        finally
        {
            fs.Dispose();
        }
        return true;
    }

    /// <summary>
    /// Pack = 1 and sequential layout fix the field order and remove padding when the struct is
    /// marshaled. The field-by-field reads above do not depend on that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaveFileInfo
    {  
        public uint LeadSize;
        public uint LeadCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public char[] IdentifierOne;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public char[] IdentifierTwo;
        public uint Length;
        public UInt16 Kind;
        public UInt16 Flags;
        public uint Offset;
        public uint Stride;
        public UInt16 Depth;
        public UInt16 Revision;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public char[] IdentifierThree;
        public uint Checksum;
    };
}
