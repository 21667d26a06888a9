namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// Reads the config a controller sends in answer to command 1; the same parse as
    /// LEC3TcpConnection.ParseConfig.
    /// </summary>
    internal static class LEC3ConfigDecoder
    {
        public static LEC3Structs.LEC3Config? Decode(byte[] data, int length)
        {
            return LEC3TcpConnection.ParseConfig(data, length);
        }
    }
}
