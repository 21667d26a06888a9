/*
 * Wraps one LEC3Device reached over TCP, mapping high-level commands to device commands and
 * exposing its outputs, port, serial number and firmware version. The constructor creates the
 * device and subscribes to its connection changes, which are relayed through UiDispatcher.Post2 to
 * handlers added via AddChangedHandler. Disconnect closes and drops the device, after which the
 * getters return fallback values; Dispose calls it and also detaches all handlers.
 */
using FenbeRa.LEDNET3;
using System;
using System.Net;

public sealed class LedController : Connection
{
    //c# static constructor. Will be run once on first use to initialize static properites
    static LedController()
    {
        // Runs once before first use and hands this embedded resource stream to the static
        // LEC3Device.BinaryKeyDatabase, shared by all devices; the stream is null if no resource
        // has this name.
        var lec3_database = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LSS2022.Devices.lec3DatabasePublic.bin");

        LEC3Device.BinaryKeyDatabase = lec3_database;
    }

    //IPAddress of device instance
    private IPAddress _ipAddress = IPAddress.Parse("192.168.1.15");
    private LEC3Device _lec3Device;
    private int? _lec3Port;

    public LedController(IPAddress ipAddress, int? lec3Port)
        : base()
    {
        _ipAddress = ipAddress;
        _lec3Port = lec3Port;

        // A null port falls back to 9764; a given port is passed on unchanged.
        if (!_lec3Port.HasValue) //if no port defined -> use default port
        {
            _lec3Device = new LEC3Device(ipAddress, 9764);
        }
        else
        {
            _lec3Device = new LEC3Device(ipAddress, (int)_lec3Port);
        }

        _lec3Device.ConnectionChanged += _lec3Device_ConnectionChanged;
    }

    private event EventHandler _OnLEC3ConnectionChanged;

    public void AddChangedHandler(EventHandler handler)
    {
        _OnLEC3ConnectionChanged += handler;
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
        _OnLEC3ConnectionChanged -= handler;
    }

    /// <summary>
    /// The device event is not forwarded directly: it is posted through UiDispatcher.Post2 and
    /// raised later by _EmitOnLEC3ConnectionChanged, with this controller as sender.
    /// </summary>
    private void _lec3Device_ConnectionChanged(object sender, EventArgs e)
    {
        UiDispatcher.Post2(_EmitOnLEC3ConnectionChanged, null);
    }

    public void Dispose()
    {
        // The device is captured first because Disconnect sets the field to null, leaving only
        // this copy to unsubscribe from.
        var device = _lec3Device;

        //disconnect device
        Disconnect();

        //unregister from events
        if (device != null)
        {
            device.ConnectionChanged -= _lec3Device_ConnectionChanged;
        }

        //releas all events
        _OnLEC3ConnectionChanged = null;

        GC.SuppressFinalize(this);
    }

    public int OutputCount
    {
        get
        {
            if (_lec3Device == null)
            {
                // With no device, for example after Disconnect, a fixed count of 4 is reported.
                return 4;
            }

            return _lec3Device.NumOfOutputs;
        }
    }

    public int? GetPort()
    {
        return _lec3Port;
    }

    public LEC3Device GetDevice()
    {
        return _lec3Device;
    }

    public IPAddress Address
    {
        get
        {
            return _ipAddress;
        }
    }

    public int Port
    {
        get
        {
            if (_lec3Device != null)
            {
                return _lec3Device.TcpPort;
            }
            else
            {
                return 0;
            }
        }
    }

    public byte[] ReadReceivedData()
    {
        if (_lec3Device == null) return null;

        // Only a received schedule command is read; null means either no device or no such
        // command.
        var sc = _lec3Device.GetReceivedCommand(LEC3Command.Commands.RF_COMMAND_SET_CLOCK_SCHEDULES);
        if (sc == null) return null;
        return sc.CmdData;
    }

    public bool SendCommand(CommandKind cmdType, byte[] cmdData)
    {
        if (!IsConnected()) return false;

        LEC3Command.Commands cmd;

        // Only PowerOn, PowerOff and SendSchedules map to a device command; any other kind returns
        // false without sending.
        switch (cmdType)
        {
            case CommandKind.PowerOn:
                cmd = LEC3Command.Commands.CMD_POWER_ON;
                break;

            case CommandKind.PowerOff:
                cmd = LEC3Command.Commands.CMD_POWER_OFF;
                break;

            case CommandKind.SendSchedules:
                cmd = LEC3Command.Commands.RF_COMMAND_SET_CLOCK_SCHEDULES;
                break;

            default:
                return false;
        }

        return _lec3Device.SendCommand(cmd, cmdData, false);
    }

    public bool IsConnected()
    {
        if (_lec3Device == null)
        {
            return false;
        }

        return _lec3Device.IsConnected();
    }

    public void Disconnect()
    {
        if (_lec3Device == null) return;

        _lec3Device.Close();
        // Clearing the field makes later calls behave as disconnected; nothing in this class
        // creates a new device.
        _lec3Device = null;
    }
    public string TypeName
    {
        get
        {
            return "LEC3";
        }
    }
    public UInt32 SerialNumber
    {
        get
        {
            if (_lec3Device == null || !_lec3Device.Config.HasValue) return 0;

            var serialBytes = _lec3Device.Config.Value.blConfig.serial;

            // Joins the four serial bytes least significant first, so bytes 01 02 03 04 give
            // 0x04030201.
            UInt32 ser = ((uint)serialBytes[3]) << 24 | ((uint)serialBytes[2]) << 16 | ((uint)serialBytes[1]) << 8 | (uint)serialBytes[0];

            return ser;
        }
    }

    public UInt16 FirmwareVersion
    {
        get
        {
            if (_lec3Device == null ||
                !_lec3Device.Config.HasValue ||
                !_lec3Device.Config.HasValue)
                return 0;

            var config = _lec3Device.Config.Value;

            // High byte 2 and low byte 5 give 0x0205, which is 517.
            UInt32 v = (uint)config.firmwareVersionHigh << 8 | (uint)config.firmwareVersionLow;

            return (UInt16)v;
        }
    }

    private void _EmitOnLEC3ConnectionChanged(object obj)
    {
        // Handlers can all be removed, or cleared by Dispose, before a posted call runs.
        if (_OnLEC3ConnectionChanged != null)
        {
            _OnLEC3ConnectionChanged(this, EventArgs.Empty);
        }
    }
}
