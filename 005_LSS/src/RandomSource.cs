/*
 * Hashes the host name once, multiplying by 33 per character, and forces the result into
 * 0x40000000 to 0x7FFFFFFF.
 */
using System.Net;

public static class RandomSource
{
    private static readonly uint hostHash;

    static RandomSource()
    {
        string s = Dns.GetHostName(); uint h = 5381;
        for (int i = 0; i < s.Length; ++i)
            h = ((h << 5) + h) + s[i];
        hostHash = (h & 0x7FFFFFFF) | 0x40000000;
    }

    public static uint GetHostHash() { return hostHash; }
}
