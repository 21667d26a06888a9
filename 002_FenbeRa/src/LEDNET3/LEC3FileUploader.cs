/*
 * Pushes a list of named streams to an LEC3 device over UDP, one file after another on a single
 * connection. For each file it sends an UploadFile command holding the packed name and length,
 * streams the content in 1400-byte packets, then waits for a two-byte reply whose first byte is
 * the upload result. While sending, it polls from time to time for an early UploadFile packet and
 * treats one as the device rejecting the transfer. Progress, status text and the final result are
 * kept in fields readable through properties. Subscribers hear of byte progress, finished files
 * and errors through three events.
 */
using FenbeRa.SystemUtils;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using FenbeRa;

namespace FenbeRa.LEDNET3
{
    public class LEC3FileUploader : ILEC3FileUploader
    {
        #region - Private -
        private string _status_text;
        private bool _end_status;
        /// <summary>
        /// Starts each run as Err and becomes Ok only when a file's confirm reply says so, so after
        /// a run it reflects the last confirm received.
        /// </summary>
        private LEC3Structs.UploadError _upload_error_status;
        private long _upload_duration_ms = 0;
        /// <summary>
        /// Reused receive buffer for both the mid-transfer error poll and the end-of-file confirm.
        /// </summary>
        private byte[] _file_data_buffer = new byte[4096];
        private float _perc_finish = 0f;
        private Action<int, int> UploadedDataDelegate;
        private Action<string, int> UploadedFileDelegate;
        private Action<string, int, string> ErrorDelegate;
        private IPAddress _ip;
        private int _port = 9764;
        private int _recv_packet_size;
        private long _send_timeout_ms = 2000L;
        /// <summary>
        /// Set by Stop and checked before every data packet; UploadMultipleFiles clears it at the
        /// start, so a Stop issued before the call has no effect.
        /// </summary>
        private bool _force_stop = false;
        private long _confirmation_wait_timeout_ms = 2000L;
        public LEC3FileUploader(IPAddress ip, int port = 9764)
        {
            _ip = ip;
            _port = port;
        }
        #endregion

        #region - Public -
        public long ConfirmationWaitTimeout
        {
            get { return _confirmation_wait_timeout_ms; }
            set {  _confirmation_wait_timeout_ms = value; }
        }

        public string StatusText { get => _status_text; set => _status_text = value; }
        public bool EndStatus { get => _end_status; set => _end_status = value; }
        public IPAddress IP { get => _ip; }
        public int Port { get => _port; }
        public LEC3Structs.UploadError EndUploadStatus { get => _upload_error_status; set => _upload_error_status = value; }
        public long UploadDurationMs { get => _upload_duration_ms; set => _upload_duration_ms = value; }
        public long SendTimeout { get => _send_timeout_ms; set => _send_timeout_ms = value; }
        public float PercFinish { get => _perc_finish; set => _perc_finish = value; }
        public void Stop() { _force_stop = true; }

        /// <summary>
        /// An empty list returns at once without resetting any status fields. A failure on one file
        /// reports it, then skips the remaining files; a connection failure skips everything and
        /// leaves EndStatus false.
        /// </summary>
        public void UploadMultipleFiles(List<(string, Stream)> items)
        {
            if (items.Count == 0) return;
            _force_stop = false;
            _status_text = string.Empty;
            _upload_error_status = LEC3Structs.UploadError.Err;
            _end_status = false;
            _perc_finish = 0f;

            var duration = new MeasureDuration(true);
            var device = new LEC3Device();
            device.SetIP(_ip);
            device.SetUDPTarget(_port);
            device.SetCmdTimeout(5000);
            try
            {
                if (!device.EnsureConnected()) throw new Exception(EZLogger.Translate("failed to connect"));

                // total size
                var total_size = 0;
                for (var j = 0; j < items.Count; j++)
                {
                    var (name, fs) = items[j];
                    total_size += (int)fs.Length;
                }

                var send_size = 0;
                for (var item_idx = 0; item_idx < items.Count; item_idx++)
                {
                    var (name, fs) = items[item_idx];
                    // Fraction of the batch finished before this file, counting each file as an
                    // equal share regardless of its size.
                    var perc = (float)item_idx / (float)items.Count;

                    var upload_req = new LEC3Structs.UploadAnyFile
                    {
                        filename = LEC3Utils.PackFilename(name),
                        fileSize = (uint)fs.Length
                    };

                    var cmd = new LEC3Command { CmdType = (uint)LEC3Command.Commands.UploadFile, CmdData = MarshalUtils.ConvertStructureToByte(upload_req) };
                    try
                    {
                        // The start command and data go out through the base device's raw Send,
                        // with its disconnect timeout set to zero for the transfer.
                        device.GetBaseDevice().DisconnectTimeout = 0L;
                        if (!device.GetBaseDevice().Send(cmd.ConvertToRaw(), 0)) throw new Exception(EZLogger.Translate("failed to send the start command"));

                        const int SEND_PACKET_SIZE = 1400;
                        var file_data = new byte[SEND_PACKET_SIZE];

                        // file data send
                        var file_send_size = 0u;
                        var measure_duration = new MeasureDuration(true);
                        while (file_send_size < upload_req.fileSize)
                        {
                            if (_force_stop) throw new Exception(EZLogger.Translate("Stop"));

                            // Manage Events and check connection
                            if (measure_duration.MeasuredTime > 1000)
                            {
                                if (!device.GetBaseDevice().IsConnected) throw new Exception(EZLogger.Translate("timeout"));
                                measure_duration.ResetAndStart();
                                if (device.TryRecvLEC3CmdPacket(_file_data_buffer, out _recv_packet_size, 0) == true)
                                {
                                    var err_packet = new LEC3Command();
                                    if (err_packet.TryConvertFromRaw(_file_data_buffer, _recv_packet_size))
                                    {
                                        if (err_packet.CmdType == (uint)LEC3Command.Commands.UploadFile)
                                        {
                                            var errStr = string.Empty;
                                            if (err_packet.CmdData.Length >= 2)
                                            {
                                                errStr = EnumUtils.GetEnumDescription((LEC3Structs.UploadError)err_packet.CmdData[0]);
                                            }
                                            throw new Exception(EZLogger.Translate("Error occurred during upload: ") + errStr + EZLogger.Translate(" (wrong packet)"));
                                        }
                                    }
                                }
                            } // Manage Events

                            var statusRead = fs.Read(file_data, 0, file_data.Length);
                            // A zero-byte read means the stream ended before the announced
                            // fileSize was sent, so the transfer cannot finish.
                            if (statusRead == 0) throw new Exception(EZLogger.Translate("zero bytes to send"));

                            var data_to_send = file_data;
                            // A short read is copied into an exact-size array so that stale bytes
                            // from the previous packet are not sent after the real data.
                            if (statusRead < file_data.Length)
                            {
                                data_to_send = new byte[statusRead];
                                for(var i= 0;i < statusRead; i++)
                                {
                                    data_to_send[i] = file_data[i];
                                }
                            }
                            var dataSend_tmr = new MeasureDuration(true);
                            // Send is retried until it succeeds, yielding the thread between
                            // tries, and gives up once _send_timeout_ms has passed since this
                            // packet was first offered.
                            while (!device.GetBaseDevice().Send(data_to_send, 0))
                            {
                                Thread.Sleep(0);
                                if (dataSend_tmr.MeasuredTime > _send_timeout_ms) throw new Exception(EZLogger.Translate("timeout"));
                            }

                            file_send_size += (uint)data_to_send.Length;

                            Uploaded(send_size + (int)file_send_size, total_size);
                            _status_text = name + EZLogger.Translate(" [sent byte: ") + file_send_size.ToString() + EZLogger.Translate("] size: ") + upload_req.fileSize.ToString();
                            // Percentage of the whole batch; for example, with 4 files, item_idx 1
                            // and 700 of 1400 bytes sent, it is 100 × (0.25 + 0.5 × 0.25) = 37.5.
                            _perc_finish = 100f * (perc + ((float)file_send_size / (float)upload_req.fileSize) * (1f / items.Count));
                        } // while (file_send_size < upload_req.fileSize)
                        send_size += (int)upload_req.fileSize;

                        new LEC3Command();
                        _status_text = EZLogger.Translate("Waiting Resp");
                        // The confirm must arrive within the device's command timeout and must be
                        // an UploadFile packet with exactly two data bytes, the first being the
                        // UploadError result.
                        if (!device.TryRecvLEC3CmdPacket(_file_data_buffer, out _recv_packet_size, device.GetCmdTimeout())) throw new Exception(EZLogger.Translate("failed to receive upload confirm ACK"));
                        var packet = new LEC3Command();
                        if (!packet.TryConvertFromRaw(_file_data_buffer, _recv_packet_size) || packet.CmdType != (uint)LEC3Command.Commands.UploadFile || packet.CmdData.Length != 2) throw new Exception(EZLogger.Translate("wrong packet received"));
                        _upload_error_status = (LEC3Structs.UploadError)packet.CmdData[0];
                        if (_upload_error_status != LEC3Structs.UploadError.Ok)
                        {
                            throw new Exception(EZLogger.Translate("Error occurred during upload: ") + name + " upload_status: " + _upload_error_status.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        EZLogger.Error(ex.ToString());
                        _status_text = EZLogger.Translate("failed ") + _ip.ToString() + EZLogger.Translate("] reason: ") + ex.Message;
                        ErrorOccurred(name, item_idx, ex.Message);
                        break;
                    }
                    finally
                    {
                        // Fires for every file that was attempted, whether it succeeded or failed,
                        // and passes the item index as the second argument.
                        UploadedFile(name, item_idx);
                    }
                } // for (var item_idx = 0; item_idx < items.Count; item_idx++)

                _upload_duration_ms = duration.MeasuredTime;
                // Set whenever the loop ends, including after a per-file failure, so callers need
                // EndUploadStatus and StatusText to tell success from failure.
                _end_status = true;
                _perc_finish = 100f;
            }
            catch (Exception ex)
            {
                EZLogger.Error(ex.ToString());
                _status_text = EZLogger.Translate("failed ") + _ip.ToString() + EZLogger.Translate("] reason: ") + ex.Message;
            }
            finally
            {
                // The connection is closed on every exit path, including after a failed connect.
                device.CloseConnection();
            }
        }

        #endregion

        #region - Events -
        private void Uploaded(int bytes, int totalBytes) { UploadedDataDelegate?.Invoke(bytes, totalBytes); }
        private void UploadedFile(string fileName, int filesleft) { UploadedFileDelegate?.Invoke(fileName, filesleft); }
        private void ErrorOccurred(string fileName, int filesleft, string reason) { ErrorDelegate?.Invoke(fileName, filesleft, reason); }

        /// <summary>
        /// Custom add and remove accessors store handlers in the private delegates, which the
        /// helper methods above invoke only when something is subscribed.
        /// </summary>
        public event Action<int, int> UploadedDataEvent { add { UploadedDataDelegate += value; } remove { UploadedDataDelegate -= value; } }
        public event Action<string, int> UploadedFileEvent { add { UploadedFileDelegate += value; } remove { UploadedFileDelegate -= value; } }
        public event Action<string, int, string> ErrorOccurredEvent { add { ErrorDelegate += value; } remove { ErrorDelegate -= value; } }
        #endregion
    }
}
