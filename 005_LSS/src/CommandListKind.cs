global using ChannelKind = CommandListKind;

/// <summary>
/// The command list a ControlSlot points into: the command under edit, the startup commands, a
/// scene's start or stop (end) commands, or one of the controls' lists. MainViewModel's
/// ResolveCommand/LocateCommand handle the kinds in this order; nothing saves the numbers. The
/// other names are the same lists as the other name set (ChannelKind) and the commands call them.
/// </summary>
public enum CommandListKind
{
    CommandForEdit,
    StartupCommands,
    StartCommands,
    StopCommands,
    MidiDevices,
    ArtNet,
    DmxInput,
    Keyboard,
    Reactivo,

    None = CommandForEdit,
    Unknown = CommandForEdit,
    StartupCmds = StartupCommands,
    Start = StartCommands,
    StartScene = StartCommands,
    StartCommand = StartCommands,
    SceneStartCommand = StartCommands,
    Bank_Start = StartCommands,
    Single = StartCommands,
    Stop = StopCommands,
    StopScene = StopCommands,
    StopCommand = StopCommands,
    SceneStopCommand = StopCommands,
    Bank_Stop = StopCommands,
    End = StopCommands,
    EndCommands = StopCommands,
    Multi = StopCommands,
    MidiControl = MidiDevices,
    ArtnetControl = ArtNet,
    ControlChange = DmxInput,
}
