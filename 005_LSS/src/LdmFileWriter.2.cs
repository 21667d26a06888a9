/*
 * Creates an .LDM output file whose name is EFF plus a three-digit number, writes a fixed 32-byte
 * header, and on Close writes the frame count back into that header before closing the stream.
 * Open must return true before Close is called, because Close uses the writer that Open creates. A
 * failed Open logs the exception and writes nothing.
 */
using System;
using System.IO;
using FenbeRa.SystemUtils;

#region LdmFileWriter

[ByteTag(1)]
internal sealed class LdmFileWriter : FileWriterBase
{
    /// <summary>
    /// Open appends a trailing backslash to this field when one is missing, and later calls to Open
    /// reuse the adjusted value.
    /// </summary>
    private string directory;

    private BinaryWriter writer;

    private int frameCount;

    public LdmFileWriter(string outputDirectory)
    {
        directory = outputDirectory;
    }

    public bool Open(byte fileIndex, byte channelCount, byte reserved)
    {
        int number;
        char digit;

        ushort headerValue;
        string path;
        char[] signature;
        byte[] padding;
        try
        {
            if (directory.Length > 0)
            {
                if (directory[directory.Length - 1] != '\\')
                {
                    directory = directory + "\\";
                }
            }
            FileUtils.PreparePathOSDependingPath(ref directory);
            // The number is fileIndex + 1, split into hundreds, tens and units digits: fileIndex 4
            // gives 5 and EFF005.LDM, and fileIndex 255 gives 256 and EFF256.LDM.
            number = fileIndex + 1;
            path = directory
                + "EFF" + (digit = (char)(48 + number / 100)).ToString()
                + (digit = (char)(48 + number % 100 / 10)).ToString()
                + (digit = (char)(48 + number % 10)).ToString()
                + ".LDM";
            if (File.Exists(path)) File.Delete(path);
            writer = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.Write));
        }
        catch (Exception e)
        {
            EZLogger.Error(e.ToString());
            return false;
        }
        // Header layout: four signature characters at offsets 0–3, channelCount as 16-bit values
        // at offsets 4 and 6, then 24 zero bytes, so the header ends at offset 32.
        signature = new char[] { 'L', 'D', 'M', 'X' };
        writer.Write(signature);
        headerValue = 0;
        headerValue = channelCount;
        writer.Write(headerValue);
        headerValue = channelCount;
        writer.Write(headerValue);
        padding = new byte[24];
        writer.Write(padding);
        return true;
    }

    public void Close()
    {
        // Counts up to 65535 overwrite the 16-bit field at offset 4. Larger counts are written as
        // four bytes at offset 8, the start of the zero padding. BitConverter uses the machine's
        // byte order, so on a little-endian machine 70000 is written as 70 11 01 00 (hex).
        if (frameCount <= 65535)
        {
            writer.BaseStream.Seek(4, SeekOrigin.Begin);
            byte[] countBytes = BitConverter.GetBytes(frameCount);
            writer.Write(countBytes[0]);
            writer.Write(countBytes[1]);
        }
        else
        {
            writer.BaseStream.Seek(8, SeekOrigin.Begin);
            byte[] countBytes = BitConverter.GetBytes(frameCount);
            writer.Write(countBytes[0]);
            writer.Write(countBytes[1]);
            writer.Write(countBytes[2]);
            writer.Write(countBytes[3]);
        }
        writer.Close();
    }
}
#endregion
