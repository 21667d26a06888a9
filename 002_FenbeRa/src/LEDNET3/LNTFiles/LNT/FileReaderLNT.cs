/*
 * Reads frames one at a time from a file that starts with a 32-byte LNTHeader, followed by frames
 * that each hold a 32-byte FrameHeader and frameSize data bytes. Init opens the file, checks the
 * header identifier and places the stream at the first frame. GetNextFrame then decodes frames in
 * order into RGBWFrame objects, and GotoFrame moves to a frame by walking the headers from the
 * start. The reader, parsed header and frame counter are shared state that Close resets, and
 * exceptions are caught and stored through SetLastError.
 */
using System.Drawing;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.VisualRepresentation;
using static FenbeRa.SystemUtils.MarshalFileUtils;
using System.IO;
using System;
using static FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using System.Linq;

namespace FenbeRa.LEDNET3.LNTFiles.LNT
{
    public class FileReaderLNT : ILNTFileReader
    {
        string m_LastError;
        public string LastError => m_LastError;
        void SetLastError(string p_lastError)
        {
            m_LastError = p_lastError;
        }

        /// <summary>
        /// Equals the packed size of LNTHeader (4 + 2 + 2 + 2 + 22 = 32 bytes), so the first
        /// FrameHeader begins here.
        /// </summary>
        public const int LFRMFromFileBeginOffset = 32;
        BinaryReader m_BR;
        LNTHeader? m_Header;
        /// <summary>
        /// Index of the frame that the next GetNextFrame call returns. It matches the stream
        /// position only when GetNextFrame advances it or GotoFrame sets it.
        /// </summary>
        int m_currentFrameToRead = 0;
  
        /// <summary>
        /// Reports 0 while no header is loaded, that is, before a successful Init or after Close.
        /// </summary>
        public int NumOfFrames => m_Header == null ? 0 : m_Header.Value.numOfFrames;


        public int FPS => m_Header == null ? 0 : m_Header.Value.fps;
        public int CurrentFrameToRead => m_currentFrameToRead;

        #region ILNTFileReader
        public Bitmap PreviewBitmap => null;

        public RGBWFrame GetNextFrame()
        {
            try
            {
         

                // Check if we dont exceed the number of frames in LNT(LN2F) file
                if (m_currentFrameToRead == m_Header.Value.numOfFrames)
                {
                    // The frame total from the header, not the stream length, decides when reading
                    // stops.
                    return null;
                }

                // Read a frame header from LNT(LN2F) file
                if (!ReadStructFromStream<FrameHeader>(m_BR.BaseStream, out var lframeHeader) || !lframeHeader.IsValid())
                {
                    return null;
                }

                // Import frame data from LNT(LN2F)
                var frame = new RGBWFrame();
                // frameSize counts only the padded data after the header, so the 32-byte
                // FrameHeader already read is not part of this buffer.
                var buffer = new byte[lframeHeader.frameSize];

                if (m_BR.Read(buffer, 0, lframeHeader.frameSize) != lframeHeader.frameSize)
                {
                    throw new Exception("!! Corrupted data of LN2F file");
                }

                using (var stream = new MemoryStream(buffer))
                {
                    frame.ImportFromLNT(stream);
                }
                // Advanced only after a full read and decode, so a failure leaves the counter
                // unchanged.
                m_currentFrameToRead++;

                return frame;
            }
            catch (Exception e)
            {
                SetLastError(e.Message);
                return null;
            }
        }

        public bool GotoFrame(int frameIndex)
        {
            try
            {
                if(m_Header == null)
                    return false;

                if(!MathUtils.IsInRange(frameIndex, 0, m_Header.Value.numOfFrames))
                    return false;

                // Frames differ in size, so the target is found by walking the headers from the
                // first frame. For frameIndex 2, header 0 is read and its data skipped, then
                // header 1 the same way, which leaves the stream on frame 2's header.
                m_BR.BaseStream.Seek(LFRMFromFileBeginOffset, SeekOrigin.Begin);

                // lets skip frame headers
                for (int i = 0; i < frameIndex; ++i)
                {
                    if (!ReadStructFromStream<FrameHeader>(m_BR.BaseStream, out var lframeHeader) || !lframeHeader.IsValid())
                    {
                        throw new Exception("!! Corrupted data of LN2F file");
                    }

                    // move to begin of next frame
                    m_BR.BaseStream.Seek(lframeHeader.frameSize, SeekOrigin.Current);
                }

                m_currentFrameToRead = frameIndex;
                return true;
            }
            catch (Exception e)
            {
                SetLastError(e.Message);
            }
            return false;
        }


        public VREthernet GetVisualRep()
        {
            return null;
        }

  
        public void Close()
        {
            SetLastError(string.Empty);

            m_Header = null;
            m_currentFrameToRead = 0;
            if (m_BR != null)
            {
                m_BR.Close();
                m_BR = null;
            }
        }

        public bool Init(string filename)
        {
            // Releasing any open file first lets the same reader be reused.
            Close();
            try
            {
                m_BR = new BinaryReader(File.Open(filename, FileMode.Open, FileAccess.Read));
                // Parse main LN2F header
                ParseHeader();
                m_currentFrameToRead = 0;
                // Seek to Frames[0]
                m_BR.BaseStream.Seek(LFRMFromFileBeginOffset, SeekOrigin.Begin);
            }
            catch (Exception e)
            {
                EZLogger.Error(e.ToString());
                SetLastError(e.Message);
                Close();
                return false;
            }

            return true;
        }

        private void ParseHeader()
        {
            if (!ReadStructFromStream<LNTHeader>(m_BR.BaseStream, out var lheader))
            {
                throw new Exception("Failed to read header");
            }

            if(!lheader.IsHeaderOk())
            {
                throw new Exception("Invalid LN2F file");
            }

            m_Header = lheader;
        }
        #endregion
    }
}
