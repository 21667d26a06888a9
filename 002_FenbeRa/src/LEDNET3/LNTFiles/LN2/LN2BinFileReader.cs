using System;
using System.IO;
using FenbeRa.Cryptography;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.LNTFiles.LN2
{
    /// <summary>
    /// Reads one CRPT block (as LEC3Crypter.CreateCRPTCmd writes it) from the current position of
    /// a stream and gives back its raw data. The stream is left just after the block.
    /// </summary>
    public class LN2BinFileReader
    {
        private Stream _source;

        public void SetSourceStream(Stream s)
        {
            _source = s;
        }

        public byte[] GetDataAsStreamByteArray()
        {
            if (!MarshalFileUtils.ReadStructFromStream<LEC3Structs.CryptedDataHeader>(_source, out var header) || !header.IsHeaderOk)
                throw new Exception("Bad CRPT header");

            // Encrypted blocks need the device key; files are written without encryption.
            if (header.IsCrypted)
                throw new Exception("Encrypted data is not supported");

            var stored = new byte[header.IsCompressed ? header.compressedSize : header.rawSize];
            if (stored.Length > _source.Length - _source.Position || _source.Read(stored, 0, stored.Length) != stored.Length)
                throw new Exception("Bad File!");

            byte[] raw = stored;
            if (header.IsCompressed)
            {
                raw = new byte[header.rawSize];
                if (MiniLZO.Decompress(stored, raw) != raw.Length)
                    throw new Exception("Bad File!");
            }

            if (LEC3Utils.CountChecksum(raw) != header.dataChecksum)
                throw new Exception("Wrong checksum");

            return raw;
        }
    }
}
