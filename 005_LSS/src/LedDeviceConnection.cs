/*
 * Adapts an LEC3 device to the INetworkConnection interface. The constructor creates the device
 * object on the given port or a default one and subscribes to its connection events. Each event is
 * posted to the UI dispatcher under a write lock and re-raised there to the listeners added
 * through AddStateListener. Queries and sends go straight to the device, and once Disconnect has
 * closed it and dropped the reference, each getter falls back to a fixed value. ReleaseResources
 * unsubscribes, disconnects and drops every listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using FenbeRa.LEDNET3;

public sealed class LedDeviceConnection : INetworkConnection
{
    /// <summary>
    /// The listener chain changes only through the compare-and-swap loops below, so concurrent adds
    /// and removes are not lost.
    /// </summary>
    private EventHandler ConnectionChanged;
    private LEC3Device device;
    private int? port = null;
    /// <summary>
    /// Runs once, before first use of the type, and gives the device library a key database stream
    /// read from an embedded resource of the executing assembly.
    /// </summary>
    static LedDeviceConnection()
    {
        Assembly thisExe = Assembly.GetExecutingAssembly();
        LEC3Device.BinaryKeyDatabase = thisExe.GetManifestResourceStream("LSS2022.Devices.lec3DatabasePublic.bin");
    }
    private IPAddress ip = IPAddress.Parse("192.168.1.15");

    /// <summary>
    /// A null port selects the fixed default 9764, but the stored port stays null, so GetPort still
    /// reports null.
    /// </summary>
    public LedDeviceConnection(IPAddress address, int? port)
    {
        ip = address;
        this.port = port;

        if (this.port == null)
        {
            this.device = new LEC3Device(address, 9764);
        }
        else
        {
            this.device = new LEC3Device(address, this.port.Value);
        }

        this.device.ConnectionChanged += this.UpdateTable;
    }

    /// <summary>
    /// Combines the handler with the chain it read and publishes the result only if the field still
    /// holds that chain. If another thread changed the field meanwhile, the loop retries with the
    /// newer chain.
    /// </summary>
    public void AddStateListener(EventHandler value)
    {
        EventHandler a, b;
        b = this.ConnectionChanged;
        do
        {
            a = b;
            EventHandler c = (EventHandler)Delegate.Combine(a, value);
            b = Interlocked.CompareExchange<EventHandler>(ref this.ConnectionChanged, c, a);
        } while (b != a);
    }

    /// <summary>
    /// Same retry loop using Delegate.Remove; removing a handler that is not in the chain leaves
    /// the chain unchanged.
    /// </summary>
    public void RemoveStateListener(EventHandler value)
    {
        EventHandler a, b;
        b = this.ConnectionChanged;
        do
        {
            a = b;
            EventHandler c = (EventHandler)Delegate.Remove(a, value);
            b = Interlocked.CompareExchange<EventHandler>(ref this.ConnectionChanged, c, a);
        } while (b != a);
    }

    /// <summary>
    /// Defers notification to the UI dispatcher, so listeners run in the posted callback under a
    /// write lock rather than inside the device's event.
    /// </summary>
    private void UpdateTable(Object sender, EventArgs e)
    {
        UiDispatcher.PostWithWriteLock(new Action<Object>(this.CallNetworkDataReceived), null);
    }

    public void ReleaseResources()
    {
        if (this.device != null)
        {
            // Unsubscribing first stops further callbacks from being posted once the device is
            // closed.
            this.device.ConnectionChanged -= this.UpdateTable;
        }
        this.Disconnect();
        this.ConnectionChanged = null;
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns the device's output count, or a fixed 4 when no device is held.
    /// </summary>
    public int GetBufferSize()
    {
        if (this.device == null)
        {
            return 4;
        }
        return this.device.NumOfOutputs;
    }

    public int? GetPort()
    {
        return this.port;
    }

    public LEC3Device GetDevice()
    {
        return this.device;
    }

    public IPAddress GetRemoteAddress()
    {
        return this.ip;
    }

    public int GetLocalPort()
    {
        if (this.device == null)
        {
            return 0;
        }
        return this.device.TcpPort;
    }

    /// <summary>
    /// Returns the payload of the device's received image-data command, or null when there is no
    /// device or no such command.
    /// </summary>
    public byte[] GetWriteBuffer()
    {
        if (this.device == null)
        {
            return null;
        }
        LEC3Command lec3 = this.device.GetReceivedCommand(LEC3Command.Commands.CMD_IMAGE_DATA);
        if (lec3 == null)
        {
            return null;
        }
        return lec3.CmdData;
    }

    // The interface's other name for GetWriteBuffer.
    public byte[] GetSendBuffer() => GetWriteBuffer();

    /// <summary>
    /// Maps the three supported command kinds to device commands; any other kind, or a missing
    /// connection, returns false without sending.
    /// </summary>
    public bool TrySend(OutputProtocol.DeviceCommandKind cmd, byte[] data)
    {
        if (!this.IsConnected())
        {
            return false;
        }

        LEC3Command.Commands dcmd;
        switch (
            cmd
        )
        {
            case OutputProtocol.DeviceCommandKind.SingleColor:
                dcmd = LEC3Command.Commands.CMD_SINGLE_COLOR_SET;
                break;
            case OutputProtocol.DeviceCommandKind.Dimmer:
                dcmd = LEC3Command.Commands.CMD_SLAVE_DIMMER;
                break;
            case OutputProtocol.DeviceCommandKind.ImageData:
                dcmd = LEC3Command.Commands.CMD_IMAGE_DATA;
                break;
            default:
                return false;
        }
        return this.device.SendCommand(dcmd, data, false);
    }

    public bool IsConnected()
    {
        if (this.device == null)
        {
            return false;
        }
        return this.device.IsConnected();
    }

    public void Disconnect()
    {
        if (this.device == null)
        {
            return;
        }
        this.device.Close();
        this.device = null;
    }

    public string GetHostName()
    {
        if (this.device == null || this.device.Config == null)
        {
            return "Device";
        }

        // Maps the known product types to names; an unknown type, no device or no configuration
        // gives "Device".
        switch ((LEC3Structs.BLConfig3.ProductType)this.device.Config.Value.blConfig.productType)
        {
            case LEC3Structs.BLConfig3.ProductType.ReactivoRGB:
                return "Reactivo";
            case LEC3Structs.BLConfig3.ProductType.SPIMATRIX:
                return "SPI Matrix";
            case LEC3Structs.BLConfig3.ProductType.SPILED2:
                return "SPILED2";
            case LEC3Structs.BLConfig3.ProductType.LEC3:
                return "LEC3";
        }

        return "Device";
    }

    /// <summary>
    /// Returns serial bytes 0 to 3 of the configuration assembled little-endian, so bytes 01 02 03
    /// 04 give 0x04030201. It returns 0 without a device or configuration.
    /// </summary>
    public uint GetTimeout()
    {
        if (this.device == null || this.device.Config == null)
        {
            return 0;
        }
        byte[] b = this.device.Config.Value.blConfig.serial;
        uint num = (((uint)b[3]) << 24) | (((uint)b[2]) << 16) | (((uint)b[1]) << 8) | b[0];
        return num;
    }

    /// <summary>
    /// Returns the firmware version packed high byte first: high 2 and low 5 give 0x0205, which is
    /// 517.
    /// </summary>
    public ushort GetRemotePort()
    {
        if (this.device == null || this.device.Config == null)
        {
            return 0;
        }
        var cfg = this.device.Config.Value;
        uint num = ((uint)cfg.firmwareVersionHigh << 8) | (uint)cfg.firmwareVersionLow;
        return (ushort)num;
    }

    /// <summary>
    /// Runs from the dispatcher and raises the event only when listeners are attached.
    /// </summary>
    private void CallNetworkDataReceived(Object state)
    {
        if (this.ConnectionChanged != null)
        {
            this.ConnectionChanged(this, EventArgs.Empty);
        }
    }
}
