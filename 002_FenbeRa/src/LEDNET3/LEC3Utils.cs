/*
 * Helpers for the upload and frame paths. They compute the additive checksum used in the headers,
 * pack file names into the 12-char upload field, compress frames with MiniLZO, encrypt with AES
 * and compare firmware version strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using FenbeRa.Cryptography;

namespace FenbeRa.LEDNET3
{
    public static class LEC3Utils
    {
        public static uint CountChecksum(byte[] data)
        {
            return CountChecksum(data, (uint) data.Length);
        }

        public static uint CountChecksum(byte[] data, uint length)
        {
            return CountChecksum(data, 0, length);
        }

        /// <summary>
        /// Adds each byte to its position counted from `startFrom`, with the sum wrapping at 2^32:
        /// {1,2} gives (0+1)+(1+2)=4. Reading past the end of `data` throws
        /// `IndexOutOfRangeException`.
        /// </summary>
        public static uint CountChecksum(byte[] data, uint startFrom, uint length)
        {
            uint sum = 0;
            uint t1 = 0;
            uint t2 = 0;
            for (uint i = 0; i < length; ++i)
            {
                t1 = data[startFrom + i];
                t2 = i + t1;
                sum += t2;
            }
            return sum;
        }

        /// <summary>
        /// The name a file gets on the controller's SD card: cut to 8.3 and held in the 12 chars
        /// of UploadAnyFile.filename, padded with zeros.
        /// </summary>
        public static char[] PackFilename(string filename)
        {
            // Directory parts are dropped first. A short name leaves the remaining chars as '\0',
            // and more than 12 chars are cut off.
            string shortName = FenbeRa.SystemUtils.FileUtils.CutFilenameTo83(Path.GetFileName(filename));
            char[] packed = new char[12];
            shortName.CopyTo(0, packed, 0, Math.Min(shortName.Length, packed.Length));
            return packed;
        }

        /// <summary>
        /// Returns the buffer produced by `MiniLZO.Compress`.
        /// </summary>
        public static byte[] CompressFrame(byte[] frameData)
        {
            byte[] compressedBuffer;
            MiniLZO.Compress(frameData, out compressedBuffer);
            return compressedBuffer;
        }

        /// <summary>
        /// Encrypts with the default mode and padding of `AesCryptoServiceProvider` (CBC with
        /// PKCS7). The output is the input length rounded up to the next 16-byte block.
        /// </summary>
        public static byte[] EncryptToBytes_Aes(byte[] data, byte[] Key, byte[] IV)
        {
            // Empty data or an empty key throws `ArgumentNullException` as well, not only null.
            if ((data == null) || (data.Length <= 0))
            {
                throw new ArgumentNullException(nameof(data));
            }
            if ((Key == null) || (Key.Length <= 0))
            {
                throw new ArgumentNullException(nameof(Key));
            }
            using var aesCrypt = new AesCryptoServiceProvider {Key = Key, IV = IV};
            var cryptoData = aesCrypt.CreateEncryptor(aesCrypt.Key, aesCrypt.IV);
            using var ms = new MemoryStream();
            using var cs = new CryptoStream(ms, cryptoData, CryptoStreamMode.Write);
            // Disposing the writer also closes the `CryptoStream`, which writes the final padded
            // block into `ms` before `ToArray` runs.
            using (var sw = new BinaryWriter((Stream) cs))
            {
                sw.Write(data);
            }
            return ms.ToArray();
        }

        public static bool IsMinFirmwareVersion(string currentVersion, string newVersion)
        {
            if (string.IsNullOrWhiteSpace(currentVersion) || string.IsNullOrWhiteSpace(newVersion))
            {
                return false;
            }
            Version curr = new Version(currentVersion);
            Version newVers = new Version(newVersion);
            // `Version` compares each part as a number, so "1.10" counts as newer than "1.2".
            // Equal versions return true, and a malformed string makes the `Version` constructor
            // throw.
            return newVers >= curr;
        }
    }
}
