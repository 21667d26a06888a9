// The connection a protocol handler works on is FenbeRa.LEDNET3.ILEC3TransportCommunicator under
// the name tempCodeRunnerFile_1_.cs gives it.
global using dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd = FenbeRa.LEDNET3.ILEC3TransportCommunicator;
using System.Collections.Generic;
using FenbeRa.LEDNET3;

/// <summary>
/// The per-connection protocol handler as tempCodeRunnerFile_1_.cs names it (NullProtocolHandler
/// implements it); its members follow FenbeRa.LEDNET3.LEC3ConnectionInstance one for one: relogin
/// timeout, start, per-frame tasks, incoming TCP command, pending commands, incoming TCP, mapping
/// and partition packets, output encryption and shutdown. So it is an ILEC3ConnectionInstance, each
/// member handing on to its own.
/// </summary>
internal interface dje_zZGG6BR7QVNGKR8ZEPQRR5RXQSFLUC4ZC34MSFKL3AETKPX3STL7RJ2PZXG6RJ5622ASJ8ZK49DLP8SW9ZZ4JZ_ejd : ILEC3ConnectionInstance
{
    bool dje_zDEETNXHVBRUJHS2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection);

    bool dje_z3J3JWDRL_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection);

    void dje_z7CY3K8AF_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection);

    bool dje_zVFWBJ5P9HP5UWGQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, FenbeRa.LEDNET3.LEC3Command command, byte[] data, int timeout);

    bool dje_z24G8Z8KRWF6QVK2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, List<FenbeRa.LEDNET3.LEC3Command> commands);

    bool dje_zL6LZ3FJGVZUVCGUZX56R2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data);

    bool dje_zKEEXGXFJP29ET9AQK8W3ZQGH3YFQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data);

    bool dje_zM7CZR293UL9A8G2XBNG448U4X7PQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data);

    bool dje_zL8PUNL2E_ejd(byte[] data, out byte[] response);

    void dje_z6NQPVLAH_ejd();

    // As an ILEC3ConnectionInstance.
    bool ILEC3ConnectionInstance.TcpReloginPacketTimeout(ILEC3TransportCommunicator ltc) => dje_zDEETNXHVBRUJHS2_ejd(ltc);
    bool ILEC3ConnectionInstance.StartConnection(ILEC3TransportCommunicator ltc) => dje_z3J3JWDRL_ejd(ltc);
    void ILEC3ConnectionInstance.TasksPerFrame(ILEC3TransportCommunicator ltc) => dje_z7CY3K8AF_ejd(ltc);
    bool ILEC3ConnectionInstance.ProcessIncomingTcpCommand(ILEC3TransportCommunicator ltc, LEC3Command cmd, byte[] cmdData, int cmdDataLength) => dje_zVFWBJ5P9HP5UWGQ_ejd(ltc, cmd, cmdData, cmdDataLength);
    bool ILEC3ConnectionInstance.FetchOrGetUnprocessedCommands(ILEC3TransportCommunicator ltc, List<LEC3Command> cmdList) => dje_z24G8Z8KRWF6QVK2_ejd(ltc, cmdList);
    bool ILEC3ConnectionInstance.ProcessIncomingTcpPacket(ILEC3TransportCommunicator ltc, byte[] cmdData) => dje_zL6LZ3FJGVZUVCGUZX56R2_ejd(ltc, cmdData);
    bool ILEC3ConnectionInstance.ProcessIncomingMappingPacket(ILEC3TransportCommunicator ltc, byte[] cmdData) => dje_zKEEXGXFJP29ET9AQK8W3ZQGH3YFQ_ejd(ltc, cmdData);
    bool ILEC3ConnectionInstance.ProcessIncomingStartPartitionPacket(ILEC3TransportCommunicator ltc, byte[] cmdData) => dje_zM7CZR293UL9A8G2XBNG448U4X7PQ_ejd(ltc, cmdData);
    bool ILEC3ConnectionInstance.EncryptUdpOutputData(byte[] data, out byte[] dataOutput) => dje_zL8PUNL2E_ejd(data, out dataOutput);
    void ILEC3ConnectionInstance.Suicide() => dje_z6NQPVLAH_ejd();
}

/// <summary>
/// The one member of the connection that its handlers call: it marks the connection established.
/// </summary>
internal static class ProtocolHandlerConnectionExtensions
{
    public static void dje_zJV4HE2BEKA2D83Z_ejd(this ILEC3TransportCommunicator connection) => connection.SetUdpOpenedAndEstablished();
}
