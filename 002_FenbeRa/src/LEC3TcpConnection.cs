/*
 * Keeps one TCP connection to a controller. ConnectAndReadConfig connects, starts async receiving,
 * requests the configuration with command 1 and parses the reply into an LEC3Config. On any
 * failure it logs the error and drops the socket. Afterwards SendCommand writes commands and
 * WaitForCommand polls Receive for a frame of a given type. The socket field is shared state:
 * SendCommand and Receive return false while it is null, and Disconnect clears it and resets the
 * config.
 */
using System;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.SystemUtils;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

#pragma warning disable IDE1006 // 命名样式
#pragma warning restore IDE1006 // 命名样式
internal sealed class LEC3TcpConnection
{
    #pragma warning disable      IDE1006 // 命名样式

    private SoltetixAsyncTCPSocket socket; // connection socket
    private LEC3Config config;
    private IPAddress address;
    /// <summary>
    /// Port used by ConnectAndReadConfig unless SetPort changes it first.
    /// </summary>
    private Int32 port = 9764;
    public static long DefaultTimeoutMs = 2000; // ms
    /// <summary>
    /// Limits both the connect retry loop and the wait for the configuration reply in
    /// ConnectAndReadConfig.
    /// </summary>
    private long timeoutMs = DefaultTimeoutMs; //ms
    /// <summary>
    /// Used by WaitForCommand and handed out by the out-array Receive overload, so its contents can
    /// change on the next receive.
    /// </summary>
    private byte[] receiveBuffer = new byte[4096]; // receive buffer
    #pragma warning restore      IDE1006 // 命名样式

    public SoltetixAsyncTCPSocket GetSocket()
    {
        return this.socket;
    }

    public void SetSocket(SoltetixAsyncTCPSocket value)
    {
        this.socket = value;
    }

    public LEC3Config GetConfig()
    {
        return this.config;
    }

    public void SetConfig(LEC3Config value)
    {
        this.config = value;
    }

    public IPAddress GetAddress()
    {
        return this.address;
    }

    public void SetAddress(IPAddress value)
    {
        this.address = value;
    }

    public Int32 GetPort()
    {
        return this.port;
    }

    public void SetPort(Int32 value)
    {
        this.port = value;
    }

    public Int64 GetTimeout()
    {
        return this.timeoutMs;
    }

    public void SetTimeout(Int64 value)
    {
        this.timeoutMs = value;
    }

    public Int32 GetReceiveBufferSize()
    {
        return this.receiveBuffer.Length;
    }

    public void SetReceiveBufferSize(Int32 value)
    {
        // Allocates a new zeroed array; arrays already returned by Receive still point to the old
        // one.
        this.receiveBuffer = new byte[value];
    }

    public bool ConnectAndReadConfig()
    {
        this.socket = new SoltetixAsyncTCPSocket();

        byte[] recv;
        MeasureDuration md = new MeasureDuration(true);
        Int32 received;


        try
        {
            // The elapsed time is checked before each 1000 ms connect attempt. With the 2000 ms
            // default, a third attempt can begin at about 2000 ms and run until about 3000 ms
            // before the timeout throws.
            do
            {
                if (md.MeasuredTime > this.timeoutMs)
                    throw new Exception(EncodedStrings.Decode(-1032107872));
            }
            while (this.socket.Connect(this.address, this.port, 1000) == false);

            if (this.socket.BeginAsyncReceiveing(4096) == false)
            {
                throw new Exception(EncodedStrings.Decode(-1032107848));
            }

            // Command 1 with no data asks for the configuration; ParseConfig accepts only a reply
            // whose header cmd is also 1.
            if (this.socket.Send(LEC3Cmd.CreateCommand(1u, null), 0) == false)
            {
                throw new Exception(EncodedStrings.Decode(-1032107880));
            }

            recv = new byte[4096];
            received = 0;
            // Only the first chunk that CopyReceivedData returns is parsed, so the header and
            // config must arrive together.
            if (this.Receive(recv, out received, timeoutMs) == false)
            {
                throw new Exception(EncodedStrings.Decode(-1032109466));
            }

            LEC3Config? cfg = ParseConfig(recv, received);
            if (cfg.HasValue == false)
            {
                throw new Exception(EncodedStrings.Decode(-1032110039));
            }

            this.config = cfg.Value;

            return true;
        }
        catch (Exception e)
        {
            EZLogger.Error($"{this.address}{EncodedStrings.Decode(-1032111138)}{e.ToString()}");
        }

        // Reached only from the catch block, since the success path has already returned.
        this.socket.Disconnect();
        this.socket = null;

        return false;
    }

    public bool SendCommand(LEC3Command.Commands cmd, byte[] cmd_data)
    {
        if (this.socket == null)
            return false;

        LEC3Command send = new LEC3Command();
        send.CmdType = (uint)cmd;
        send.CmdData = cmd_data;

        return this.socket.Send(send.ConvertToRaw(), 0);
    }

    public LEC3Command WaitForCommand(LEC3Command.Commands cmd)
    {
        Int32 received;
        do
        {
            received = 0;
            // Each poll waits up to 1000 ms. Unparsable frames and frames of other types are
            // dropped, so the method returns null only after a silent second and can wait without
            // end while other traffic keeps arriving.
            if (this.Receive(this.receiveBuffer, out received, 1000) == false)
            {
                return null;
            }

            LEC3Command ret = new LEC3Command();

            if (ret.TryConvertFromRaw(this.receiveBuffer, received) == true)
            {
                if (ret.CmdType == (uint)cmd)
                {
                    return ret;
                }
            }
        }
        while (true);
    }

    public bool Receive(byte[] out_buffer, out Int32 size, Int64 limit_time_ms)
    {
        size = 0;
        if (this.socket == null || this.socket.IsConnected == false)
            return false;

        MeasureDuration md = new MeasureDuration(true);
        // Returns on the first successful copy and sleeps 1 ms between tries; a limit of zero or
        // less returns false at once.
        while (md.MeasuredTime < limit_time_ms)
        {
            if (this.socket.CopyReceivedData(out_buffer, out size) == true)
            {
                return true;
            }
            else
            {
                Thread.Sleep(1);
            }
        }

        return false;
    }

    public bool Receive(out byte[] out_buffer, out Int32 size, Int64 limit_time_ms)
    {
        // The caller receives the shared receiveBuffer itself, not a copy.
        out_buffer = this.receiveBuffer;
        return Receive(out_buffer, out size, limit_time_ms);
    }

    public void Disconnect()
    {
        if (this.socket != null)
        {
            this.socket.Disconnect();
            this.socket = null;
        }

        // Resets the config to the struct's default values, so a stale configuration cannot
        // outlive the connection.
        this.config = new LEC3Config();
    }

    internal static unsafe LEC3Config? ParseConfig(byte[] data, Int32 length)
    {
        // The reply is expected to be an LEC3Cmd header followed directly by an LEC3Config, so a
        // shorter length is rejected before any bytes are read.
        Int32 header_size = Marshal.SizeOf(typeof(LEC3Cmd));
        Int32 config_size = Marshal.SizeOf(typeof(LEC3Config));
        if (length < header_size + config_size)
            return null;

        fixed (byte* ptr = data)
        {
            LEC3Cmd* header = (LEC3Cmd*)ptr;
            // The pinned buffer is read in place as a header. The header must be valid, must carry
            // command 1, and its dataSize must equal the config struct size exactly.
            if (header->HeaderIsCorrect == false || header->cmd != 1u)
            {
                EZLogger.Error(EncodedStrings.Decode(-1032107782));
                return null;
            }

            if (header->dataSize != config_size)
            {
                EZLogger.Error(EncodedStrings.Decode(-1032107824));
                return null;
            }

            // The config struct is copied from the bytes that start right after the header.
            return (LEC3Config)MarshalUtils.ConvertByteToStruct(data, header_size, typeof(LEC3Config));
        }
    }
}
