/// <summary>
/// Writes numbered LDM effect files.
/// </summary>
internal sealed class LdmFileWriter : IPixelChecker
{
    private string pathPrefix;
    private System.IO.BinaryWriter writer;
    private int frameCount;

    public LdmFileWriter(string prefix)
    {
        pathPrefix = prefix;
    }

    public bool MatchesColor(byte r, byte g, byte w)
    {
        try
        {
            // If the path doesn't end with '\', add one
            if (pathPrefix.Length > 0 && pathPrefix[pathPrefix.Length - 1] != '\\')
            {
                pathPrefix = pathPrefix + "\\";
            }

            // Transform the path to work on this operating system
            FenbeRa.SystemUtils.FileUtils.PreparePathOSDependingPath(ref pathPrefix);

            // The file number is r + 1 written as three digits, 48 being '0'. r = 4 gives
            // EFF005.LDM, and r = 255 gives EFF256.LDM.
            int i = r + 1;
            string filename = pathPrefix + "EFF" +
                ((char)(48 + i / 100)).ToString() +
                ((char)(48 + (i % 100) / 10)).ToString() +
                ((char)(48 + i % 10)).ToString() + ".LDM";

            // An existing file is deleted first; FileMode.Create also truncates one.
            if (System.IO.File.Exists(filename))
                System.IO.File.Delete(filename);

            writer = new System.IO.BinaryWriter(System.IO.File.Open(
                filename, System.IO.FileMode.Create,
                System.IO.FileAccess.Write));
        }
        catch (System.Exception rs_ex)
        {
            FenbeRa.SystemUtils.EZLogger.Error(rs_ex.ToString());
            return false;
        }

        // The header is 32 bytes: four ASCII chars, g twice as ushort at offsets 4 and 6, then 24
        // zero bytes.
        char[] buffer = new char[4] { 'L', 'D', 'M', 'X' };
        writer.Write(buffer);

        ushort ushort_buffer = 0;
        ushort_buffer = g;
        writer.Write(ushort_buffer);
        ushort_buffer = g;
        writer.Write(ushort_buffer);

        byte[] byte_buffer = new byte[24];
        writer.Write(byte_buffer);
        return true;
    }

    /// <summary>
    /// Appends one frame (the packet the export job built) to the open file and counts it; Finish
    /// writes the count into the header. False when no file is open or the write fails.
    /// </summary>
    public bool MatchesBuffer(byte[] buffer)
    {
        if (writer == null)
            return false;

        try
        {
            writer.Write(buffer);
        }
        catch (System.Exception ex)
        {
            FenbeRa.SystemUtils.EZLogger.Error(ex.ToString());
            return false;
        }

        frameCount++;
        return true;
    }

    // The writer's flush (IPixelChecker's Flush, which FrameTransport and PacketBatcher call
    // last) is this Finish.
    public void Flush() => Finish();

    public void Finish()
    {
        // Counts up to 65535 go in the two bytes at offset 4, and larger counts take four bytes at
        // offset 8. BitConverter uses machine byte order, low byte first on little-endian, so
        // 70000 gives hex 70 11 01 00.
        if (frameCount <= 65535)
        {
            writer.BaseStream.Seek(4, System.IO.SeekOrigin.Begin);
            byte[] b1 = System.BitConverter.GetBytes((int)(frameCount));
            writer.Write(b1[0]);
            writer.Write(b1[1]);
        }
        else
        {
            writer.BaseStream.Seek(8, System.IO.SeekOrigin.Begin);
            byte[] b1 = System.BitConverter.GetBytes((int)(frameCount));
            writer.Write(b1[0]);
            writer.Write(b1[1]);
            writer.Write(b1[2]);
            writer.Write(b1[3]);
        }

        writer.Close();
    }
}
