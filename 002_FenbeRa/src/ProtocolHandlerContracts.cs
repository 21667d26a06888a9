using System.Collections.Generic;

/// <summary>
/// The per-connection protocol handler as tempCodeRunnerFile_1_.cs names it (NullProtocolHandler
/// implements it); its members follow FenbeRa.LEDNET3.LEC3ConnectionInstance one for one: relogin
/// timeout, start, per-frame tasks, incoming TCP command, pending commands, incoming TCP, mapping
/// and partition packets, output encryption and shutdown.
/// </summary>
internal interface dje_zZGG6BR7QVNGKR8ZEPQRR5RXQSFLUC4ZC34MSFKL3AETKPX3STL7RJ2PZXG6RJ5622ASJ8ZK49DLP8SW9ZZ4JZ_ejd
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
}

/// <summary>
/// The connection a protocol handler works on, as tempCodeRunnerFile_1_.cs names it; the one
/// member its handlers call marks the connection established.
/// </summary>
internal interface dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd
{
    void dje_zJV4HE2BEKA2D83Z_ejd();
}
