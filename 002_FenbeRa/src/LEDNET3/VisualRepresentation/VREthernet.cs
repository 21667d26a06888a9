/*
 * Reads and writes a binary description of LED layouts. The data starts with a ushort distributor
 * count; each distributor is a VDIS header followed by its strips, and each strip is a VSTR header
 * followed by pixelCount pairs of 32-bit floats giving point coordinates. Import runs top-down:
 * VREthernet.ImportFromBin calls VRDistr.ImportFromBin, which calls VRStrip.ImportFromBin. Each
 * level reads on from the same stream position, appends to its own list, and throws an Exception
 * with a localized message when an identifier or size check fails. Export places each
 * distributor's ExportToBin bytes after the count, and ExportToVIRE packs that result under a VIRE
 * header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.VisualRepresentation
{
    public partial class VRDistr
    {
        /// <summary>
        /// With Pack = 1 this header is exactly 32 bytes (4 + 2 + 4 + 2 + 20 reserved), read and
        /// written as raw struct bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct VDISHeader
        {
            public const uint VDISHeaderIdentifier = 0x53494456; // VDIS
            public const int ReservedSize = 20;

            public uint header;
            public ushort distrIndex;
            public uint dataSize;

            public ushort numOfStrips;
            public fixed byte reserved[ReservedSize];

            public bool IsHeaderOk => header == VDISHeaderIdentifier;

            /// <summary>
            /// Zeroing the reserved bytes keeps them 0 in the output even when the struct held
            /// earlier data.
            /// </summary>
            public void Init(ushort distrIndex, uint dataSize, ushort numOfStrips)
            {
                this.header = VDISHeaderIdentifier;
                this.distrIndex = distrIndex; // Index of the distributor box
                this.dataSize = dataSize;// Data size only of all data stored after VDISHeader
                this.numOfStrips = numOfStrips;
                for (int n = 0; n < ReservedSize; n++)
                {
                    reserved[n] = 0;
                }
            }
        };

        private ushort _distrIndex;
        private List<VRStrip> _strips = new List<VRStrip>();

        public VRDistr()
        {
        }

        public List<VRStrip> Strips { get => _strips; set => _strips = value; }
        public ushort DistrIndex { get => _distrIndex; set => _distrIndex = value; }

        //[VDISHeader, VRStrip1, VRStrip2, ...]
        public void ImportFromBin(Stream s)
        {
            // Appends to the existing Strips list, so importing into an object that is already in
            // use keeps its old strips.
            VDISHeader vdisHeader;
            if (!MarshalFileUtils.ReadStructFromStream<VDISHeader>(s, out vdisHeader) || !vdisHeader.IsHeaderOk)
            {
                throw new Exception(CommonResources.Strings.VDISIdentifierExceptionText);
            }

            DistrIndex = vdisHeader.distrIndex;
            // Position is taken after the VDIS header, so dataSize must cover each strip's VSTR
            // header plus its points. For example, two strips of 10 points each need 2 × (32 + 80)
            // = 224. Reading Position needs a seekable stream; other streams throw
            // NotSupportedException.
            long pos = s.Position;
            for (int n = 0; n < vdisHeader.numOfStrips; n++)
            {
                VRStrip strip = new VRStrip();
                strip.ImportFromBin(s);
                _strips.Add(strip);
            }

            // This check is reached only when every strip parsed. It rejects a header whose
            // dataSize disagrees with the bytes that numOfStrips strips actually took.
            if ((s.Position - pos) != vdisHeader.dataSize)
            {
                throw new Exception(CommonResources.Strings.VDISDataSizeExceptionText);
            }
        }
    }

    public class VREthernet
    {
        /// <summary>
        /// With Pack = 1 the fields are 4 + 4 + 24 reserved bytes, with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct VIREHeader
        {
            public const uint VIREHeaderIdentifier = 0x45524956; // VIRE
            public const int ReservedSize = 24;

            public uint header;
            public uint dataSize;
            public fixed byte reserved[ReservedSize];

            public void Init(uint dataSize)
            {
                this.header = VIREHeaderIdentifier;
                this.dataSize = dataSize;
                for (int n = 0; n < ReservedSize; n++)
                {
                    reserved[n] = 0;
                }
            }
        };

        List<VRDistr> _distributors = new List<VRDistr>();

        public VREthernet()
        {

        }

        public List<VRDistr> Distributors { get => _distributors; set => _distributors = value; }

        /// <summary>
        /// The output starts with the distributor count as 2 bytes from BitConverter, in machine
        /// byte order, followed by each distributor's bytes back to back. For example, distributors
        /// of 100 and 200 bytes give a 302-byte array, with the distributors at offsets 2 and 102.
        /// </summary>
        public byte[] ExportBin()
        {
            List<byte[]> list = new List<byte[]>();
            int totalLength = sizeof(ushort); // VDIS counter
            foreach (VRDistr distr in _distributors)
            {
                byte[] distrBytes = distr.ExportToBin();
                list.Add(distrBytes);
                totalLength += distrBytes.Length;
            }

            byte[] bytes = new byte[totalLength];
            int dstOffs = 0;

            // The count is cast to ushort, which matches the ReadUInt16 in ImportFromBin.
            byte[] lenBytes = BitConverter.GetBytes((ushort)list.Count);
            Buffer.BlockCopy(lenBytes, 0, bytes, dstOffs, lenBytes.Length);
            dstOffs += lenBytes.Length;

            foreach (byte[] arr in list)
            {
                Buffer.BlockCopy(arr, 0, bytes, dstOffs, arr.Length);
                dstOffs += arr.Length;
            }

            return bytes;
        }

        /// <summary>
        /// The VIRE section of an LN2 file: the 32-byte VIRE header with the size of what follows,
        /// then ExportBin packed as a CRPT block (compressed, not encrypted).
        /// </summary>
        public byte[] ExportToVIRE()
        {
            LEC3Crypter packer = new LEC3Crypter() { UseCrypt = false };
            byte[] data = packer.CreateCRPTCmd(ExportBin()).ToArray();
            VIREHeader header = default;
            header.Init((uint)data.Length);
            byte[] headerBytes = MarshalUtils.ConvertStructureToByte(header);
            byte[] result = new byte[headerBytes.Length + data.Length];
            Buffer.BlockCopy(headerBytes, 0, result, 0, headerBytes.Length);
            Buffer.BlockCopy(data, 0, result, headerBytes.Length, data.Length);
            return result;
        }

        /// <summary>
        /// Expects the layout ExportBin produces, starting right at the count with no VIRE header.
        /// It appends to Distributors instead of replacing it.
        /// </summary>
        public void ImportFromBin(Stream s)
        {
            // The reader is not disposed, because disposing it would also close s, which the
            // nested imports still read from.
            ushort distrCount = new BinaryReader(s).ReadUInt16();
            // Counts from 0 to 32 pass; 0 leaves the list unchanged.
            if (distrCount > 32) // Suppose that the system cannot contain more than 32 distributors
            {
                throw new Exception(CommonResources.Strings.VDISExceptionText);
            }

            for (int n = 0; n < distrCount; n++)
            {
                VRDistr distr = new VRDistr();
                distr.ImportFromBin(s);
                _distributors.Add(distr);
            }
        }
    }

    public class VRStrip
    {
        /// <summary>
        /// With Pack = 1 this header is 32 bytes: 4 + 2 + 4 + 2 + 2 + 18 reserved.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct VSTRHeader
        {
            public const uint VSTRHeaderIdentifier = 0x52545356; // VSTR
            public const int ReservedSize = 18;

            public uint header;
            public ushort stripIndex;
            public uint dataSize;

            /// <summary>
            /// Holds the AvTypes number: Init casts the enum to ushort and import casts it back.
            /// </summary>
            public ushort stripType;
            public ushort pixelCount;
            public fixed byte reserved[ReservedSize];

            public bool IsHeaderOk => header ==  VSTRHeaderIdentifier;

            public void Init(uint dataSize, ushort stripIndex, StripType.AvTypes stripType, ushort pixelCount)
            {
                this.header = VSTRHeaderIdentifier;
                this.stripIndex = stripIndex;
                this.dataSize = dataSize;
                this.stripType = (ushort)stripType;
                this.pixelCount = pixelCount;

                for (int n = 0; n < ReservedSize; n++)
                {
                    reserved[n] = 0;
                }
            }
        };

        StripType.AvTypes _type;
        ushort _stripIndex;
        List<PointF> _points = new List<PointF>();

        public VRStrip()
        {
        }

        public List<PointF> Points { get => _points; set => _points = value; }
        public StripType.AvTypes Type { get => _type; set => _type = value; }
        public ushort StripIndex { get => _stripIndex; set => _stripIndex = value; }

        public void ImportFromBin(Stream s)
        {
            VSTRHeader vstrHeader;
            if (!MarshalFileUtils.ReadStructFromStream<VSTRHeader>(s, out vstrHeader) || !vstrHeader.IsHeaderOk)
            {
                throw new Exception(CommonResources.Strings.VSTRIdentifierExceptionText);
            }

            // There is no range check, so a number with no AvTypes name still becomes Type, and
            // StripType.GetStrip would map it to NotSet.
            Type = (StripType.AvTypes)vstrHeader.stripType;
            StripIndex = vstrHeader.stripIndex;
            // Each point is two 4-byte floats, so 10 points need a dataSize of 80. This is checked
            // before any point is read.
            if (vstrHeader.dataSize != vstrHeader.pixelCount * 2 * 4)
            {
                throw new Exception(CommonResources.Strings.VSTRDataSizeExceptionText);
            }

            long pos = s.Position;
            // BinaryReader reads little-endian floats, and a stream that ends early throws
            // EndOfStreamException before the final size check.
            BinaryReader br = new BinaryReader(s);
            for (int n = 0; n < vstrHeader.pixelCount; n++)
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                _points.Add(new PointF(x, y));
            }

            if ((s.Position - pos) != vstrHeader.dataSize)
            {
                throw new Exception(CommonResources.Strings.VSTRDataSizeExceptionText);
            }
        }
    }
}
