using System;
using System.IO;
using System.Text;

namespace FenbeRa.Video.MJpeg
{
    /// <summary>
    /// Reads the chunks of a RIFF file (an AVI here). OpenFile reads the 12-byte file header:
    /// "RIFF", the data size and the form type ("AVI "). Chunks are then read one header at a time;
    /// a chunk's data is padded to an even length.
    /// </summary>
    public class RiffParser
    {
        private FileStream stream;
        private BinaryReader reader;
        private int fileRIFF;
        private int dataSize;
        private int fileType;

        public RiffParser()
        {
        }

        public int FileRIFF => fileRIFF;

        public int DataSize => dataSize;

        public int FileType => fileType;

        /// <summary>
        /// Where the RIFF data ends: the 8-byte "RIFF" header plus the data size, but never past
        /// the end of the file.
        /// </summary>
        public long DataEnd => Math.Min(8L + (uint)dataSize, stream.Length);

        public long Position => stream.Position;

        /// <summary>
        /// Opens the file and reads its header; throws when the file is shorter than the header.
        /// </summary>
        public void OpenFile(string filename)
        {
            CloseFile();
            stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            reader = new BinaryReader(stream);
            if (stream.Length < 12)
            {
                throw new InvalidDataException("RIFF header missing in " + filename);
            }

            fileRIFF = reader.ReadInt32();
            dataSize = reader.ReadInt32();
            fileType = reader.ReadInt32();
        }

        public void CloseFile()
        {
            reader?.Dispose();
            stream?.Dispose();
            reader = null;
            stream = null;
        }

        /// <summary>
        /// Reads the next chunk header at the current position: its FourCC and data length.
        /// False when fewer than eight bytes are left before end.
        /// </summary>
        public bool ReadChunkHeader(long end, out int fourCC, out int length)
        {
            if (stream.Position + 8 > end)
            {
                fourCC = 0;
                length = 0;
                return false;
            }

            fourCC = reader.ReadInt32();
            length = reader.ReadInt32();
            return true;
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public void Seek(long position)
        {
            stream.Seek(position, SeekOrigin.Begin);
        }

        /// <summary>
        /// The FourCC code of four ASCII characters, first character in the lowest byte, as it
        /// is stored in the file: "RIFF" gives 0x46464952.
        /// </summary>
        public static int ToFourCC(string fourCC)
        {
            if (fourCC == null || fourCC.Length != 4)
            {
                throw new ArgumentException("A FourCC has four characters", nameof(fourCC));
            }

            return fourCC[0] | (fourCC[1] << 8) | (fourCC[2] << 16) | (fourCC[3] << 24);
        }

        /// <summary>
        /// The four characters of a FourCC code.
        /// </summary>
        public static string FromFourCC(int fourCC)
        {
            var sb = new StringBuilder(4);
            sb.Append((char)(fourCC & 0xFF));
            sb.Append((char)((fourCC >> 8) & 0xFF));
            sb.Append((char)((fourCC >> 16) & 0xFF));
            sb.Append((char)((fourCC >> 24) & 0xFF));
            return sb.ToString();
        }
    }
}
