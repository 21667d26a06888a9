/*
 * Fetches a file, or only its metadata, from an LEC3 device over UDP, and each call builds its own
 * LEC3Device aimed at the stored address and port. DownloadInfo sends a GetFileInfo request and
 * decodes the single reply into a struct. DownloadFile sends a DownloadFile request and reads the
 * confirm packet, whose header gives the byte count. It then keeps receiving packets into the
 * caller's stream until that count is reached or the device stays silent too long. Both calls
 * first clear the progress and status fields through Reset, so one instance should run one
 * transfer at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using FenbeRa.SystemUtils;
using System.Text;


namespace FenbeRa.LEDNET3
{
    public class LEC3FileDownloader
    {
        #region - Private -
        private IPAddress _ip;
        /// <summary>
        /// Byte count announced by the device in the dataSize field of the download confirm header;
        /// zero until a confirm has been parsed.
        /// </summary>
        private int _size_to_download = 0;
        /// <summary>
        /// Running total of payload bytes written to the stream by the receive loop; it never goes
        /// past _size_to_download because each packet is clamped.
        /// </summary>
        private int _downloaded_size = 0;
        private int _port = 9764;
        private long _confirmation_wait_timeout_ms = 10000L;
        /// <summary>
        /// Longest silence, in milliseconds, that DownloadFile accepts between two data packets
        /// before it gives up and returns false.
        /// </summary>
        private long _packet_recv_timeout_ms = 1000L;
        private string _status_text = String.Empty;

        #endregion

        public LEC3FileDownloader(IPAddress ip, int port = 9764)
        {
            _ip = ip;
            _port = port;
        }

        #region - Public -
        public long ConfirmationWaitTimeout
        {
            get => _confirmation_wait_timeout_ms;
            set => _confirmation_wait_timeout_ms = value;
        }

        public long PacketRecvTimeout
        {
            get => _packet_recv_timeout_ms;
            set => _packet_recv_timeout_ms = value;
        }
        public string StatusText { get => _status_text; }
        public int SizeToDownload { get => _size_to_download; }
        public int DownloadedSize { get => _downloaded_size; }

        /// <summary>
        /// Returns null on any failure (no connection, send error, no reply within one second,
        /// unparsable reply, or a reply with another command type); the reason is logged rather
        /// than stored in StatusText.
        /// </summary>
        public LEC3Structs.GetFileInfo? DownloadInfo(string filename)
        {
            Reset();

            var device = new LEC3Device();
            device.SetIP(_ip);
            device.SetUDPTarget(_port);
            device.SetCmdTimeout(5000);

            try
            {
                if (!device.EnsureConnected()) throw new Exception(EZLogger.Translate("failed to connect"));

                if (!device.WriteLEC3Cmd(LEC3Command.Commands.GetFileInfo, PackFilename(filename)))
                    throw new Exception(EZLogger.Translate("failed to send download info command"));

                byte[] recvBuffer;
                int recvSize;
                if (!device.TryRecvLEC3CmdPacket(out recvBuffer, out recvSize, 1000L))
                    throw new Exception(EZLogger.Translate("failed to receive download info command"));

                var recvPacket = new LEC3Command();
                if (!recvPacket.TryConvertFromRaw(recvBuffer, recvSize)) throw new Exception(EZLogger.Translate("failed to convert received buffer into data"));

                // The device must echo the GetFileInfo command type, so a stray packet of another
                // kind is rejected instead of being decoded as file info.
                if (recvPacket.CmdType != (uint)LEC3Command.Commands.GetFileInfo)
                    throw new Exception(EZLogger.Translate("wrong resp command received for download info"));

                // The reply payload is read as a GetFileInfo struct starting at offset 0 of
                // CmdData.
                return (LEC3Structs.GetFileInfo)MarshalUtils.ConvertByteToStruct(
                    recvPacket.CmdData, 0, typeof(LEC3Structs.GetFileInfo));
            }
            catch (Exception ex)
            {
                EZLogger.Error(EZLogger.Translate("LEC3FileDownloader::DownloadInfo ") + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Clears status and progress so that values from an earlier transfer do not leak into a
        /// new one; both public operations call it first.
        /// </summary>
        public void Reset()
        {
            _status_text = string.Empty;
            _size_to_download = 0;
            _downloaded_size = 0;
        }

        /// <summary>
        /// Returns true once the announced size has been written to s, and false on a receive
        /// timeout or an exception. On an exception StatusText holds the exception text; a timeout
        /// leaves StatusText empty.
        /// </summary>
        public bool DownloadFile(string filename, Stream s)
        {
            Reset();
            var device = new LEC3Device();
            device.SetIP(_ip);
            device.SetUDPTarget(_port);
            device.SetCmdTimeout(5000);

            int recv_size;
            try
            {
                if (!device.EnsureConnected()) throw new Exception(EZLogger.Translate("failed to connect"));

                // Throws if the confirm is missing or invalid, so the receive loop only starts
                // once _size_to_download is known.
                SendDownloadFileCmd(device, filename, s);

                var timeout_duration = new MeasureDuration(true);
                timeout_duration.ResetAndStart();
                while (true)
                {
                    var size = 0;
                    // Each attempt waits up to one second. Failed attempts only end the transfer
                    // once the silence measured since the last good packet exceeds
                    // PacketRecvTimeout.
                    if (!device.TryRecvLEC3CmdPacket(out var recv_buffer, out size, 1000L))
                    {
                        // timeout check
                        if (timeout_duration.MeasuredTime > PacketRecvTimeout) return false;
                        Thread.Sleep(1);
                        continue;
                    }
                    // Restarting the timer after every packet makes the timeout apply to gaps
                    // between packets, not to the whole transfer.
                    timeout_duration.ResetAndStart();
                    recv_size = size;
                    // Trims the last packet to the bytes still owed; for example, with 3000
                    // expected, 2800 already written and 1400 received, only 200 bytes are
                    // written.
                    if (_downloaded_size + recv_size > _size_to_download)
                    {
                        recv_size = _size_to_download - _downloaded_size;
                    }
                    s.Write(recv_buffer, 0, recv_size);
                    _downloaded_size += recv_size;

                    // The size check comes after the first receive, so even with a zero size the
                    // loop waits for one packet (writing nothing) or times out.
                    if (_downloaded_size >= _size_to_download) break;
                }

                // Reached only when the loop ended by reaching the size, so this status means the
                // device announced zero bytes.
                if (_size_to_download == 0) _status_text = EZLogger.Translate("nothing to downlaod");
            }
            catch (Exception ex)
            {
                _status_text = ex.ToString();
                return false;
            }

            return true;
        }
        #endregion

        #region - Private -
        /// <summary>
        /// Sends the DownloadFile request, waits up to one second for the confirm, and stores the
        /// announced size in _size_to_download through the out argument. The request carries the
        /// packed name and the current length of fs.
        /// </summary>
        private void SendDownloadFileCmd(LEC3Device zz, string filename, Stream fs)
        {
            var down_file_req = new LEC3Structs.UploadAnyFile
            {
                filename = LEC3Utils.PackFilename(filename),
                fileSize = (uint)fs.Length
            };
            EZLogger.Info(EZLogger.Translate("send LEC3Commands::DownloadFile"));
            zz.WriteLEC3Cmd(LEC3Command.Commands.DownloadFile, (MarshalUtils.ConvertStructureToByte(down_file_req)));

            // wait resp
            byte[] recv_buffer;
            int recv_size = 0;
            if (!zz.TryRecvLEC3CmdPacket(out recv_buffer, out recv_size, 1000L))
            {
                throw new Exception(EZLogger.Translate("failed to receive LEC3Commands::DownloadFile confirm"));
            }

            // Passing the field as the out argument means it is set to zero before validation, so
            // a rejected confirm leaves the size at zero.
            UnpackDownloadResp(recv_buffer, recv_size, out _size_to_download);

            // Any bytes after the first 12 of the confirm packet are written to the stream as
            // data; these bytes are not added to _downloaded_size.
            fs.Write(recv_buffer, 12, recv_size - 12);
        }

        /// <summary>
        /// Reads the confirm header in place through a pointer. It throws if the packet is shorter
        /// than an LEC3Cmd, has a bad header, or carries a command other than DownloadFileConfirm.
        /// </summary>
        private unsafe void UnpackDownloadResp(byte[] recv_buffer, int recv_size, out int size_to_download)
        {
            size_to_download = 0;

            // This length check must come before the pointer cast so that reading the header
            // fields stays inside the received bytes.
            if (recv_size < sizeof(LEC3Structs.LEC3Cmd))
            {
                throw new Exception(EZLogger.Translate("packet is too small"));
            }

            fixed (byte* recv_buffer_ptr = recv_buffer)
            {
                var pkt = (LEC3Structs.LEC3Cmd*)recv_buffer_ptr;
                if (!pkt->HeaderIsCorrect) throw new Exception(EZLogger.Translate("packet header is NOT correct"));
                if (pkt->cmd != (uint)LEC3Command.Commands.DownloadFileConfirm)
                {
                    throw new Exception(EZLogger.Translate("wrong reception of the confirmation command ") + pkt->cmd.ToString());
                }

                size_to_download = (int)pkt->dataSize;
                EZLogger.Info(EZLogger.Translate("Received download resp, size: ") + size_to_download.ToString());
            }
        }


        /// <summary>
        /// Converts the packed name to ASCII bytes for the GetFileInfo payload; ASCIIEncoding
        /// replaces any non-ASCII character with '?'.
        /// </summary>
        private static byte[] PackFilename(string filename)
        {
            var ascii_encoding = new ASCIIEncoding();
            var packed_filename = LEC3Utils.PackFilename(filename);
            return ascii_encoding.GetBytes(packed_filename);
        }

        #endregion
    }
}
