/*
 * Sets up a ChaCha20 session with the device and then sends compressed, encrypted frames to it.
 * Initialize creates a random 32-byte key, a 12-byte nonce and a starting counter, sends them
 * through the connection's key exchange, and waits for a 0x07 reply, which ProcessCommand handles.
 * SendFrameData keeps one pending frame, and TrySendPendingFrame sends it once the rate limit
 * allows. Update must keep being called so that a frame held back by that limit goes out later. A
 * device-state change (command 0x08) skips the limit and sends at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using FenbeRa.Cryptography;
using FenbeRa.LEDNET3;
using static FenbeRa.LEDNET3.LEC3FrameStructs;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.LEC3CmdProcessors
{
    internal sealed class EncryptedFrameCmdProcessor : ILEC3CmdProcessor
    {
        public bool ShouldReconnect(LEC3Connection connection)
        {
            return false;
        }

        public bool Initialize(LEC3Connection connection)
        {
            for (int i = 0; i < _nonce.Length; i++)
            {
                _nonce[i] = (byte)RandomNumberGenerator.GetInt32(0, 256);
            }

            for (int i = 0; i < _key.Length; i++)
            {
                _key[i] = (byte)RandomNumberGenerator.GetInt32(0, 256);
            }

            // GetInt32(int.MaxValue) returns a value from 0 to int.MaxValue - 1, so the cast to
            // uint never wraps.
            _counter = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);

            connection.GetKeyExchange().SendChaChaKey(connection.GetTransport(), _key,
                _nonce,
                _counter);

            // ProcessCommand clears this wait when a valid 0x07 reply arrives.
            connection.WaitForResponse(0x07, 2000);
            return true;
        }

        public void Update(LEC3Connection connection)
        {
            TrySendPendingFrame(connection);
        }

        public bool ProcessCommand(LEC3Connection connection, LEC3Command command,
            byte[] data,
            int length)
        {
            // A 0x07 command counts as the key reply only while the connection is waiting for
            // 0x07. It must be exactly two bytes long with a first byte of zero. Otherwise it
            // throws, and a nonzero status byte is added to the message.
            if (connection.GetAwaitedResponse() == 0x07 && command.CmdType == 0x07)
            {
                if (command.CmdData.Length != 2)
                {
                    throw new Exception(EncryptedStrings.Get(-1032109011));
                }

                if (command.CmdData[0] != 0)
                {
                    throw new Exception(EncryptedStrings.Get(-1032109054) + command.CmdData[0].ToString());
                }

                Trace.WriteLine(EncryptedStrings.Get(-1032108946) + connection.GetWaitTime());
                connection.ResponseReceived();
                return true;
            }

            // _deviceState starts at -1, which no byte can equal, so the first 0x08 always counts
            // as a change. A repeated value is consumed and does nothing.
            if (command.CmdType == 0x08)
            {
                byte newStateValue = command.CmdData[0];
                if (_deviceState == newStateValue)
                {
                    return true;
                }

                _deviceState = newStateValue;
                _forceSend = true;

                TrySendPendingFrame(connection);
                return true;
            }

            return false;
        }

        public bool ProcessCommands(LEC3Connection connection, List<LEC3Command> commands)
        {
            return false;
        }

        public bool SendFrameData(LEC3Connection connection, byte[] data)
        {
            // Only the newest frame is kept. A frame still waiting on the rate limit is
            // overwritten and never sent.
            _pendingFrame = data;
            TrySendPendingFrame(connection);
            return true;
        }

        public bool SendRawFrame(LEC3Connection connection, byte[] data)
        {
            ByteArray baSb = FrameDataConverter.ConvertRawFrame(data);
            return SendFrameData(connection, baSb.ToArray());
        }

        public bool SendAuxiliaryData(LEC3Connection connection, byte[] data)
        {
            return true;
        }

        /// <summary>
        /// The output is the same length as the input. A new cipher is built from the stored key,
        /// nonce and counter on each call.
        /// </summary>
        public bool Encrypt(byte[] data, out byte[] encrypted)
        {
            var newCipher = new ChaCha20Cipher(_key, _nonce, _counter);

            encrypted = new byte[data.Length];
            newCipher.EncryptBytes(encrypted, data, encrypted.Length);
            return true;
        }

        public void Reset()
        {
        }

        private void TrySendPendingFrame(LEC3Connection connection)
        {
            // The first two frames need 30 ms since the last send, later frames 100 ms. For
            // example, with the last send at 1000, a third frame offered at 1050 waits until an
            // Update at 1100 or later. _forceSend starts true, so the first frame goes out at
            // once.
            if (_forceSend == false)
            {
                if (_sentFrameCount < 2)
                {
                    if (MiscSystemUtils.CurrentTimeMs < _lastSendTimeMs + 30)
                    {
                        return;
                    }
                }
                else
                {
                    if (MiscSystemUtils.CurrentTimeMs < _lastSendTimeMs + 100)
                    {
                        return;
                    }
                }
            }

            // _forceSend stays set when nothing is pending, so the next frame submitted is sent
            // without waiting.
            if (_pendingFrame == null)
            {
                return;
            }

            SendFrame(connection, _pendingFrame);
            _pendingFrame = null;
            _forceSend = false;
        }

        private bool SendFrame(LEC3Connection connection, byte[] data)
        {
            var compressed = _compressor.Compress(data);
            // The checksum covers the uncompressed data. The frame records both the compressed
            // length and the original length.
            _completeFrame.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)compressed.UsedLength, (uint)data.Length, compressed);
            EncryptFrame(_completeFrame.CompleteFrame);

            _sentFrameCount++;

            _lastSendTimeMs = MiscSystemUtils.CurrentTimeMs;

            _frameCommand.InitAndCopyDataFrom(0x08, _encryptedFrame);
            // TrySendPendingFrame ignores the transport's result and clears the pending frame
            // either way.
            return connection.GetTransport().Send(_frameCommand.Data.Array, _frameCommand.Data.UsedLength);
        }

        private void EncryptFrame(ByteArray data)
        {
            var newCipher = new ChaCha20Cipher(_key, _nonce, _counter);
            // _encryptedFrame is reused for every frame and only grows when a larger frame
            // arrives.
            if (_encryptedFrame.MaxLength < data.UsedLength)
            {
                _encryptedFrame.IncreaseMaxSize(data.UsedLength);
            }

            _encryptedFrame.Clear();

            newCipher.EncryptBytes(_encryptedFrame.Array, data.Array, data.UsedLength);
            _encryptedFrame.UsedLength = data.UsedLength;
        }

        private uint _counter;
        private long _lastSendTimeMs;
        private byte[] _pendingFrame;
        private int _sentFrameCount;

        private byte[] _key = new byte[32];

        private byte[] _nonce = new byte[12];

        private int _deviceState = -1;

        private bool _forceSend = true;

        private LEC3StaticCmd _frameCommand = new ();

        private MiniLZO2 _compressor = new ();

        private LSSCompleteFrame _completeFrame = new ();

        private ByteArray _encryptedFrame = new ();
    }
}
