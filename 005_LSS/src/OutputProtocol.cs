/// <summary>
/// The kinds of data a network device connection sends (LedDeviceConnection.TrySend maps each to
/// its LEC3 command).
/// </summary>
public static class OutputProtocol
{
    // The plain order: nothing saves or sends these values as numbers.
    public enum DeviceCommandKind
    {
        ImageData = 0,
        SingleColor = 1,
        Dimmer = 2,
        Dmx = 3,
    }
}
