namespace LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Which part of a mapping device the detail pane shows: its Ethernet outputs, its DMX items or
/// its Art-Net universes. Nothing saves the values, so they stand in plain order.
/// </summary>
public enum MappingDeviceDetailMode
{
    Ethernet,
    Dmx,
    ArtNet
}
