/*
 * Writes frames into a file laid out as a 32-byte LNTHeader followed by frames, each a FrameHeader
 * plus its data padded to 8 bytes. Init writes a zeroed header placeholder, and SaveFrame queues
 * each frame. FlushData writes the oldest frame only once eight are queued, because each written
 * header stores offsets covering itself and the following frames. Close drains the queue and then
 * overwrites the placeholder with the final frame count and FPS.
 */
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static FenbeRa.LEDNET3.LNTFiles.LNT.LNTStructs;


namespace FenbeRa.LEDNET3.LNTFiles.LNT
{
    public class FileWriterLNT
    {
        string m_LastError;
        public string LastError => m_LastError;
        void SetLastError(string p_lastError)
        {
            m_LastError = p_lastError;
        }

        long file_LNT_header_pos;
        int num_of_frames = 0;
        System.IO.BinaryWriter bw;
        List<FrameHeader> fillerHeaders = new List<FrameHeader>();
        List<ByteArray> filler = new List<ByteArray>();
        int m_FPS = 35;

      

        public int FPS { get => m_FPS; set => m_FPS = value; }


        public bool Init(string fileName)
        {
            try
            {
                bw = new BinaryWriter(File.Open(fileName, FileMode.Create, FileAccess.Write));
                // Write placeholder for LEDNHeader
                bw.Write(new byte[Marshal.SizeOf(typeof(LNTHeader))]);
                file_LNT_header_pos = bw.BaseStream.Length - Marshal.SizeOf(typeof(LNTHeader));
            }
            catch (Exception e)
            {
                SetLastError(e.Message);
                return false;
            }

            return true;
        }

        public void Close()
        {
            // Flush remained filler
            while (filler.Count > 0)
                FlushData(true);

            // seek to header
            bw.Seek(0, System.IO.SeekOrigin.Begin);
            // Create LNTHeader
            var header = new LNTHeader();
            header.Init((ushort)num_of_frames, (ushort)FPS, 8);
            // write header
         
            MarshalFileUtils.WriteStructToStream<LNTHeader>(bw.BaseStream, header);
  
            bw.Close();
        }


        public bool SaveFrame(RGBWFrame frame)
        {
            try
            {
                var buffer = frame.ExportRawRGB();
                // Padding adds 8 - UsedLength % 8 bytes, so 100 becomes 104 and an already aligned
                // 96 also gains a full 8 bytes, becoming 104.
                int length_to_serialize = buffer.UsedLength;
                //  Frames size have to be 8B aligned from begin offset
                length_to_serialize += (8 - buffer.UsedLength % 8);

                var total_frame_size = Marshal.SizeOf(typeof(FrameHeader)) + length_to_serialize;
                // Header plus padded data must not exceed ushort.MaxValue; frameSize itself holds
                // only the padded data length.
                if (total_frame_size > ushort.MaxValue)
                    throw new Exception("!! Frame data too big " + total_frame_size);

                var ba = new ByteArray();
                var dataFillerheader = new FrameHeader();
                dataFillerheader.Init((ushort)length_to_serialize);

                fillerHeaders.Add(dataFillerheader);
                ba.Append(buffer);
                // Pad to 8B aligned
                ba.AppendZeros(length_to_serialize - buffer.UsedLength);

                // store data to proccess it later
                filler.Add(ba);

                // Try to form filler frame (8 frames)
                FlushData(false);

                num_of_frames++;

            }
            catch (Exception e)
            {
                SetLastError(e.Message);
                return false;
            }
            return true;
        }


        void FlushData(bool flushAll)
        {
            // Waiting for eight queued frames lets the oldest header describe itself and the seven
            // frames after it. flushAll skips the wait so that Close can write the remaining
            // frames.
            if (!flushAll && filler.Count < 8)
                return;

            ByteArray ba = filler[0];
            FrameHeader headerFillerFrame = fillerHeaders[0];
            int dataOffset = 0;

            for (int i = 0; i < 8; ++i)
            {
                if (i >= filler.Count)
                    break;

                // offsets[i] is the running size from the oldest frame's header to the end of
                // queued frame i, in 8-byte units. With 104-byte data each frame takes 136 bytes,
                // which gives 17, 34, 51 and so on. Both parts are multiples of 8, so the division
                // is exact, and slots past the end of the queue stay 0.
                dataOffset += Marshal.SizeOf(typeof(FrameHeader)) + filler[i].UsedLength;

                headerFillerFrame.offsets[i] = (ushort)(dataOffset / 8);
            }

            bw.Write(MarshalUtils.ConvertStructureToByte(headerFillerFrame));
            bw.Write(ba.Array, 0, ba.UsedLength);

            // Each call writes one frame, so the queue shrinks by one.
            filler.RemoveAt(0);
            fillerHeaders.RemoveAt(0);
        }
    }
}
