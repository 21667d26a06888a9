using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LEC3Keys;
using Xunit;

namespace LSS4.Tests.FenbeRa;

/// <summary>
/// What the LEC3 tests' controllers on 127.0.0.1 read from the device under test and answer it.
/// </summary>
internal static class LEC3FakeController
{
    /// <summary>
    /// One packet as the device wrote it: its 4-byte head ("LEDN", or "LMMC" for the session
    /// key), the command number and the data.
    /// </summary>
    public static async Task<(string head, LEC3Command cmd)> ReadPacket(NetworkStream stream)
    {
        var header = new byte[12];
        int read = 0;
        while (read < 12) read += await stream.ReadAsync(header.AsMemory(read));
        var data = new byte[BitConverter.ToInt32(header, 8)];
        read = 0;
        while (read < data.Length) read += await stream.ReadAsync(data.AsMemory(read));
        var cmd = new LEC3Command();
        cmd.Init(BitConverter.ToUInt32(header, 4), data);
        return (System.Text.Encoding.ASCII.GetString(header, 0, 4), cmd);
    }

    /// <summary>
    /// One command, read back the way the program reads commands.
    /// </summary>
    public static async Task<LEC3Command> ReadCommand(NetworkStream stream)
    {
        var header = new byte[12];
        int read = 0;
        while (read < 12) read += await stream.ReadAsync(header.AsMemory(read));
        var raw = new byte[12 + BitConverter.ToInt32(header, 8)];
        header.CopyTo(raw, 0);
        while (read < raw.Length) read += await stream.ReadAsync(raw.AsMemory(read));
        var cmd = new LEC3Command();
        Assert.True(cmd.TryConvertFromRaw(raw, raw.Length));
        return cmd;
    }

    public static byte[] Command(uint type, byte[] data)
    {
        var cmd = new LEC3Command();
        cmd.Init(type, data);
        return cmd.ConvertToRaw();
    }

    /// <summary>
    /// A key database with one key, serial 1's (the keyed controller of Config(1, ...)), whose
    /// public half becomes the device's key database (LEC3Device.BinaryKeyDatabase), as the program
    /// loads its own. Returns the whole database: GetKeyForSerial(1) opens what the device sends.
    /// </summary>
    public static LEC3KeyDatabase SetGeneratedKeyDatabase()
    {
        var keys = new LEC3KeyDatabase();
        keys.GenerateDatabase(1, 1, 1024);
        var database = new MemoryStream();
        keys.SaveBinaryPublicDB(database);
        LEC3Device.BinaryKeyDatabase = database;
        return keys;
    }

    /// <summary>
    /// A LEC3 controller's config with the given serial number (0: no key) and firmware.
    /// </summary>
    public static LEC3Structs.LEC3Config Config(uint serial, byte firmwareHigh, byte firmwareLow)
    {
        var bl = new LEC3Structs.BLConfig3();
        var serialBytes = new byte[6];
        BitConverter.GetBytes(serial).CopyTo(serialBytes, 0);
        bl.Fill(LEC3Structs.BLConfig3.ProductType.LEC3, new byte[6], serialBytes, new byte[] { 0, 1 }, new byte[] { 1, 1, 0xE8, 0x07 });
        bl.reserved = new byte[10];
        return new LEC3Structs.LEC3Config { firmwareVersionHigh = firmwareHigh, firmwareVersionLow = firmwareLow, maxBufferSize = 1450, blConfig = bl };
    }
}
