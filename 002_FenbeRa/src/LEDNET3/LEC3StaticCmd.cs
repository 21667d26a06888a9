using FenbeRa.Performance;

namespace FenbeRa.LEDNET3;

public class LEC3StaticCmd
{
    private ByteArray data = new ByteArray();

    public unsafe uint CmdType
    {
        get
        {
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
}
