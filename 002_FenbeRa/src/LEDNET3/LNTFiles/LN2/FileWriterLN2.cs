/*
 * Builds an LN2 file in two phases. Init creates the output file, a temporary frames file and a
 * VirepOP helper, and exports the visual representation to bytes. Each SaveFrame appends one
 * encoded frame to the temporary file and reports the running frame byte total to VirepOP. Close
 * writes the header, the visual representation, the optional preview section and VirepOP's block,
 * copies the buffered frames after them and deletes the temporary file. TempPath and
 * WriteOffsetsEveryNthFrame take effect only if set before Init, while FPS and the preview are
 * read at Close.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.SystemUtils;
using LN2Structs = FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs;

namespace FenbeRa.LEDNET3.LNTFiles.LN2
{
    using FileUtils = FenbeRa.SystemUtils.FileUtils;

    public class FileWriterLN2
    {
        public enum UsePreviewFormat
        {
            Jpg,
            Png
        }
        
        private string _lastError;
        private Bitmap _previewBitmap;
        /// <summary>
        /// Defaults to Jpg, the first enum member.
        /// </summary>
        private UsePreviewFormat _previewBitmapFormat;

        private string _tempPath;

        private string _inputFilename = "";
        private byte[] _virepInBytes;
        private int _totalFrames = 0;
        private int _totalFramesSize = 0;
        private BinaryWriter _outFileWriter;
        private string _tempFilenameForFrames;
        private FileStream _tempFileStreamForFrames;
        private FileStream _streamToOutFile;
        private BinaryWriter _tempWriterForFrames;
        private VirepOP _virepOp;
        private int _writeEveryNthFrame = 1;
        /// <summary>
        /// Stored as a ushort in the header at Close.
        /// </summary>
        private int _fps = 35;

        public FileWriterLN2()
        {
            
        }
        public string LastError => _lastError;

        private void SetLastError(string message)
        {
            _lastError = message;
        }

        public int FPS
        {
            get => _fps;
            set => _fps = value;
        }

        public Bitmap PreviewBitmap
        {
            get => _previewBitmap;
            set => _previewBitmap = value;
        }
        
        public UsePreviewFormat PreviewBitmapFormat
        {
            get => _previewBitmapFormat;
            set => _previewBitmapFormat = value;
        }

        public string TempPath
        {
            get => _tempPath;
            set => _tempPath = value;
        }

        public int WriteOffsetsEveryNthFrame
        {
            get => _writeEveryNthFrame;
            set => _writeEveryNthFrame = value;
        }

        public bool Init(string fileName, VREthernet vr)
        {
            try
            {
                _inputFilename = fileName;
                _streamToOutFile = File.Open(fileName, FileMode.Create, FileAccess.Write);
                _outFileWriter = new BinaryWriter(_streamToOutFile);

                // File names are appended to TempPath without a separator, so a custom TempPath
                // has to end with one.
                if (string.IsNullOrEmpty(TempPath))
                    TempPath = ImportantWindowsDirectories.GetTempPath();

                _tempFilenameForFrames = TempPath + "frames.bin";

                FileUtils.PreparePathOSDependingPath(ref _tempFilenameForFrames);
                // Created with FileMode.Create, so an existing frames.bin in the same folder is
                // overwritten.
                _tempFileStreamForFrames = File.Open(_tempFilenameForFrames, FileMode.Create, FileAccess.Write);
                _tempWriterForFrames = new BinaryWriter(_tempFileStreamForFrames);
                
                
                string virepL2Path = TempPath + "virep.l2db";
                FileUtils.PreparePathOSDependingPath(ref _tempFilenameForFrames);
                _virepOp = new VirepOP();
                // _writeEveryNthFrame is read here only, so WriteOffsetsEveryNthFrame set after
                // Init does not reach VirepOP.
                if (!_virepOp.Init(virepL2Path, _writeEveryNthFrame))
                {
                    throw new Exception(_virepOp.GetLastError());
                }
                
                WriteFROFHeader();
                
                // vr is exported once here, so later changes to it don't reach the file; a null vr
                // throws and lands in the cleanup below.
                _virepInBytes = vr.ExportToVIRE();
            }
            catch (Exception err)
            {
                _outFileWriter?.Close();
                _tempWriterForFrames?.Close();
                
                _virepOp?.Dispose();
                
                _tempFileStreamForFrames?.Close();
                _streamToOutFile?.Close();
                
                SetLastError(err.Message);
                return false;
            }

            return true;
        }

        public bool Close()
        {
            // Without a writer from Init there is nothing to finish, so false is returned and
            // LastError stays untouched.
            if (_outFileWriter == null)
                return false;

            try
            {
                if (_virepInBytes == null)
                    _virepInBytes = new byte[0];

                //write the ln2 header
                var prev = PreparePrev();
                
                // Bytes placed between the header and the first frame, stored as offsetToLFRM. The
                // reader adds the 32-byte header, so 200 + 0 + 64 gives 264 and the frames start
                // at byte 296.
                var filesize = (uint)(_virepInBytes.Length + prev.Length + _virepOp.GetBlockSize());

                var ln2Header = new LN2Structs.LN2Header();
                ln2Header.Init((uint)_totalFrames, (ushort)_fps, filesize);
                
                // The header is the first data in the output file; nothing was written to it
                // before Close.
                MarshalFileUtils.WriteStructToStream(_outFileWriter.BaseStream, ln2Header);
                
                if(_virepInBytes.Length > 0)
                    _outFileWriter.Write(_virepInBytes);
                
                //Write prev and the frame offsets
                _outFileWriter.Write(prev);

                if (_virepOp.GetBlockSize() > 0 )
                {
                    _virepOp.WriteBlockToStream(_outFileWriter);
                }
                
                // The temporary file was opened for writing with the default FileShare.None, so it
                // must be closed before it can be reopened for reading.
                _tempWriterForFrames.Close();

                //read the frame data back into stream to output file
                var fr = new BinaryReader(File.Open(_tempFilenameForFrames, FileMode.Open, FileAccess.Read));
                // Frames land after every other section, in the order SaveFrame received them.
                FileUtils.CopyFileContent(fr, _outFileWriter, 0L);
                fr.Close();
                
                _outFileWriter.Close();
                _tempFileStreamForFrames.Close();
                _streamToOutFile.Close();

                File.Delete(_tempFilenameForFrames);
                
                _virepOp.Dispose();
            }
            catch (Exception err)
            {
                SetLastError(err.Message);
                return false;
            }

            return true;
        }

        public bool SaveFrame(RGBWFrame frame)
        {
            try
            {
                // Only the first UsedLength bytes of the exported buffer hold frame data, so only
                // those are written.
                var lfrm = frame.ExportToLN2LFRM();

                //Store in tmp file, getting the Total size of Frames
                _tempWriterForFrames.Write(lfrm.Array, (int)0, (int)lfrm.UsedLength);

                //Increase total frames and the offset position in file
                _totalFrames++;
                _totalFramesSize += lfrm.UsedLength;

                // VirepOP gets the cumulative frame byte count after every frame, starting from 0
                // at Init.
                WriteFROFHeader();

            }
            catch (Exception err)
            {
                SetLastError(err.Message);
                return false;
            }

            return true;
        }

        private void WriteFROFHeader()
        {
            _virepOp.UpdateSizeOfFrames((uint)_totalFramesSize);
        }

        private byte[] PreparePrev()
        {
            // Without a preview, no PREV section is written and it adds 0 to the frame offset.
            if (PreviewBitmap == null)
                return new byte[0];
            
            var format = System.Drawing.Imaging.ImageFormat.Jpeg;
            var imgpastype = LN2Structs.PREVHeader.ImageTypeJpg;
            if (PreviewBitmapFormat == UsePreviewFormat.Png)
            {
                format = System.Drawing.Imaging.ImageFormat.Png;
                imgpastype = LN2Structs.PREVHeader.ImageTypePng;
            }

            var ms = new MemoryStream();
            PreviewBitmap.Save(ms, format);
            var dataInBytes = ms.ToArray();

            var tempPrev = new LN2Structs.PREVHeader();
            tempPrev.Init(imgpastype, (UInt32)dataInBytes.Length);

            var tempSec = new LN2Structs.LN2Section();
            // The section size covers the 16-byte PREVHeader plus the image, so a 1000-byte JPEG
            // gives size 1016 and a returned array of 1048 bytes, counting the 32-byte section
            // struct in front.
            tempSec.Init(LN2Structs.PREVSectionHeader, (UInt32)(dataInBytes.Length + Marshal.SizeOf(typeof(LN2Structs.PREVHeader))));

            var out1 = new MemoryStream();
            MarshalFileUtils.WriteStructToStream(out1, tempSec);
            MarshalFileUtils.WriteStructToStream(out1, tempPrev);
            out1.Write(dataInBytes, 0, dataInBytes.Length);
            
            return out1.ToArray();
        }
    }
}
