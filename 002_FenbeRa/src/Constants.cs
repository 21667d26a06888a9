namespace FenbeRa
{
    /// <summary>
    /// Names shared by the code that writes and reads the same files.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The element and attribute names of the device key database (LEC3KeyDatabase) and of
        /// each device's keys in it (LEC3Key); each name is the member's own.
        /// </summary>
        public static class ClientSettings
        {
            public const string DeviceDatabase = "DeviceDatabase";
            public const string StartPOI = "StartPOI";
            public const string Device = "Device";
            public const string SerialNo = "SerialNo";
            public const string PrivateKey = "PrivateKey";
            public const string PublicKey = "PublicKey";
            public const string ActiviationKey = "ActiviationKey";
            public const string Name = "Name";
        }
    }
}
