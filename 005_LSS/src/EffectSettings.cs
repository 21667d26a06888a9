/*
 * Packs four single-byte settings fields into a four-byte array and reads them back in the same
 * fixed order, with the version byte first.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
[ByteTag(1)]
public struct EffectSettings
{
    public byte Version;
    public byte FlagA;
    public byte FlagB;
    public byte FlagC;

    public EffectSettings()
    {
        Version = 1;
        FlagA = 0;
        FlagB = 0;
        FlagC = 0;
    }

    public byte[] ToBytes()
    {
        byte[] d = new byte[4];

        d[0] = Version;
        d[1] = FlagA;
        d[2] = FlagB;
        d[3] = FlagC;

        return d;
    }

    public static EffectSettings FromBytes(byte[] bytes)
    {
        var t = new EffectSettings();

        // Reads indexes 0 to 3 without a length check: a shorter array throws
        // IndexOutOfRangeException, and any bytes past the fourth are ignored.
        t.Version = bytes[0];
        t.FlagA = bytes[1];
        t.FlagB = bytes[2];
        t.FlagC = bytes[3];

        return t;
    }
}
