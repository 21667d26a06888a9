using System;
using System.Net;

/// <summary>
/// State-change handlers are added and removed through methods rather than an event. TrySend
/// reports success as a bool.
/// </summary>
public interface Connection
{
    void AddStateChanged(EventHandler handler);

    void RemoveStateChanged(EventHandler handler);

    IPAddress GetAddress();

    int GetPort();

    byte[] GetReceiveBuffer();

    byte[] GetSendBuffer();

    bool TrySend(OutputEnums.CommandKind kind, byte[] data);

    bool IsOpen();

    void Reset();

    string GetDeviceName();

    uint GetSequence();

    ushort GetChecksum();

    int GetTimeout();
}
