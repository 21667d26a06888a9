using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.LNTFiles.LN2
{
    /// <summary>
    /// Collects the FROF section of an LN2 file: the offset of every Nth frame counted from the
    /// first frame, as the writer reports the running size of the frames written so far.
    /// </summary>
    public class VirepOP : IDisposable
    {
        private readonly List<uint> _offsets = new List<uint>();
        private string _path;
        private int _everyNthFrame = 1;
        private int _reported;
        private string _lastError = string.Empty;

        public bool Init(string path, int everyNthFrame)
        {
            if (everyNthFrame < 1)
            {
                _lastError = "everyNthFrame must be 1 or more";
                return false;
            }
            _path = path;
            _everyNthFrame = everyNthFrame;
            _offsets.Clear();
            _reported = 0;
            return true;
        }

        public string GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// Called with the running size before each frame; every Nth call keeps it as that frame's
        /// offset.
        /// </summary>
        public void UpdateSizeOfFrames(uint sizeOfFrames)
        {
            if (_reported % _everyNthFrame == 0)
            {
                _offsets.Add(sizeOfFrames);
            }
            _reported++;
        }

        /// <summary>
        /// Bytes WriteBlockToStream writes: the section header, the FROF header and 4 bytes per
        /// offset; 0 when no offset was kept.
        /// </summary>
        public int GetBlockSize()
        {
            if (_offsets.Count == 0)
            {
                return 0;
            }
            return Marshal.SizeOf(typeof(LN2Structs.LN2Section)) + Marshal.SizeOf(typeof(LN2Structs.FROFHeader)) + _offsets.Count * sizeof(uint);
        }

        public void WriteBlockToStream(BinaryWriter bw)
        {
            var section = new LN2Structs.LN2Section();
            section.Init(LN2Structs.FROFSectionHeader, (uint)(GetBlockSize() - Marshal.SizeOf(typeof(LN2Structs.LN2Section))));
            var header = new LN2Structs.FROFHeader();
            header.Init((uint)_offsets.Count, (uint)_everyNthFrame);
            MarshalFileUtils.WriteStructToStream(bw.BaseStream, section);
            MarshalFileUtils.WriteStructToStream(bw.BaseStream, header);
            foreach (var offset in _offsets)
            {
                bw.Write(offset);
            }
        }

        public void Dispose()
        {
            _offsets.Clear();
        }
    }
}
