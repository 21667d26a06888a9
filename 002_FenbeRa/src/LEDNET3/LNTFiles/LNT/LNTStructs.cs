using System;
using System.Runtime.InteropServices;

namespace FenbeRa.LEDNET3.LNTFiles.LNT
{
    /// <summary>
    /// LN2Filer header structures
    /// </summary>
    public static class LNTStructs
    {
        /// <summary>
        /// Header of every Frame
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct FrameHeader
        {
            /// <summary>
            /// Number of look-ahead offsets; the writer stores 8 in numOfFrameOffsets to match.
            /// </summary>
            public const byte FrameOffsetCount = 8;
            public const uint RequiredHeader = 1297237580;
            public const int ReservedSize = 10;

            /// <summary>
            /// Header, LFRM on little endian
            /// </summary>
            public uint lntFrameHeader;
            /// <summary>
            /// Offsets of the following frames, in 8B units
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FrameOffsetCount)]
            public UInt16[] offsets;
            /// <summary>
            /// Size of frame data following the Frame Header
            /// </summary>
            public UInt16 frameSize;// everything is aligned to 8B frame
            /// <summary>
            /// Reserved
            /// </summary>
            public fixed byte reserved[ReservedSize];

            /// <summary>
            /// Checks only the magic value; frameSize and the offsets are not validated.
            /// </summary>
            public bool IsValid()
            {
                if (lntFrameHeader != RequiredHeader)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Allocates a fresh offsets array, because a default struct holds null there and
            /// marshalling needs exactly FrameOffsetCount elements.
            /// </summary>
            public void Init(ushort frameSize)
            {
                lntFrameHeader = RequiredHeader;
                this.frameSize = frameSize;
                this.offsets = new ushort[FrameOffsetCount];
                for (int i = 0; i < ReservedSize; ++i)
                    this.reserved[i] = 0;

            }
        }

        /// <summary>
        /// LN2F file heeader
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LNTHeader
        {
            /// <summary>
            /// The reader tells the format apart by this value alone.
            /// </summary>
            public const uint LEDNHeaderIdentifier = 1313097036; // LEDN stored as LE sequence
            public const int ReservedSize = 22;
            /// <summary>
            /// Dword each
            /// </summary>
            public uint header;
            /// <summary>
            /// Number of frames
            /// </summary>
            public UInt16 numOfFrames;
            /// <summary>
            /// Number of frame per second
            /// </summary>
            public UInt16 fps;
            /// <summary>
            /// How many frames each frame header contains, usually 8
            /// </summary>
            public UInt16 numOfFrameOffsets;
            /// <summary>
            /// Reserved
            /// </summary>
            public fixed byte reserved[ReservedSize];

            public void Init(ushort numOfFrames, ushort fps, ushort numOfFrameOffsets)
            {
                header = LEDNHeaderIdentifier;
                this.numOfFrames = numOfFrames;
                this.fps = fps;
                this.numOfFrameOffsets = numOfFrameOffsets;
                for (int i = 0; i < ReservedSize; ++i)
                    this.reserved[i] = 0;
            }

            public bool IsHeaderOk()
            {
                return header == LEDNHeaderIdentifier;
            }
        }

        /// <summary>
        /// Pak file
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DistributorHeader
        {
            /// <summary>
            /// Index of distributor
            /// 1->5
            /// </summary>
            public UInt16 index;
            /// <summary>
            /// Data size in pak file
            /// </summary>
            public UInt16 dataSize;

            /// <summary>
            /// Count of strips in this distri
            /// </summary>
            public UInt16 stripCount;
        }

        /// <summary>
        /// Packed with no padding, so the layout is three consecutive UInt16 fields, 6 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StripHeader
        {
            /// <summary>
            /// Not used
            /// </summary>
            public UInt16 stripType;
            /// <summary>
            /// Index in each distributor
            /// </summary>
            public UInt16 stripIndex;
            /// <summary>
            /// LED count in each strip
            /// </summary>
            public UInt16 numberOfLEDs;
        }
    }
}
