/// <summary>
/// Computes a seed once, when the type is first used. For each character of the host name it sets
/// the seed to seed*33+char, then clears bit 31 and sets bit 30 of the result.
/// </summary>
public static class MachineIdentity
{
    private static readonly uint machineSeed;

    static MachineIdentity()
    {
        string hostName = System.Net.Dns.GetHostName();
        uint num = 5381u;
        for (int i = 0; i < hostName.Length; i++)
        {
            num = (num << 5) + num + (uint)hostName[i];
        }
        machineSeed = (num & 0x7FFFFFFFu) | 0x40000000;
    }

    public static uint GetMachineSeed()
    {
        return machineSeed;
    }
}
