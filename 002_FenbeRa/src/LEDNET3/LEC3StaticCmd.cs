/*
 * Wraps a byte buffer that holds one command: a three-word header (the header constant, the
 * command type and the payload length) followed by the payload. InitAndCopyDataFrom writes this
 * layout and CmdType reads the type back from it.
 */
using FenbeRa.Performance;

namespace FenbeRa.LEDNET3;

public class LEC3StaticCmd
{
    private ByteArray data = new ByteArray();

    public unsafe uint CmdType
    {
        get
        {
            // Buffers shorter than a full LEC3Cmd report type 0; otherwise the type is the second
            // 32-bit word, at offset 4.
            int num = sizeof(LEC3Structs.LEC3Cmd);
            if (data.UsedLength < num)
            {
                return 0u;
            }

            return BitConverter.ToUInt32(data.Array, 4);
        }
    }

    public ByteArray Data
    {
        get { return data; }
        set { data = value; }
    }

    /// <summary>
    /// Fills Data with the command header ("LEDN", cmdType, size) and a copy of cmdData's used
    /// bytes, reusing Data's buffer.
    /// </summary>
    public void InitAndCopyDataFrom(uint cmdType, ByteArray cmdData)
    {
        int headerSize = sizeof(uint) * 3;
        int total = headerSize + cmdData.UsedLength;
        // Grows the buffer only when it is too small; for example, a 20-byte payload needs 12 + 20
        // = 32 bytes.
        if (data.MaxLength < total)
        {
            data.IncreaseMaxSize(total);
        }
        data.Clear();
        data.Append(BitConverter.GetBytes(LEC3Structs.LEC3Cmd.LEDNETHeader));
        data.Append(BitConverter.GetBytes(cmdType));
        data.Append(BitConverter.GetBytes((uint)cmdData.UsedLength));
        // The payload is block-copied past the 12 header bytes, so UsedLength is set explicitly
        // afterwards to include it.
        Buffer.BlockCopy(cmdData.Array, 0, data.Array, headerSize, cmdData.UsedLength);
        data.UsedLength = total;
    }
}
