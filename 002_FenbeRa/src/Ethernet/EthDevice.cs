using System;
using System.Net;
using System.Reflection;
using System.Threading;
using FenbeRa.LEDNET3.LEC3Keys;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.SystemUtils;

namespace FenbeRa.Ethernet;

internal sealed partial class EthDevice
{
    /// <summary>
    /// Backing delegate for StateChanged. Subscriptions swap it atomically and the state methods
    /// below read it directly.
    /// </summary>
    private EventHandler _stateChanged;
    /// <summary>
    /// Get/Set Device Config
    /// </summary>
    private LEC3Config? _configObj;
    /// <summary>
    /// Last seen value of the device
    /// </summary>
    private uint _lastSeen;
    /// <summary>
    /// Get/Set State
    /// </summary>
    private EthDevice.State _currentState;
    /// <summary>
    /// Get/Set Socket connection
    /// </summary>
    private SoltetixAsyncTCPSocket _socket;
    /// <summary>
    /// Get/Set the sniffer key for this connection
    /// </summary>
    private LEC3Key _deviceKey;
    /// <summary>
    /// when did the check start (in ms)
    /// </summary>
    private long _statusCheckStart;
    /// <summary>
    /// timeout until reset
    /// </summary>
    private long _statusCheckTimeout;
    /// <summary>
    /// Serial number
    /// </summary>
    private uint _serialNumber;
    /// <summary>
    /// Remote Device IP address
    /// </summary>
    private IPAddress _remoteAddress;
    /// <summary>
    /// Remote Device Port
    /// </summary>
    private int _port;
    /// <summary>
    /// Hide timeout in ms
    /// </summary>
    private long _hideTimeout = 5000;
    /// <summary>
    /// Only identity is set here. State starts at the enum default, the config is empty and last
    /// seen is 0 until one of the Flag methods runs.
    /// </summary>
    public EthDevice(uint serialNumber, IPAddress remoteAddress, int port)
    {
        this._remoteAddress = remoteAddress;
        this._serialNumber = serialNumber;
        this._port = port;
    }
    /// <summary>
    /// Occurs as something has changed
    /// </summary>
    public event EventHandler StateChanged {
        // Lock-free subscribe. Combine builds a new delegate, and the swap retries if another
        // thread replaced the field between the read and the exchange.
        add {
            var num = this._stateChanged;
            EventHandler comparand;
            do {
                comparand = num;
                EventHandler value2 = (EventHandler) Delegate.Combine(comparand, value);
                num = Interlocked.CompareExchange(ref this._stateChanged, value2, comparand);
            }
            while (num != comparand);
        }
        // Same retry loop as add, so a concurrent subscribe and unsubscribe cannot lose each
        // other's change.
        remove {
            var num = this._stateChanged;
            EventHandler comparand;
            do {
                comparand = num;
                EventHandler value2 = (EventHandler) Delegate.Remove(comparand, value);
                num = Interlocked.CompareExchange(ref this._stateChanged, value2, comparand);
            }
            while (num != comparand);
        }
    }
    /// <summary>
    /// Get Hide timeout in ms
    /// </summary>
    public long GetHideTimeout()
    {
        return this._hideTimeout;
    }
    /// <summary>
    /// Set Hide timeout in ms
    /// </summary>
    /// <param name="value"></param>
    public void SetHideTimeout(long value)
    {
        this._hideTimeout = value;
    }
    /// <summary>
    /// Get Device Config
    /// </summary>
    public LEC3Config? GetConfigObj()
    {
        return this._configObj;
    }
    /// <summary>
    /// Set Device Config
    /// </summary>
    /// <param name="value"></param>
    public void SetConfigObj(LEC3Config? value)
    {
        this._configObj = value;
    }
    /// <summary>
    /// Get Serial number
    /// </summary>
    public uint GetSerialNumber()
    {
        return this._serialNumber;
    }
    /// <summary>
    /// Get Remote Address
    /// </summary>
    public IPAddress GetAddress()
    {
        return this._remoteAddress;
    }
    /// <summary>
    /// Get Remote Port
    /// </summary>
    public int GetPort()
    {
        return this._port;
    }
    /// <summary>
    /// Get UID String
    /// </summary>
    public string GetUID()
    {
        return this.GetSerialNumber() + " (" + this.GetAddress().ToString() + ":" + this.GetPort() + ")";
    }
    /// <summary>
    /// Get Last seen value
    /// </summary>
    public uint GetLastSeen()
    {
        return this._lastSeen;
    }
    private void SetLastSeen(uint value)
    {
        this._lastSeen = value;
    }
    /// <summary>
    /// Get State
    /// </summary>
    public EthDevice.State GetState()
    {
        return this._currentState;
    }
    /// <summary>
    /// Set State
    /// </summary>
    /// <param name="value"></param>
    public void SetState(EthDevice.State value)
    {
        this._currentState = value;
    }
    /// <summary>
    /// Get Socket connection
    /// </summary>
    public SoltetixAsyncTCPSocket GetSocket()
    {
        return this._socket;
    }
    /// <summary>
    /// Set Socket connection
    /// </summary>
    /// <param name="value"></param>
    public void SetSocket(SoltetixAsyncTCPSocket value)
    {
        this._socket = value;
    }
    /// <summary>
    /// Get Device Key
    /// </summary>
    public LEC3Key GetDeviceKey()
    {
        return this._deviceKey;
    }
    /// <summary>
    /// Set Device Key
    /// </summary>
    /// <param name="value"></param>
    public void SetDeviceKey(LEC3Key value)
    {
        this._deviceKey = value;
    }
    /// <summary>
    /// State becomes Stopped before the socket is disconnected. After that the key is null, last
    /// seen is 0 and the config is empty. GetSerialNumber, GetAddress and GetPort keep their
    /// values.
    /// </summary>
    public void Destroy()
    {
        this.SetState(EthDevice.State.Stopped);
        if (this.GetSocket() != null)
        {
            this.GetSocket().Disconnect();
            var invocationList = this.GetType().GetField("_socket", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as Delegate;
            if (invocationList != null)
            {
                foreach (Delegate obj in invocationList.GetInvocationList())
                    this.GetSocket().DisconnetEvent -= (SoltetixAsyncTCPSocket.DisconnetEventHandler) (object) obj;
            }
            this.SetSocket(null);
        }
        this.SetDeviceKey(null);
        this.SetLastSeen(0U);
        // An empty nullable clears the config, the same as passing null.
        this.SetConfigObj(new LEC3Config?());
    }
    /// <summary>
    /// Has this device timeout
    /// </summary>
    /// <returns>true if this device has timeout</returns>
    public bool IsTimeout()
    {
        // Strictly greater than. With start 10000 and timeout 3000, this becomes true only after
        // 13000 ms. Before the first FlagAsInProgress both are 0, so it is true at once.
        return MiscSystemUtils.CurrentTimeMs > this._statusCheckStart + this._statusCheckTimeout;
    }
    /// <summary>
    /// Flag this device as in-progress
    /// </summary>
    /// <returns></returns>
    public bool FlagAsInProgress(uint maxAttempts, long timeout)
    {
        // Zero attempts skips the in-progress phase and marks the device ready at once, the same
        // as FlagAsInitialized.
        if (maxAttempts == 0U)
        {
            this.SetLastSeen(0U);
            if (this.GetState() != EthDevice.State.Initialized)
            {
                this.SetState(EthDevice.State.Initialized);
                // Raised only on an actual transition into Initialized. Handlers run synchronously
                // on the calling thread.
                if (this._stateChanged != null)
                    this._stateChanged(this, EventArgs.Empty);
            }
            return true;
        }
        // Unlike Initialized, InProgress never raises StateChanged. Last seen holds the attempt
        // budget while the check runs.
        this.SetState(EthDevice.State.InProgress);
        this._statusCheckStart = MiscSystemUtils.CurrentTimeMs;
        this._statusCheckTimeout = timeout;
        this.SetLastSeen(maxAttempts);
        // Both paths return true, so callers cannot use the result to tell them apart.
        return true;
    }
    /// <summary>
    /// Flag this device as initialized
    /// </summary>
    public void FlagAsInitialized()
    {
        this.SetLastSeen(0U);
        // Repeated calls reset last seen each time but notify only once.
        if (this.GetState() != EthDevice.State.Initialized)
        {
            this.SetState(EthDevice.State.Initialized);
            if (this._stateChanged != null)
                this._stateChanged(this, EventArgs.Empty);
        }
    }
}
