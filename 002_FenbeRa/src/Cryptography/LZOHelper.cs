using System;
using System.IO;
using FenbeRa.LEDNET3;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.Cryptography
{
    /// <summary>
    /// Unpacks a CRPT block (LEC3Crypter.CreateCRPTCmd without encryption) back to its raw data.
    /// </summary>
    public static class LZOHelper
    {
        public static ByteArray Decompress(byte[] crptBlock)
        {
            using var stream = new MemoryStream(crptBlock);
            if (!MarshalFileUtils.ReadStructFromStream<LEC3Structs.CryptedDataHeader>(stream, out var header) || !header.IsHeaderOk)
            {
                throw new InvalidDataException("Not a CRPT block");
            }
            if (header.IsCrypted)
            {
                throw new InvalidDataException("CRPT block is encrypted");
            }
            int offset = (int)stream.Position;
            byte[] raw = new byte[header.rawSize];
            if (header.IsCompressed)
            {
                byte[] packed = new byte[header.compressedSize];
                Buffer.BlockCopy(crptBlock, offset, packed, 0, packed.Length);
                MiniLZO.Decompress(packed, raw);
            }
            else
            {
                Buffer.BlockCopy(crptBlock, offset, raw, 0, raw.Length);
            }
            return new ByteArray(raw, raw.Length);
        }
    }
}
