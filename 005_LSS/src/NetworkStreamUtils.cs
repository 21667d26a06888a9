public static class NetworkStreamUtils
{
    /// <summary>
    /// Ends every stream to the network devices: each connected device is disconnected.
    /// </summary>
    public static void StopEverything()
    {
        foreach (EthernetDevice device in DeviceRegistry.GetDevices())
            if (device != null && device.IsConnected())
                device.Disconnect();
    }
}
