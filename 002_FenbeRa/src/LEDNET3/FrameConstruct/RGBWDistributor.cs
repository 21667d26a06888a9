/*
 * Holds one distributor output of an RGBW frame as its index and a list of strips, and converts it
 * to and from two binary layouts, LN2 and LNT. Each import reads a header, has every strip read
 * itself from the same stream in turn, then checks the bytes consumed against the header's data
 * size. Each export asks every strip for its bytes first to learn the total, writes the header at
 * the front of a shared ByteArray through a pointer, then appends the strip bytes after it. Both
 * exports return that same internal buffer, so the next export on this object overwrites the
 * earlier result.
 */
using static FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FenbeRa.Mathematics;
using System.Linq;

namespace FenbeRa.LEDNET3.FrameConstruct
{
    public class RGBWDistributor
    {
        /// <summary>
        /// Packed 32-byte LN2 distributor header: a 4-byte identifier, a 2-byte index, a 4-byte
        /// data size, a 2-byte strip count and 20 reserved bytes. Pack = 1 leaves no padding, so
        /// the struct maps byte for byte onto the stream and the export buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        unsafe public struct LDISHeader
        {
            public const uint VDISHeaderIdentifier = 0x5349444C;
            public const int ReservedSize = 5 * 4;

            public uint header;
            public ushort distrIndex;
            public uint dataSize;
            public ushort numOfStrips;
            public fixed byte reserved[ReservedSize];

            /// <summary>
            /// Only the identifier is checked here. ImportFromLN2 checks dataSize on its own after
            /// reading the strips.
            /// </summary>
            public bool IsHeaderOk { get { return this.header == VDISHeaderIdentifier; } }

            /// <summary>
            /// The reserved bytes are zeroed first because ExportToLN2 writes this header straight
            /// into a reused buffer that may still hold bytes from an earlier export.
            /// </summary>
            public void Init(ushort distrIndex, uint dataSize, ushort numOfStrips)
            {
                fixed (byte* _p = reserved)
                {
                    for (int i = 0; i < RGBWDistributor.LDISHeader.ReservedSize; i++)
                    {
                        _p[i] = (byte)0;
                    }
                }

                this.header = VDISHeaderIdentifier;
                this.distrIndex = distrIndex;
                this.dataSize = dataSize;
                this.numOfStrips = numOfStrips;
            }

        }

        #region Local
        private ushort _outputIndex = 0; // Output Index
        private List<RGBWStrip> _strips = new List<RGBWStrip>(); // Strips
        #endregion
        #region Temporary Variables
        /// <summary>
        /// Scratch output buffer that both exports fill and return. It grows as needed and is
        /// replaced only in a Clone.
        /// </summary>
        private ByteArray _buffer = new ByteArray();
        #endregion
        #region Constructor
        public RGBWDistributor()
        {
        }
        #endregion
        #region Properties
        public ushort OutputIndex { get { return _outputIndex; } set { _outputIndex = value; } }
        public List<RGBWStrip> Strips { get { return _strips; } set { _strips = value; } }
        #endregion
        #region Methods
        /// <summary>
        /// Clones each strip into the new distributor and copies the current buffer contents into a
        /// new ByteArray.
        /// </summary>
        public RGBWDistributor Clone()
        {
            RGBWDistributor _RGBWDistributor = new RGBWDistributor();
            foreach (var _Strip in this._strips)
            {
                _RGBWDistributor.Strips.Add(_Strip.Clone());
            }
            _RGBWDistributor._buffer = new ByteArray(this._buffer.ToArray(), 0);
            return _RGBWDistributor;
        }
        #region Import
        public void ImportFromLN2(System.IO.Stream s)
        {
            // Either a failed read or a wrong identifier rejects the stream before any strip is
            // read.
            if (!MarshalFileUtils.ReadStructFromStream<LDISHeader>(s, out LDISHeader _header) || !_header.IsHeaderOk)
            {
                throw new Exception("Bad VDIS Header");
            }

            this.OutputIndex = _header.distrIndex;

            // _start is taken after the header, so dataSize counts strip bytes only, which matches
            // what ExportToLN2 writes.
            long _start = s.Position;
            for (int i = 0; i < _header.numOfStrips; i++)
            {
                RGBWStrip _strip = new RGBWStrip();
                _strip.ImportFromLN2(s);

                // Strips are appended to any already held, because the list is not cleared first.
                this._strips.Add(_strip);
            }

            long _read = s.Position - _start;

            // The bytes consumed must equal dataSize exactly. For example, dataSize 120 with 118
            // bytes read throws, and strips already added stay in the list.
            if (_read != _header.dataSize)
            {
                throw new Exception("VDIS Import Error");
            }
        }
        public void ImportFromLNT(System.IO.Stream s)
        {
            // The LNT header has no identifier, so only a failed read is rejected here.
            if (!MarshalFileUtils.ReadStructFromStream<DistributorHeader>(s, out DistributorHeader _header))
            {
                throw new Exception("Bad VDIS Header");
            }

            this.OutputIndex = _header.index;
            long _start = s.Position;
            for (int i = 0; i < _header.stripCount; i++)
            {
                RGBWStrip _strip = new RGBWStrip();
                _strip.ImportFromLNT(s);

                this._strips.Add(_strip);
            }

            // Any bytes between the last strip and dataSize are padding. For example, dataSize 100
            // with 96 bytes read gives 4, which are skipped so the stream ends up at the next
            // distributor. A value outside 0 to 7, as MathUtils.IsInRange judges it, throws, and
            // this includes a negative value when the strips read past dataSize.
            int _overheadLenght = (int)(_header.dataSize - (s.Position - _start));

            if (!MathUtils.IsInRange(_overheadLenght, 0, 7))
            {
                throw new Exception("VDIS Import Error");
            }

            s.Seek(_overheadLenght, System.IO.SeekOrigin.Current);
        }
        #endregion
        #region Export
        public ByteArray ExportToLN2()
        {
            // Marshal.SizeOf gives 32 for the packed LDISHeader.
            int _LdisLength = Marshal.SizeOf(typeof(LDISHeader));

            List<ByteArray> _stripBytesList = new List<ByteArray>();

            int _dataLength = 0;
            // Strips are exported first so the data length is known before the header is written.
            // A strip that returns null is left out of both the length and the strip count, so the
            // header stays consistent with what is appended.
            this.Strips.ForEach(_Strip =>
            {
                ByteArray _stripLn2 = _Strip.ExportToLN2();
                if (_stripLn2 != null)
                {
                    _stripBytesList.Add(_stripLn2);
                    _dataLength += _stripLn2.UsedLength;
                }
            });

            int _length = _LdisLength + _dataLength;

            // The buffer is sized for the header plus data before the pointer write below goes
            // into its Array.
            this._buffer.IncreaseMaxSize(_length);

            unsafe
            {
                fixed (byte* _setHeaderp = this._buffer.Array)
                {
                    LDISHeader* _setHeader = (LDISHeader*)_setHeaderp;
                    // dataSize excludes the header, which matches the check in ImportFromLN2.
                    _setHeader->Init(this.OutputIndex, (uint)_dataLength, (ushort)_stripBytesList.Count);
                }
            }
            // Setting UsedLength to the header size makes the appends below start right after the
            // header and drops whatever an earlier export left past that point.
            this._buffer.UsedLength = _LdisLength;


            _stripBytesList.ForEach(_strip =>
            {
                if (_strip != null)
                {
                    this._buffer.Append(_strip);
                }
            });

            return this._buffer;
        }
        /// <summary>
        /// Same layout as ExportToLN2, but with the 6-byte LNT distributor header that ImportFromLNT
        /// reads, and each strip's LNT export.
        /// </summary>
        public ByteArray ExportToLNT()
        {
            // The DistributorHeader size replaces the LDISHeader size, so the strip data starts
            // right after the shorter LNT header.
            int _LdisLength = Marshal.SizeOf(typeof(DistributorHeader));

            List<ByteArray> _stripBytesList = new List<ByteArray>();

            int _dataLength = 0;
            this.Strips.ForEach(_Strip =>
            {
                ByteArray _stripLNT = _Strip.ExportToLNT();
                if (_stripLNT != null)
                {
                    _stripBytesList.Add(_stripLNT);
                    _dataLength += _stripLNT.UsedLength;
                }
            });

            int _length = _LdisLength + _dataLength;

            this._buffer.IncreaseMaxSize(_length);

            unsafe
            {
                fixed (byte* _setHeaderp = this._buffer.Array)
                {
                    DistributorHeader* _setHeader = (DistributorHeader*)_setHeaderp;
                    // The fields are set one by one because this path has no Init. ImportFromLNT
                    // reads the same three values back.
                    _setHeader->index = this.OutputIndex;
                    // _dataLength is cast to ushort, so a strip total above 65535 keeps only its
                    // low 16 bits.
                    _setHeader->dataSize = (ushort)_dataLength;
                    _setHeader->stripCount = (ushort)_stripBytesList.Count;
                }
            }
            this._buffer.UsedLength = _LdisLength;


            _stripBytesList.ForEach(_strip =>
            {
                if (_strip != null)
                {
                    this._buffer.Append(_strip);
                }
            });


            return this._buffer;
        }
        #endregion
        #endregion
    }
}
