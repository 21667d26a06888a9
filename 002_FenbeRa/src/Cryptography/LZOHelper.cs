using System.IO;
using FenbeRa.Performance;

namespace FenbeRa.Cryptography
{
    /// <summary>
    /// Unpacks a CRPT block (LEC3Crypter.CreateCRPTCmd without encryption) back to its raw data.
    /// </summary>
    public static class LZOHelper
    {
        public static ByteArray Decompress(byte[] crptBlock)
        {
            var block = new CryptedData();
            using (var stream = new MemoryStream(crptBlock))
            {
                block.ReadFrom(stream);
            }
            byte[] raw = block.Decompress() ?? block.RawData;
            return new ByteArray(raw, raw.Length);
        }
    }
}
