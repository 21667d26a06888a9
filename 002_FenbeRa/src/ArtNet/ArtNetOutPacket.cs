/*
 * Builds an outgoing Art-Net DMX packet in a reusable ByteArray, with a packed header at the start
 * followed by the DMX data. InitAndGetArray sizes the buffer, writes the header and returns the
 * raw array along with the offset at which the caller writes channel values. The Universe and
 * Sequence properties then read or patch header fields in place by placing the header struct over
 * the pinned array.
 */
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace FenbeRa.ArtNet
{
    public class ArtNetOutPacket
    {
        //https://de.wikipedia.org/wiki/Art-Net
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ArtNetHeader
        {
            public const ulong HeaderIdentifier = 32762483742896705;
            public ulong header;//Art-Net
            public ushort opCode;//0x5000
            public ushort protocolVersion;//下位byte→14
            public byte sequence;
            public byte physical;//動作確認で使用している物理的ポート番号
            public ushort universe;
            public ushort length;//(Data.Length & 0xff) << 8 | (Data.Length & 0xff00) >>> 8;
            /// <summary>
            /// opCode and universe are stored in host byte order, while version and length are
            /// byte-swapped; on a little-endian host, a length of 512 (0x0200) becomes 0x0002 and
            /// is stored as bytes 02 00.
            /// </summary>
            public void Init(byte sequence, byte physical, ushort universe, ushort length)
            {
                header = HeaderIdentifier;
                opCode = 0x5000;
                protocolVersion = ReverseEndian(14);
                this.sequence = sequence;
                this.physical = physical;
                this.universe = universe;
                this.length = ReverseEndian(length);
            }
            private static ushort ReverseEndian(ushort value)
            {
                // Swaps the two bytes: 0x1234 becomes 0x3412.
                return (ushort)(((value & 0x00FF) << 8) | ((value & 0xFF00) >> 8));
            }
        }

        public ArtNetOutPacket() { }

        /// <summary>
        /// Single backing buffer shared by every property and method, so all of them see the same
        /// header bytes.
        /// </summary>
        ByteArray _B = new ByteArray();
        public ByteArray BA
        {
            get { return _B; }
            set { _B = value; }
        }

        //各種プロパティ
        public unsafe ushort Universe
        {
            get
            {
                fixed (byte* header = _B.Array)
                {
                    ArtNetHeader* headerPtr = (ArtNetHeader*)header;
                    return (*headerPtr).universe;
                }
            }
            set
            {
                fixed (byte* header = _B.Array)
                {
                    ArtNetHeader* headerPtr = (ArtNetHeader*)header;
                    (*headerPtr).universe = value;
                }
            }
        }
        public ArtNetHeader Header
        {
            get { return (ArtNetHeader)MarshalUtils.ConvertByteToStruct(_B.Array, 0, typeof(ArtNetHeader)); }
        }
        public unsafe byte Sequence
        {
            get
            {
                fixed (byte* header = _B.Array)
                {
                    ArtNetHeader* headerPtr = (ArtNetHeader*)header;
                    return (*headerPtr).sequence;
                }
            }
            set
            {
                fixed (byte* header = _B.Array)
                {
                    ArtNetHeader* headerPtr = (ArtNetHeader*)header;
                    (*headerPtr).sequence = value;
                }
            }
        }

        /// <summary>
        /// With dmxSize 512, UsedLength becomes 530 and bufferStart becomes 18, so channel n goes
        /// to buffer[18 + n].
        /// </summary>
        public unsafe void InitAndGetArray(byte outputSequence, byte physical,
            ushort universe, ushort dmxSize, out byte[] buffer, out int bufferStart)
        {
            _B.IncreaseMaxSize(ArtNetHeaderSize + dmxSize);
            _B.UsedLength = ArtNetHeaderSize + dmxSize;

            fixed (byte* header = _B.Array)
            {
                ArtNetHeader* headerPtr = (ArtNetHeader*)header;
                (*headerPtr).Init(outputSequence, physical, universe, dmxSize);
            }

            buffer = _B.Array;
            bufferStart = ArtNetHeaderSize;
        }
        /// <summary>
        /// Zeroes every byte after the header up to the array's full Length, which can be more than
        /// UsedLength, and leaves the header unchanged.
        /// </summary>
        public void JustBlackout()
        {
            for (int i = ArtNetHeaderSize; i < _B.Array.Length; i++)
            {
                _B.Array[i] = 0;
            }
        }

        public int ArtNetHeaderSize
        {
            get { return Marshal.SizeOf(typeof(ArtNetHeader)); }
        }
    }
}
