/*
 * Opens an LN2 file and decodes its LED frames one at a time through a single BinaryReader, whose
 * stream position is the state all methods share. Init checks the LN2Header, walks the sections
 * between the header and the frame area (visual representation, offset list, preview image) and
 * leaves the stream at the first frame. GetNextFrame decodes one frame section per call and
 * advances _currentFrame. GotoFrame rewinds to the frame area and skips whole frame sections to
 * reposition. Init must succeed before frames are read, and Close resets the state so Init can run
 * again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using LA = FenbeRa.Mathematics.MathUtils;

namespace FenbeRa.LEDNET3.LNTFiles.LN2
{
    public class FileReaderLN2 : ILNTFileReader
    {
        /// <summary>
        /// Public and writable; ReadHeader compares the file version against this field after the
        /// struct's own check, so setting it below LN2Header.Version rejects newer files.
        /// </summary>
        public ushort SupportedVersion = LN2Structs.LN2Header.Version;
        
        private string _lastError;
        private BinaryReader _reader;
        private LN2Structs.LN2Header? _header;
        /// <summary>
        /// 32 with Pack = 1; the frames start this many bytes plus offsetToLFRM into the file.
        /// </summary>
        private int _headerSize = Marshal.SizeOf(typeof(LN2Structs.LN2Header));
        private VREthernet _virep;
        private Bitmap _previewBitmap;
        /// <summary>
        /// Index of the frame the next GetNextFrame call decodes; it has to stay in step with the
        /// stream position.
        /// </summary>
        private int _currentFrame;
        
        public FileReaderLN2()
        {
            
        }
        public string LastError => _lastError;

        private void SetLastError(string message)
        {
            _lastError = message;
        }
        
        public int NumOfFrames => _header == null ? 0 : (int)_header.Value.numOfFrames;
        public int FPS => _header == null ? 0 : _header.Value.fps;

        public int CurrentFrameToRead => _currentFrame;
        public Bitmap PreviewBitmap => _previewBitmap;
        
        public RGBWFrame GetNextFrame()
        {
            try
            {
                // Stops at the header's frame count. Before a successful Init, _header is null and
                // .Value throws, which the catch turns into a null result.
                if (_currentFrame == _header.Value.numOfFrames)
                    return null;

                //Try read in the the next header
                if (!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Section>(_reader.BaseStream, out var lfrm))
                    return null;

                //Is it a lfrm?
                if (lfrm.header != LN2Structs.FRAMESectionHeader)
                    return null;

                //------------- Start to read in the lfrm -------------

                var frame = new RGBWFrame();
                
                // The section struct is already consumed, so the frame payload is taken from the
                // current stream position; the next call starts wherever this reader leaves the
                // stream.
                var ln2br = new LN2BinFileReader();
                ln2br.SetSourceStream(_reader.BaseStream);

                //Import the base representation of the rgbw stuff
                using (var stream = new MemoryStream(ln2br.GetDataAsStreamByteArray()))
                    frame.ImportFromLN2(stream);

                // Counted only after a successful decode; on an exception the count stays as it
                // was and null is returned with LastError set.
                _currentFrame++;
                
                return frame;
                
            }
            catch (Exception err)
            {
                SetLastError(err.Message);
                return null;
            }
        }

        public bool GotoFrame(int frameIndex)
        {
            try
            {
                // Rejects calls before Init and any index that fails LA.IsInRange against 0 and
                // numOfFrames.
                if (_header == null || !LA.IsInRange(frameIndex, 0f, _header.Value.numOfFrames))
                    return false;

                _reader.BaseStream.Seek(GetOffsetToFrames(), SeekOrigin.Begin);

                // Each pass reads one 32-byte section struct and skips its size in payload bytes.
                // For frameIndex 2 it passes frames 0 and 1 and stops on frame 2's section struct,
                // which GetNextFrame then reads.
                for (var i = 0; i < frameIndex; i++)
                {
                    if (!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Section>(_reader.BaseStream, out var lfrm) ||
                        lfrm.header != LN2Structs.FRAMESectionHeader)
                    {
                        throw new Exception("Found a bad Frame Header which is bad!!! This might be a bug. Please report at https://bugs.example !");
                    }

                    var seekOffset = lfrm.size;

                    _reader.BaseStream.Seek(seekOffset, SeekOrigin.Current);
                }

                // Reached only when every skip succeeded; on failure _currentFrame keeps its old
                // value while the stream may sit partway through the frame area.
                _currentFrame = frameIndex;

                return true;
            }
            catch (Exception err)
            {
                SetLastError(err.Message);
            }

            return false;

        }

        public VREthernet GetVisualRep()
        {
            return _virep;
        }

        /// <summary>
        /// Empties LastError and drops the header, so NumOfFrames and FPS report 0 until the next
        /// Init.
        /// </summary>
        public void Close()
        {
            SetLastError(String.Empty);
            
            _reader?.Close();
            _header = null;
            _virep = null;
            _currentFrame = 0;
            _reader = null;
        }

        public bool Init(string filename)
        {
            //If there is still a old state around, close it.
            Close();

            try
            {
                // Opened read-only; any failure below is logged in full and the reader is closed
                // again, returning false.
                _reader = new BinaryReader(File.Open(filename, FileMode.Open, FileAccess.Read));
                
                ReadHeader();
                ReadVIRE();

                _currentFrame = 0;
                // ReadVIRE can stop past the frame start if a section overruns it, so the position
                // is set from the header instead.
                _reader.BaseStream.Seek(GetOffsetToFrames(), SeekOrigin.Begin);
            }
            catch (Exception err)
            {
                EZLogger.Error(err.ToString());
                SetLastError(err.Message);
                Close();
                return false;
            }

            return true;
        }

        private void ReadHeader()
        {
            //Read LN2Header
            if (!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Header>(_reader.BaseStream, out var header))
                throw new Exception($"Not able to read in file, bad header!");

            if (!header.IsHeaderAndVersionOk())
                throw new Exception($"Not able to read in file, bad header!");

            if(header.version > SupportedVersion)
                throw new Exception($"Unsupported file version {header.version}. Supported up to {LN2Structs.LN2Header.Version}");

            _header = header;
        }

        private void ReadVIRE()
        {
            // offsetToLFRM counts from the end of the header, so the loop covers just the region
            // before the first frame; for a 200-byte region it runs while the position is below
            // 232.
            while (_reader.BaseStream.Position < _headerSize + _header.Value.offsetToLFRM)
            {
                //Read in a new header
                var header = (LN2Structs.LN2Section)MarshalFileUtils.ReadStructFromStream(_reader.BaseStream, typeof(LN2Structs.LN2Section));

                // Known sections are consumed by their handlers; any other identifier is skipped
                // by the section's size field.
                if (!ProcessMiscSection(header))
                {
                    //We dont know how to handle it, so skip to next
                    _reader.BaseStream.Seek(header.size, SeekOrigin.Current);
                }

                // Reaching the end of the stream inside the section region is treated as a corrupt
                // file.
                if (_reader.BaseStream.Position >= _reader.BaseStream.Length)
                    throw new Exception($"Bad File!");
            }
        }

        /// <summary>
        /// Returns true only when one of the three handlers has read the section content.
        /// </summary>
        private bool ProcessMiscSection(LN2Structs.LN2Section header)
        {
            if (header.header == LN2Structs.VIRESectionHeader)
            {
                ReadVIRepresentation();
                return true;
            }

            if (header.header == LN2Structs.FROFSectionHeader)
            {
                ReadFROFOffsetList();
                return true;
            }

            if (header.header == LN2Structs.PREVSectionHeader)
            {
                ReadPREv();
                return true;
            }

            return false;
        }

        private void ReadVIRepresentation()
        {
            var ln2br = new LN2BinFileReader();
            ln2br.SetSourceStream(_reader.BaseStream);
            _virep = new VREthernet();

            using(var stream = new MemoryStream(ln2br.GetDataAsStreamByteArray()))
                _virep.ImportFromBin(stream);
        }

        private void ReadFROFOffsetList()
        {
            // The offset table is not kept: after the FROFHeader the reader seeks past
            // numOfOffsets four-byte entries, so 10 offsets skip 40 bytes.
            var h = (LN2Structs.FROFHeader)MarshalFileUtils.ReadStructFromStream(_reader.BaseStream, typeof(LN2Structs.FROFHeader));

            //Skip the data, dont care for it at the moment.
            _reader.BaseStream.Seek(h.numOfOffsets * sizeof(UInt32), SeekOrigin.Current);
        }

        private void ReadPREv()
        {
            var h = (LN2Structs.PREVHeader)MarshalFileUtils.ReadStructFromStream(_reader.BaseStream, typeof(LN2Structs.PREVHeader));

            // Rejects an image size larger than the bytes left in the stream before allocating the
            // buffer.
            if (h.imageDataSize > _reader.BaseStream.Length - _reader.BaseStream.Position)
                throw new Exception($"Bad File!");

            var imdata = new byte[h.imageDataSize];
            _reader.BaseStream.Read(imdata, 0, (int)h.imageDataSize);
            
            // Left undisposed; a Bitmap created from a stream needs that stream open for the
            // Bitmap's lifetime.
            var memStream = new MemoryStream(imdata);
            _previewBitmap = new Bitmap(memStream);
        }

        private int GetOffsetToFrames()
        {
            // Same value as _headerSize + offsetToLFRM; an offsetToLFRM of 264 gives 296.
            return (int)_header.Value.offsetToLFRM + Marshal.SizeOf(typeof(LN2Structs.LN2Header));
        }
    }
}
