/*
 * Holds a fixed 33-byte packet record. ToBytes writes the fields at fixed offsets (opcode 0,
 * source id 2, data 6, offset 24, length 28, flags 30, tag 32), and FromBytes reads them back from
 * the same offsets. Multi-byte fields use BitConverter's machine byte order in both directions.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ArtNetPacket
{
  public ushort Opcode;
  public uint SourceId;
  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
  public byte[] Data;
  public uint Offset;
  public ushort Length;
  public ushort Flags;
  public byte Tag;

  public ArtNetPacket()
  {
    Opcode = 0;
    SourceId = 0;
    Data = new byte[18];
    Offset = 0;
    Length = 0;
    Flags = 0;
    Tag = 0;
  }

  public byte[] ToBytes()
  {
    // The size is 2 + 4 + 18 + 4 + 2 + 2 + 1 = 33 bytes. Data must hold at least 18 bytes;
    // anything past the first 18 is not written.
    byte[] packetBytes = new byte[33];

    byte[] opcodeBytes = BitConverter.GetBytes(Opcode);
    Array.Copy(opcodeBytes, 0, packetBytes, 0, 2);

    byte[] sourceIdBytes = BitConverter.GetBytes(SourceId);
    Array.Copy(sourceIdBytes, 0, packetBytes, 2, 4);

    Array.Copy(Data, 0, packetBytes, 6, 18);

    byte[] offsetBytes = BitConverter.GetBytes(Offset);
    Array.Copy(offsetBytes, 0, packetBytes, 24, 4);

    byte[] lengthBytes = BitConverter.GetBytes(Length);
    Array.Copy(lengthBytes, 0, packetBytes, 28, 2);

    byte[] flagsBytes = BitConverter.GetBytes(Flags);
    Array.Copy(flagsBytes, 0, packetBytes, 30, 2);

    packetBytes[32] = Tag;

    return packetBytes;
  }


  /// <summary>
  /// The array needs at least 33 bytes, otherwise BitConverter or Array.Copy throws.
  /// </summary>
  static public ArtNetPacket FromBytes(byte[] byteArray)
  {
    ArtNetPacket packet = new ArtNetPacket();
    packet.Opcode = BitConverter.ToUInt16(byteArray, 0);
    packet.SourceId = BitConverter.ToUInt32(byteArray, 2);
    Array.Copy(byteArray, 6, packet.Data, 0, 18);
    packet.Offset = BitConverter.ToUInt32(byteArray, 24);
    packet.Length = BitConverter.ToUInt16(byteArray, 28);
    packet.Flags = BitConverter.ToUInt16(byteArray, 30);
    packet.Tag = byteArray[32];
    return packet;
  }
}
