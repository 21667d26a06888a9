/*
 * Sums each byte from dataStart plus its offset, so {5, 7} gives (0+5)+(1+7) = 13.
 */
namespace FenbeRa.SystemUtils
{
    public static class Checksum
    {
        public static uint CountSimpleChecksum(byte[] data, uint dataStart, uint dataSize)
        {
            var csum = 0U;

            for (uint i = 0; i < dataSize; i++)
                csum += i + data[dataStart + i];

            return csum;
        }
    }
}
