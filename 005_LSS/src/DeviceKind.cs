/// <summary>
/// What stands behind one controller row of the device list: a network (Ethernet) device, Art-Net
/// settings, or both. The plain order: nothing saves these values.
/// </summary>
public enum DeviceKind
{
    ArtNet = 0,
    Ethernet = 1,
    LedPro = 2,
}
