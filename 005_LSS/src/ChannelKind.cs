/// <summary>
/// Which command list a command stands in: the command being edited, the startup list, a scene's
/// start or end list, or the list of one of the controls (MIDI, Art-Net, DMX input, keyboard,
/// Reactivo). The values follow the order in which MainViewModel.LocateCommand searches the lists;
/// the other names are the same kinds as the files call them.
/// </summary>
public enum ChannelKind
{
    CommandForEdit = 0,
    StartupCommands = 1,
    StartCommands = 2,
    StopCommands = 3,
    MidiDevices = 4,
    ArtNet = 5,
    DmxInput = 6,
    Keyboard = 7,
    Reactivo = 8,

    Start = StartCommands,
    StartCommand = StartCommands,
    SceneStartCommand = StartCommands,
    Stop = StopCommands,
    End = StopCommands,
    EndCommands = StopCommands,
    StopCommand = StopCommands,
    SceneStopCommand = StopCommands,
}
