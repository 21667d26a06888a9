/*
 * Holds a whole frame as a list of distributors and serializes it as a 2-byte distributor count
 * followed by each distributor's bytes. ExportRawRGBW writes the distributors in LN2 form and
 * ExportRawRGB writes them in LNT form. The two imports read the same layout back, passing the
 * stream to each new distributor in turn. ExportToLN2LFRM wraps the LN2 raw frame with
 * LEC3Crypter, with UseCrypt off, and puts an LN2Section header of type LFRM in front.
 */
using static FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs;
using static FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FenbeRa.LEDNET3.FrameConstruct
{
    public class RGBWFrame
    {
        private List<RGBWDistributor> _distributors = new List<RGBWDistributor>();
        private ByteArray _buffer = new ByteArray();


        public RGBWFrame()
        {
        }

        public void Clear()
        {
            this._distributors.Clear();
            this._buffer.Clear();
        }
        /// <summary>
        /// Distributors with Strips, Pixels
        /// </summary>
        public List<RGBWDistributor> Distributors { get => this._distributors; set => this._distributors = value; }

        public void AddOutput(RGBWDistributor distr)
        {
            this._distributors.Add(distr);
        }

        public void ImportFromLN2(System.IO.Stream s)
        {
            // BinaryReader reads the count little-endian. The reader is not disposed, so the
            // stream stays open for the distributors that read after it.
            BinaryReader _reader = new BinaryReader(s);
            UInt16 _distributorCount = _reader.ReadUInt16();

            // A count above 32 rejects the stream before any distributor is read. Imported
            // distributors are added to those already in the list.
            if (_distributorCount > 32)
            {
                throw new Exception("Error");
            }

            for (int i = 0; i < _distributorCount; i++)
            {
                RGBWDistributor _distributor = new RGBWDistributor();
                _distributor.ImportFromLN2(s);
                this._distributors.Add(_distributor);
            }
        }
        public void ImportFromLNT(System.IO.Stream s)
        {
            BinaryReader _reader = new BinaryReader(s);
            UInt16 _distributorCount = _reader.ReadUInt16();

            if (_distributorCount > 32)
            {
                throw new Exception("Error");
            }

            for (int i = 0; i < _distributorCount; i++)
            {
                RGBWDistributor _distributor = new RGBWDistributor();
                _distributor.ImportFromLNT(s);
                this._distributors.Add(_distributor);
            }
        }
        public ByteArray ExportToLN2LFRM()
        {
            ByteArray _frameRaw = this.ExportRawRGBW();

            LEC3Crypter _LEC3Encrypter = new LEC3Crypter() { UseCrypt = false };
            ByteArray _data = _LEC3Encrypter.CreateCRPTCmd(_frameRaw.ToArray());

            LN2Section _header = new LN2Section();
            // The section length is the UsedLength of the wrapped data, not of the raw frame. The
            // section header bytes come first in the result.
            _header.Init((UInt32)LN2SectionTypes.LFRM, (UInt32)_data.UsedLength);

            ByteArray _ret = new ByteArray();

            _ret.Append(MarshalUtils.ConvertStructureToByte(_header));
            _ret.Append(_data);

            return _ret;
        }
        public ByteArray ExportRawRGBW()
        {
            // The buffer is cleared first, so the count lands at offset 0. Because this same
            // buffer is returned, a later export overwrites an earlier result.
            this._buffer.Clear();

            // The count is cast to UInt16 and written by BitConverter in the host's byte order. On
            // little-endian hosts this matches the little-endian BinaryReader used by the imports.
            UInt16 _distrCount = (UInt16)this._distributors.Count;
            this._buffer.Append(BitConverter.GetBytes(_distrCount));

            this._distributors.ForEach(_distributor =>
            {
                this._buffer.Append(_distributor.ExportToLN2());
            });

            return this._buffer;
        }

        public ByteArray ExportRawRGB()
        {
            this._buffer.Clear();

            UInt16 _distrCount = (UInt16)this._distributors.Count;
            this._buffer.Append(BitConverter.GetBytes(_distrCount));

            this._distributors.ForEach(_distributor =>
            {
                // Uses each distributor's LNT export, so this is the layout that ImportFromLNT
                // reads.
                this._buffer.Append(_distributor.ExportToLNT());
            });

            return this._buffer;
        }
    }
}
