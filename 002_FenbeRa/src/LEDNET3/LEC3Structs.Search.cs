using System;
using System.Runtime.InteropServices;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// The replies to the device search broadcast (LEC3Search), as the search reads them. Each
    /// begins with the search request's header bytes (1, 48, 16) and, in its fourth byte, the kind of
    /// reply: 49 for a device's activation reply, 33 for a static reply.
    /// </summary>
    public partial class LEC3Structs
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3BroadcastActivationReply
        {
            public byte header0;
            public byte cmdLEDConnect;
            public byte header2;
            public byte cmdLEDActivation;
            public uint ipv4;
            public uint ipv4Mask;
            public ushort lightID;
            /// <summary>
            /// Bit 7 set: the device's address is not given out (the search clears ipv4 of its
            /// files).
            /// </summary>
            public byte optionsLow;
            /// <summary>
            /// The stored file this reply is about; 0 when it is about none (its stored-files list
            /// follows instead).
            /// </summary>
            public ushort fileID;
            public uint fileLength;
            /// <summary>
            /// Where the file's sections begin on the device.
            /// </summary>
            public uint position;
        }

        /// <summary>
        /// A static reply: a command laid out as LEC3Cmd lays it out, with the search header in
        /// place of "LEDN". The search keeps it as a LEC3StaticCmd, whose CmdType reads cmd.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3BroadcastStaticReply
        {
            public uint header;
            public uint cmd;
            public uint dataSize;
        }

        /// <summary>
        /// One file of a device's stored-files list. positionFilesSection is not sent: the search
        /// takes it from the activation reply about that file.
        /// </summary>
        public struct LEC3StoredFile
        {
            public ushort handle;
            /// <summary>
            /// Bit 0 set: only the low 16 bits of sectionMask count.
            /// </summary>
            public ushort infofileMask;
            public uint sectionMask;
            public uint positionFilesSection;
        }

        /// <summary>
        /// A device's list of stored files: the 4 header bytes, its address and mask (4 bytes
        /// each), the number of files (2 bytes), then per file its handle, info mask (2 bytes each)
        /// and section mask (4 bytes), each field in host byte order with no padding. lightID is not
        /// sent: the search takes it from the device's activation reply.
        /// </summary>
        public class LEC3StoredFilesStart
        {
            public const int HeaderSize = 4 + 4 + 4 + 2;
            public const int FileSize = 2 + 2 + 4;

            public byte[] header = new byte[4];
            public uint ipv4;
            public uint ipv4Mask;
            public ushort numFiles;
            public LEC3StoredFile[] files = new LEC3StoredFile[0];
            public ushort lightID;

            /// <summary>
            /// Reads the list that starts at offset; BitConverter throws when data ends before the
            /// last file.
            /// </summary>
            public static LEC3StoredFilesStart FromBinary(byte[] data, int offset)
            {
                var result = new LEC3StoredFilesStart();
                Buffer.BlockCopy(data, offset, result.header, 0, 4);
                result.ipv4 = BitConverter.ToUInt32(data, offset + 4);
                result.ipv4Mask = BitConverter.ToUInt32(data, offset + 8);
                result.numFiles = BitConverter.ToUInt16(data, offset + 12);
                result.files = new LEC3StoredFile[result.numFiles];
                int num = offset + HeaderSize;
                for (int i = 0; i < result.numFiles; i++)
                {
                    result.files[i].handle = BitConverter.ToUInt16(data, num);
                    result.files[i].infofileMask = BitConverter.ToUInt16(data, num + 2);
                    result.files[i].sectionMask = BitConverter.ToUInt32(data, num + 4);
                    num += FileSize;
                }
                return result;
            }
        }
    }
}
