/*
 * Wraps one LED controller connection reached at an IP address. Open creates the connection
 * through GetInterface and passes it the handlers registered so far. The getters forward to that
 * connection and fall back to fixed values while none is open. Close shuts the connection down and
 * raises the lost event. A static per-address counter is shared across all instances and read each
 * time a connection is made.
 */
using System.Linq;

public sealed class EthernetDevice
{
    private System.EventHandler DeviceLost;

    private long LastActivity;

    private Connection UnderlyingInstance = null;

    private System.Net.IPAddress DeviceIP = System.Net.IPAddress.Parse("192.168.1.15");

    public EthernetDevice(System.Net.IPAddress address)
    {
        DeviceIP = address;
    }

    /// <summary>
    /// Shared by every instance and keyed by the address string; the shown code only updates keys
    /// that already exist.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, int> addressUsage = new System.Collections.Generic.Dictionary<string, int>();

    public void AddClosed(System.EventHandler handler)
    {
        System.EventHandler temp = DeviceLost;
        System.EventHandler comparand;
        do
        {
            comparand = temp;
            System.EventHandler value = (System.EventHandler)System.Delegate.Combine(comparand, handler);
            // Lock-free add: if another thread replaced DeviceLost after it was read, the exchange
            // returns that newer value and the loop retries with it.
            temp = System.Threading.Interlocked.CompareExchange(ref DeviceLost, value, comparand);
        }
        while ((object)temp != comparand);
    }

    public void RemoveClosed(System.EventHandler handler)
    {
        System.EventHandler temp = DeviceLost;
        System.EventHandler comparand;
        do
        {
            comparand = temp;
            System.EventHandler value = (System.EventHandler)System.Delegate.Remove(comparand, handler);
            temp = System.Threading.Interlocked.CompareExchange(ref DeviceLost, value, comparand);
        }
        while ((object)temp != comparand);
    }

    public Connection GetConnection()
    {
        return UnderlyingInstance;
    }

    public int GetLinkState()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.OutputCount();
        }

        // Fixed value reported while no connection is open.
        return 4;
    }

    public System.Net.IPAddress GetAddress()
    {
        return DeviceIP;
    }

    public int GetChannelCount()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.Port();
        }

        return 0;
    }

    public string GetName()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.DestinationName();
        }

        return "";
    }

    public uint GetTimestamp()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.SerialNumber();
        }

        return 0u;
    }

    public ushort GetIdentifier()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.FirmwareVersion();
        }

        return 0;
    }

    public void Open()
    {
        UnderlyingInstance = GetInterface(DeviceIP);
        // Only handlers registered before Open are passed to the connection; handlers added
        // afterwards are raised only by Close.
        UnderlyingInstance.AddChangedHandler(DeviceLost);
        if (DeviceLost != null)
        {
            FenbeRa.SystemUtils.EZLogger.Info("");
        }
    }

    public void Close()
    {
        FenbeRa.SystemUtils.EZLogger.Info("Eth. device " + DeviceIP.ToString() + " closed.");

        if (UnderlyingInstance != null)
        {
            UnderlyingInstance.Close();
            UnderlyingInstance.RemoveChangedHandler(DeviceLost);
        }
        // Reset even when no connection was open, so Close can be called repeatedly and still
        // raises DeviceLost each time.
        UnderlyingInstance = null;
        LastActivity = 0L;
        DeviceLost?.Invoke(this, new System.EventArgs());
    }

    public byte[] GetPayload()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.ReadReceivedData();
        }
        return null;
    }

    public bool IsConnected()
    {
        if (UnderlyingInstance != null)
        {
            return UnderlyingInstance.IsConnected();
        }

        return false;
    }

    public bool Transmit(CommandKind messageName, byte[] messageBytes)
    {
        if (IsConnected())
        {
            // Sends only while connected; otherwise returns false without touching the connection.
            return UnderlyingInstance.SendCommand(messageName, messageBytes);
        }

        return false;
    }

    private static Connection GetInterface(System.Net.IPAddress deviceIP)
    {
        int? incrementValue = null;

        string key = deviceIP.ToString();
        if (addressUsage.Keys.Contains(key))
        {
            // With an existing entry the controller receives the current count and the entry grows
            // by one, so a count of 2 passes 2 and stores 3; an unknown address passes null.
            int value2 = addressUsage[key];
            incrementValue = value2;
            value2++;
            addressUsage[key] = value2;
        }

        return new LedController(deviceIP, incrementValue);
    }
}
