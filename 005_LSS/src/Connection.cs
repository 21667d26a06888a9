/*
 * Network link contract, also reachable as INetworkConnection. It covers state-change listeners,
 * remote and local endpoint details, buffers, sending typed device commands with a success flag,
 * and disconnecting.
 */
global using INetworkConnection = Connection;
using System;
using System.Net;

public interface Connection
{
    void AddStateListener(EventHandler handler);

    void RemoveStateListener(EventHandler handler);

    IPAddress GetRemoteAddress();

    int GetLocalPort();

    byte[] GetWriteBuffer();

    byte[] GetSendBuffer();

    bool TrySend(OutputProtocol.DeviceCommandKind kind, byte[] data);

    bool IsConnected();

    void Disconnect();

    string GetHostName();

    uint GetTimeout();

    ushort GetRemotePort();

    int GetBufferSize();
}
