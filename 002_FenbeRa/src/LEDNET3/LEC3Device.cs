/*
 * Manages one LED controller reached over TCP: a long-running worker task does all network I/O,
 * while callers only touch shared queues under lock(this). The worker connects, sends command 1,
 * reads the first reply as the device configuration, and picks an encrypter from the product type
 * and firmware version. On each pass it then drains sendRequestList, sending frame and DMX data
 * through the encrypter and other commands straight to the socket. Incoming data becomes commands
 * held in receivedCommands until GetReceivedCommand takes them. Failures and timeouts go through
 * SetConnnected, which clears the queues, drops the encrypter, closes the hidden device and stamps
 * lastDisconnectTime, so ConnectTCP holds back for one second.
 */
using FenbeRa.Ethernet;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRa.LEDNET3
{
    public partial class LEC3Device
    {
        public event EventHandler ConnectionChanged;

        /// <summary>
        /// 1024 three-channel LEDs and 768 four-channel LEDs both come to 3072 channel values, so
        /// the two limits give the same amount of data per output.
        /// </summary>
        public const int NumOfRGBLEDsPerOutput = 1024;
        public const int NumOfRGBWLEDsPerOutput = 768;
        public const int DefaultLEC3TCPPort = 9764;

        public const int DefaultRecvBufferSize = 4096;
        public const int MaxNumOfOutputs = 4;
        /// <summary>
        /// Starts at the maximum and is narrowed by UpdateMaxNumOfOutputs once a configuration is
        /// present.
        /// </summary>
        private int numOfOutputs = MaxNumOfOutputs;
        public int NumOfOutputs => numOfOutputs;


        /// <summary>
        /// Shared by every device. DecodeConfig locks on this stream while reading a key, and
        /// locking on null throws, so it must be set before any device with a nonzero serial number
        /// reaches that point.
        /// </summary>
        private static Stream binaryKeyDatabaseStream;
        public static Stream BinaryKeyDatabase
        {
            get => binaryKeyDatabaseStream;
            set => binaryKeyDatabaseStream = value;
        }

        public static bool TrackTimes = false;

        /// <summary>
        /// Command types for which only the most recent received instance is kept; see
        /// writeToReceicedBuffer.
        /// </summary>
        private static readonly uint[] ExpectedCommands = new uint[] { 3 };
        /// <summary>
        /// Static counter passed to each new LEC3DeviceHidden and incremented once per constructed
        /// device.
        /// </summary>
        private static uint commandsSent = 0;

        /// <summary>
        /// Re-raises the hidden device's connection event with this wrapper as sender; Init
        /// subscribes it and Close removes it.
        /// </summary>
        private void PrivateConnectionChanged(object sender, EventArgs e)
        {
            ConnectionChanged?.Invoke(this, new EventArgs());
        }

        public IPAddress IP => privateDevice.IP;
        public int TcpPort => privateDevice.TcpPort;
        /// <summary>
        /// Setting the config recomputes numOfOutputs; the nested lock inside UpdateMaxNumOfOutputs
        /// is fine because Monitor locks are reentrant.
        /// </summary>
        public LEC3Config? Config { get => privateDevice.Config; set { privateDevice.Config = value; lock (this) { UpdateMaxNumOfOutputs(); } } }


        public FenbeRa.Ethernet.SoltetixAsyncTCPSocket TcpSocket => privateDevice.TcpSocket;
        public LEC3Key DALDARELKey => privateDevice.DALDARELKey;
        public long DisconnectTimeout { get => privateDevice.DisconnectTimeout; set => privateDevice.DisconnectTimeout = value; }
        private Task deviceTask = null;
        private CancellationTokenSource deviceTaskCancel = null;
        /// <summary>
        /// Millisecond timestamp of the last disconnect, written by the socket's disconnect event
        /// and by SetConnnected; ConnectTCP waits one second past it.
        /// </summary>
        private long lastDisconnectTime = 0;
        
        /// <summary>
        /// Reused for every chunk read from the socket, so anything kept from it must be copied
        /// out.
        /// </summary>
        private byte[] recvBuffer = new byte[DefaultRecvBufferSize];
        private List<LEC3Command> receivedCommands = new List<LEC3Command>();

        /// <summary>
        /// Pending sends: callers add to it and the worker empties it each pass, both under
        /// lock(this).
        /// </summary>
        private List<Data2SnedClass> sendRequestList = new List<Data2SnedClass>();
        /// <summary>
        /// Null until DecodeConfig picks one, and again after every SetConnnected.
        /// </summary>
        private LEC3Encrypter encrypter = null;
        private LEC3DeviceHidden privateDevice;


        public LEC3Device(IPAddress ip, int usePort = DefaultLEC3TCPPort)
        {
            // The constructor starts the worker at once, so a new device begins connecting without
            // a separate Init call.
            privateDevice = new LEC3DeviceHidden(commandsSent++, ip, usePort);
            Init();
        }

        /// <summary>
        /// If this function return true, next function call (Close()) will wait for thread to finish
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            lock (this)
            {
                // Returns true either way. A second call while the worker exists changes nothing,
                // while a call after Close starts a fresh worker and token.
                if (deviceTask != null)
                {
                    return true;

                }
                deviceTaskCancel = new CancellationTokenSource();
                // LongRunning asks the scheduler for a dedicated thread, so the endless polling
                // loop does not occupy a pool thread.
                deviceTask = Task.Factory.StartNew(() => { ThreadWorker(); }, deviceTaskCancel.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                privateDevice.ConnectionChanged += PrivateConnectionChanged;
                return true;
            }
        }

        public void Close()
        {
            // Returns at once when the worker was never started or Close has already run.
            if (deviceTaskCancel == null)
            {
                return;
            }
            EventHandler connectionChanged;
            MeasureDuration waitTime = null;
            lock (this)
            {
                if (deviceTask == null)
                {
                    return;
                }
                EZLogger.Info(ThreadNameWithIP() + "[E43C8EF9] Closing LEC3 Device: " + DebugUtils.GetMyCallingMethod());

                // This only requests cancellation; the worker sees it at the top of its next loop
                // pass.
                deviceTaskCancel.Cancel();
                waitTime = new MeasureDuration(true);

            }
            // Waits in 100 ms slices. Once more than 2000 ms have passed, it logs an error and
            // continues the shutdown even if the worker is still running.
            while (true)
            {
                if (deviceTask.IsCanceled || deviceTask.IsCompleted)
                {
                    break;
                }
                if (!deviceTask.Wait(100))
                {
                    if (waitTime.MeasuredTime <= 2000)
                    {
                        continue;
                    }
                    EZLogger.Error(privateDevice.IP_AddressSt() + " Still wainting for thread to exit...");
                }
                break;
            }
        
            connectionChanged = null;
            // The handler is copied under the lock and invoked outside it, so subscribers run
            // without holding lock(this).
            lock (this)
            {
                connectionChanged = ConnectionChanged;
            }
            connectionChanged?.Invoke(this, EventArgs.Empty);
            lock (this)
            {
                // The disconnect handler is unhooked before disposal, so a late socket event no
                // longer updates lastDisconnectTime.
                if (privateDevice.TcpSocket != null)
                {
                    privateDevice.TcpSocket.DisconnetEvent -= PrivateDevice_DisconnetEvent;
                    privateDevice.TcpSocket.Dispose();
                    privateDevice.TcpSocket = null;
                }

                deviceTaskCancel.Dispose();
                // Clearing both fields lets a later Init start a new worker.
                deviceTask = null;
                deviceTaskCancel = null;
                privateDevice.ConnectionChanged -= PrivateConnectionChanged;
            }
        }

        public bool WaitForConnection(long timeout)
        {
            // No lock is held while waiting: the worker takes lock(this) on every pass, and a
            // worker stopped there could not finish the handshake this waits for.
            {
                // A timeout of zero or less returns false without checking, even when the device
                // is connected. Otherwise the status is polled about every millisecond.
                long waitFor = MiscSystemUtils.CurrentTimeMs + timeout;
                while (MiscSystemUtils.CurrentTimeMs < waitFor)
                {
                    if (IsConnected())
                    {
                        return true;
                    }
                    PreciseTiming.Sleep(1);
                }
                return false;
            }
        }

        public bool IsConnected()
        {
            // Only the Connected status counts; InProgress and RequireRhandShake report false.
            return privateDevice.Status == LEC3DeviceHidden.Statuses.Connected;
        }

        public bool SendRawData(byte[] data, bool immediate = false)
        {
            lock (this)
            {
                if (!IsConnected())
                {
                    return false;
                }
                // An immediate send goes straight to the socket on the caller's thread, bypassing
                // the queue and any encryption, and returns the socket's result.
                if (immediate)
                {
                    return TcpSocket.Send(data, data.Length);
                }
                // A queued send returns true as soon as the data is queued, not when it leaves.
                sendRequestList.Add(new Data2SnedClass(data));
            }
            return true;
        }

        public bool SendCommand(LEC3Command.Commands cmd, byte[] data = null, bool waitForCmdSendFinish = false)
        {
            if (!IsConnected())
            {
                return false;
            }
            Data2SnedClass d = new Data2SnedClass(cmd, data);
            lock (this)
            {
                // Frame, FrameRGBW and DMX requests replace any queued request of the same type,
                // so only the newest is sent. For example, a queue of [Frame A, X] becomes [X,
                // Frame B] after Frame B is queued.
                if (cmd == LEC3Command.Commands.Frame)
                {
                    sendRequestList = sendRequestList.Where(c => c.DataType() != LEC3Command.Commands.Frame).ToList();
                }
                if (cmd == LEC3Command.Commands.FrameRGBW)
                {
                    sendRequestList = sendRequestList.Where(c => c.DataType() != LEC3Command.Commands.FrameRGBW).ToList();
                }

                if (cmd == LEC3Command.Commands.DMX)
                {
                    sendRequestList = sendRequestList.Where(c => c.DataType() != LEC3Command.Commands.DMX).ToList();
                }
                sendRequestList.Add(d);
            }
            // Blocks, polling every millisecond, until SendData on the worker marks this request
            // sent.
            if (waitForCmdSendFinish)
            {
                while (!d.IsSendFinished())
                {
                    PreciseTiming.Sleep(1);
                }

            }
            return true;
        }

        public bool EncryptData(byte[] data, out byte[] cryptedData)
        {
            MeasureDuration md = new MeasureDuration(true);
            bool ret = false;
            cryptedData = null;
            // Polls every 20 ms for up to 5 s until an encrypter exists, then returns its result;
            // returns false with null output if none appears in time.
            while (md.MeasuredTime < 5000)
            {
                PreciseTiming.Sleep(20);
                lock (this)
                {
                    if (encrypter == null)
                    {
                        continue;
                    }
                    ret = encrypter.EncryptData(data, out cryptedData);
                }
                break;
            }
            return ret;
        }

        public bool EncryptDataRSA(byte[] data, out byte[] cryptedData)
        {
            MeasureDuration md = new MeasureDuration(true);
            cryptedData = null;
            // Waits the same 5 s for an encrypter, but encrypts with the key held in DALDARELKey;
            // success means the result is non-null.
            while (md.MeasuredTime < 5000)
            {
                lock (this)
                {
                    if (encrypter == null)
                    {
                        PreciseTiming.Sleep(20);
                        continue;
                    }
                    cryptedData = privateDevice.DALDARELKey.CryptOverRSA(data);
                    return cryptedData != null;
                }
            }
            return false;
        }

        public LEC3Command GetReceivedCommand(LEC3Command.Commands cmd)
        {
            lock (this)
            {
                // Takes the oldest command of that type and removes it, so each received command
                // is returned at most once; returns null when none is waiting.
                for (int i = 0; i < receivedCommands.Count; i++)
                {
                    if ((uint)cmd == receivedCommands[i].CmdType)
                    {
                        LEC3Command ret = receivedCommands[i];
                        receivedCommands.RemoveAt(i);
                        return ret;
                    }
                }
                return null;
            }
        }

        private void ThreadWorker()
        {
            Thread.CurrentThread.Name = ThreadNameWithIP() + "[23CAC14B] LEC3 Worker";
            List<Data2SnedClass> dataToSend = new List<Data2SnedClass>();
            EZLogger.Info(ThreadNameWithIP() + "[35246180] Starting LEC3 thread");
            // Each pass sleeps 3 ms, checks for cancellation, then either connects or services the
            // live socket.
            while (true)
            {
                PreciseTiming.Sleep(3);
                if (deviceTaskCancel.IsCancellationRequested)
                {
                    EZLogger.Info(ThreadNameWithIP() + "[70AAA527] Canceled requested form thraed");
                    break;
                }
                if (privateDevice.Status == LEC3DeviceHidden.Statuses.ShouldConnect)
                {
                    ConnectTCP();
                }
                else
                {
                    // Received data is processed before the queue is drained, so a disconnect
                    // found here empties sendRequestList before anything is sent.
                    CheckSocket();
                    lock (this)
                    {

                        // The queue is moved to a local list under the lock, so sending happens
                        // without holding lock(this) and callers can keep queuing.
                        foreach (var item in sendRequestList)
                        {
                            dataToSend.Add(item);
                        }
                        sendRequestList.Clear();
                    }
                    // Until the status reaches Connected, queued requests are discarded rather
                    // than kept for later.
                    if (!IsConnected())
                    {
                        PreciseTiming.Sleep(100);
                        sendRequestList.Clear();
                        continue;
                    }
                    SendData(dataToSend);
                    dataToSend.Clear();
                    // A true result from CheckStatus resets the session through SetConnnected.
                    if (encrypter != null)
                    {
                        encrypter.DoWork(privateDevice);
                        if (encrypter.CheckStatus(privateDevice))
                        {
                            EZLogger.Info(ThreadNameWithIP() + "[35246180] LLS Key set");
                            SetConnnected();
                        }
                    }
                }
            }
            EZLogger.Info(ThreadNameWithIP() + "[45245408] Leaving LEC3 thread");
            // On exit the session is torn down the same way as on a disconnect, which also raises
            // ConnectionChanged.
            SetConnnected();
            EZLogger.Info(ThreadNameWithIP() + "[114143122] Closing LEC3 thread");
            
           

        }
        private void CheckSocket()
        {
            // A closed socket resets the session at once, and nothing further is read.
            if (!privateDevice.TcpSocket.IsConnected)
            {
                // socket disconnected
                EZLogger.Info(ThreadNameWithIP() + "[35246180] Setting socket disconnected");
                SetConnnected();
                return;
            }
            if (encrypter != null)
            {
                // Commands the encrypter decoded on its own are buffered before fresh socket data
                // is read.
                List<LEC3Command> commands = new List<LEC3Command>();
                if (encrypter.ReceivedCommands(privateDevice, commands))
                {
                    commands.ForEach(c => { writeToReceicedBuffer(c); });
                }
            }
            int recvCnt = 0;
            // Reads until CopyReceivedData reports nothing. Each chunk copied into recvBuffer is
            // handed to SocketReceive as one message.
            while (privateDevice.TcpSocket.CopyReceivedData(recvBuffer, out recvCnt) && recvCnt > 0)
            {
                SocketReceive(recvBuffer, recvCnt);
            }
            // While the handshake is InProgress, privateDevice.TimedOut bounds it; on expiry the
            // session is reset.
            if (privateDevice.Status == (LEC3DeviceHidden.Statuses.InProgress))
            {
                if (!privateDevice.TimedOut())
                {
                    return;
                }
                EZLogger.Error(ThreadNameWithIP() + "[35246180] disconnected form LES3 (Status=" + privateDevice.InProgressStep.ToString() + ") because of timeout");
                SetConnnected();
                return;
            }

        }
        private void ConnectTCP()
        {
            // Reconnect attempts are held back for 1000 ms after the last disconnect.
            if (MiscSystemUtils.CurrentTimeMs < lastDisconnectTime + 1000)
            {
                return;
            }
            // The socket is created once and then kept; its 20000 DisconnectTimeout and disconnect
            // handler are set only at creation.
            if (privateDevice.TcpSocket == null)
            {

                privateDevice.TcpSocket = new SoltetixAsyncTCPSocket { DisconnectTimeout = 20000 };
                privateDevice.TcpSocket.DisconnetEvent += PrivateDevice_DisconnetEvent;
            }
            // A failed connect just returns, and the next worker pass retries.
            if (!privateDevice.TcpSocket.Connect(privateDevice.IP, privateDevice.TcpPort, 1000))
            {
                // Couldn't connect
                return;
            }

            if (!privateDevice.TcpSocket.BeginAsyncReceiveing(DefaultRecvBufferSize))
            {
                return;
            }
            // Command 1 opens the handshake. If it cannot be sent, the session is reset, as the
            // log line states.
            if (!privateDevice.TcpSocket.Send(LEC3Cmd.CreateCommand(1), 0))
            {
                EZLogger.Info(privateDevice.IP_AddressSt() + "[23AC23ED] LEC3 TCP socket allreay connected, Connecting with other BlueLeds running");
                SetConnnected();
                return;
            }
            EZLogger.Info(privateDevice.IP_AddressSt() + "[23152C27] LEC3 TCP socket connected, Connecting new BlueLeds");
            // Marking the device InProgress makes SocketReceive read the next received chunk as
            // the configuration.
            privateDevice.SetInProgress(1, 2000);

        }
        private void PrivateDevice_DisconnetEvent()
        {
            lastDisconnectTime = MiscSystemUtils.CurrentTimeMs;
        }

        private void SocketReceive(byte[] recvData, int rcvCnt)
        {
            // While InProgress with no configuration yet, the chunk is taken as the configuration.
            // If it cannot be decoded, the status goes back to ShouldConnect, so the worker runs
            // ConnectTCP again.
            if (privateDevice.Status == (LEC3DeviceHidden.Statuses.InProgress))
            {
                if (!privateDevice.Config.HasValue)
                {
                    if (!DecodeConfig(recvData, rcvCnt))
                    {
                        Trace.WriteLine("LEC3Device:: Cannot decode LEC3Config, seding private handshake, data=" + ByteArray.ByteArrayToHEXString(recvData, '|', 0, 8));
                        privateDevice.Status = LEC3DeviceHidden.Statuses.ShouldConnect;
                    }
                    return;
                }
            }
            LEC3Command cmd = new LEC3Command();
            // Data that does not parse as a command is stored as command type 0 with a copy of its
            // bytes, because recvBuffer is overwritten by the next chunk.
            if (!cmd.TryConvertFromRaw(recvData, rcvCnt))
            {
                cmd.CmdType = 0;
                cmd.CmdData = new byte[rcvCnt];
                Buffer.BlockCopy(recvData, 0, cmd.CmdData, 0, rcvCnt);
                writeToReceicedBuffer(cmd);
                return;
            }
            // The encrypter may consume commands itself; only those it declines reach the receive
            // buffer.
            if (encrypter != null && encrypter.CommandWasReceived(privateDevice, cmd, recvData, rcvCnt))
            {
                return;
            }
            writeToReceicedBuffer(cmd);
        }

        private bool DecodeConfig(byte[] recvData, int rcvCnt)
        {
            LEC3Config? config = LEC3ConfigDecoder.Decode(recvData, rcvCnt);
            if (!config.HasValue)
            {
                return false;
            }
            privateDevice.Config = config.Value;
            // A major firmware version below 3 is rejected and the session reset.
            if (!privateDevice.Config.HasValue || privateDevice.Config.Value.firmwareVersionHigh < 3)
            {
                EZLogger.Error("LEC3Device:: Unsupported LEC3 firmware version");
                SetConnnected();
                return false;
            }
            privateDevice.Status = LEC3DeviceHidden.Statuses.RequireRhandShake;
            // A serial number of 0 skips the key lookup and encryption: the device becomes
            // Connected at once and no encrypter is created.
            if (privateDevice.Config.Value.blConfig.SerialNumber == 0)
            {
                privateDevice.Status = LEC3DeviceHidden.Statuses.Connected;
                ConnectionChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            // Locks on the shared stream because every device reads the same key database.
            lock (BinaryKeyDatabase)
            {
                privateDevice.DALDARELKey = LEC3KeyDatabase.LoadKeyFromBinary(BinaryKeyDatabase, (uint)privateDevice.Config.Value.blConfig.SerialNumber);
            }

            LEC3Config cfg = privateDevice.Config.Value;
            // For product types 1 and 2 only the minor number decides, since the major is already
            // at least 3. For example, 3.5 gives V3_5, 3.3 gives V3, and 4.2 also gives V3.
            if (cfg.blConfig.productType == 1 || cfg.blConfig.productType == 2)
            {
                if (cfg.firmwareVersionHigh >= 3 && cfg.firmwareVersionLow >= 6)
                {
                    encrypter = new LEC3EncrypterV3_6();
                }
                else if (cfg.firmwareVersionHigh >= 3 && cfg.firmwareVersionLow >= 5)
                {
                    encrypter = new LEC3EncrypterV3_5();
                }
                else if (cfg.firmwareVersionHigh >= 3 && cfg.firmwareVersionLow >= 4)
                {
                    encrypter = new LEC3EncrypterV3_4();
                }
                else
                {
                    encrypter = new LEC3EncrypterV3();
                }
            }
            // Product types 3 and 4 always use V3_5.
            if (cfg.blConfig.productType == 3 || cfg.blConfig.productType == 4)
            {
                encrypter = new LEC3EncrypterV3_5();
            }
            // If no branch above set an encrypter, the default one is used.
            if (encrypter == null)
            {
                encrypter = new LEC3EncrypterDefault();
            }
            if (!encrypter.Init(privateDevice))
            {
                EZLogger.Error(ThreadNameWithIP() + "LEC3Device:: Cannot initialize LEC3 encryption");
                SetConnnected();
                return false;
            }
            // The output count is recomputed only after the encrypter has initialised.
            UpdateMaxNumOfOutputs();
            return true;
        }

        private void writeToReceicedBuffer(LEC3Command cmd)
        {
            lock (this)
            {
                if (cmd == null)
                {
                    return;
                }
                bool addIt = true;
                // For types in ExpectedCommands, earlier copies are removed and nothing is logged,
                // so at most one of each is held. Other types are logged and appended, duplicates
                // included.
                if (ExpectedCommands.Contains(cmd.CmdType))
                {
                    addIt = false;
                    receivedCommands = receivedCommands.Where(c => c.CmdType != cmd.CmdType).ToList();
                }
                if (addIt)
                {
                    EZLogger.Info(ThreadNameWithIP() + "[20C4B341] LEC3. Got commmand type:" + cmd.CmdType.ToString());
                }
                receivedCommands.Add(cmd);
            }
        }
        private void SetConnnected()
        {
            EventHandler connectionChanged;
            lock (this)
            {
                // Drops everything tied to the session and stamps the disconnect time so
                // ConnectTCP waits a second; the event is raised after the lock is released.
                receivedCommands.Clear();
                sendRequestList.Clear();
                encrypter?.Close();
                encrypter = null;
                privateDevice.Close();
                lastDisconnectTime = MiscSystemUtils.CurrentTimeMs;
                connectionChanged = ConnectionChanged;
            }
            connectionChanged?.Invoke(this, EventArgs.Empty);
            EZLogger.Info(privateDevice.IP_AddressSt() + "[350248DE] LEC3 Disconnected form LES3 Device: " + DebugUtils.GetMyCallingMethod());
        }

        void SendData(List<Data2SnedClass> listWithData2Send)
        {
            foreach (Data2SnedClass d in listWithData2Send)
            {
                // Frame, FrameRGBW and DMX data go through the encrypter, and are marked sent even
                // when no encrypter exists and nothing is transmitted.
                if (d.DataType() == LEC3Command.Commands.Frame)
                {
                    if (encrypter != null)
                    {
                        encrypter.SendFrame(privateDevice, d.Data());
                    }
                    d.CmdSended(true);
                    continue;
                }
                else if (d.DataType() == LEC3Command.Commands.FrameRGBW)
                {
                    if (encrypter != null)
                    {
                        encrypter.SendFrameRGBW(privateDevice, d.Data());
                    }
                    d.CmdSended(true);
                    continue;
                }
                else if (d.DataType() == LEC3Command.Commands.DMX)
                {
                    if (encrypter != null)
                    {
                        encrypter.SendDMX(privateDevice, d.Data());
                    }
                    d.CmdSended(true);
                    continue;
                }
                byte[] fullData = null;
                // Other types are wrapped with their type number as a command; Raw data goes out
                // unchanged.
                if (d.DataType() != LEC3Command.Commands.Raw)
                {
                    fullData = new LEC3Command()
                    {
                        CmdData = d.Data(),
                        CmdType = (uint)d.DataType()
                    }.ConvertToRaw();
                }
                else
                {
                    fullData = d.Data();
                }
                // The Send result is not checked; the request is marked sent either way.
                privateDevice.TcpSocket.Send(fullData, 0);
                d.CmdSended(true);
            }
        }

        private string ThreadNameWithIP()
        {
            // Prefix for log lines: the hidden device's name followed by its IP address.
            return privateDevice.privateName.ToString() + "[59CD12BD] " + privateDevice.IP.ToString() + " TCP:";
        }

        private void UpdateMaxNumOfOutputs()
        {
            lock (this)
            {
                if (!privateDevice.Config.HasValue)
                {
                    numOfOutputs = MaxNumOfOutputs;
                    return;
                }


                // LEC3 and SPIMatrix allow four outputs, Reactivo and SPILED2 one. A product type
                // not in the table, like a missing configuration, falls back to four.
                Dictionary<LEC3Structs.BLConfig3.ProductType, int> dict = new()
                {
                    {BLConfig3.ProductType.LEC3, MaxNumOfOutputs },
                    {BLConfig3.ProductType.SPIMatrix, MaxNumOfOutputs },
                    {BLConfig3.ProductType.Reactivo, 1 },
                    { BLConfig3.ProductType.SPILED2, 1 }
                };


                BLConfig3.ProductType pt = (BLConfig3.ProductType)privateDevice.Config.Value.blConfig.productType;
                if(!dict.Keys.Contains(pt))
                {
                    numOfOutputs = MaxNumOfOutputs;
                    return;
                }

                numOfOutputs = dict[pt];
            }


        }
    }

}
