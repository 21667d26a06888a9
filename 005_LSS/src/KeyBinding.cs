global using KeyboardCommand = KeyBinding;
using Avalonia.Collections;
using Avalonia.Input;
using FenbeRa.Xml;
using ReactiveUI;
using System.Reflection;
using System.Xml;

/// <summary>
/// <see cref="KeyBinding"/> store information about what command the the user desire to turn ON or OFF,
/// when a given key is being pressed.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class KeyBinding : XmlPersistableObject
{
    private Key key;
    private bool isOn;
    private bool isEnabled;
    private CommandBase2 command;

    /// <summary>
    /// A new binding starts with IsOn true, while Reset and loading start from false.
    /// </summary>
    public KeyBinding()
    {
        key = Key.None;
        isOn = true;
        isEnabled = false;
        command = null;
    }

    /// <summary>
    /// If provided command is a <b>static</b> command, then the command will be turned on if the provided <see cref="Key"/> is found and pressed.
    /// If it's not a static command, then it will be turned on when user unpress the <see cref="Key"/>.
    /// </summary>
    public KeyBinding(Key key, bool isOn, bool isEnabled = true, CommandBase2 command = null)
    {
        this.key = key;
        this.isOn = isOn;
        this.isEnabled = isEnabled;
        this.command = command;
    }

    /// <summary>
    /// Gets or sets the key that toggles this command.
    /// </summary>
    public Key Key
    {
        get => key;
        set
        {
            if (key == value)
            {
                return;
            }
            key = value;
            this.RaisePropertyChanged(nameof(Key));
            this.RaisePropertyChanged(nameof(KeyTitle));
        }
    }

    /// <summary>
    /// For example, Key.A gives "Key: A".
    /// </summary>
    public string KeyTitle => key == Key.None ? "Key: None" : "Key: " + key;

    /// <summary>
    /// Gets or sets whether command needs to be turn on or off.
    /// </summary>
    public bool IsOn
    {
        get => isOn;
        set
        {
            if (isOn == value)
            {
                return;
            }
            isOn = value;
            this.RaisePropertyChanged(nameof(IsOn));
            this.RaisePropertyChanged(nameof(IsOnReadonly));
        }
    }

    public bool IsOnReadonly => isOn;

    /// <summary>
    /// 0 when the binding turns the command on, 1 when it turns it off.
    /// </summary>
    public int MessageIndex => !isOn ? 1 : 0;

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value)
            {
                return;
            }
            isEnabled = value;
            this.RaisePropertyChanged(nameof(IsEnabled));
            this.RaisePropertyChanged(nameof(IsEnabledReadonly));
        }
    }

    public bool IsEnabledReadonly => isEnabled;

    /// <summary>
    /// Gets or sets the command to trigger when those are set/enabled
    /// (<see cref="Key"/> is pressed, or static command active process started.) 
    /// </summary>
    public CommandBase2 Command
    {
        get => command;
        set
        {
            // A different instance of the same command type is ignored, so its state is not taken
            // over. Null or another type is applied.
            if (command == value || (command != null && (value != null && command.GetType() == value.GetType())))
            {
                return;
            }
            command = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    /// <summary>
    /// Position of the first supported command with the same runtime type. It is -1 when there is
    /// no command or its type is not listed.
    /// </summary>
    public int CommandIndex
    {
        get
        {
            if (command == null)
            {
                return -1;
            }

            IAvaloniaReadOnlyList<CommandBase2> commands = Keyboard.SupportedCommands;
            for (int i = 0; i < commands.Count; i++)
            {
                CommandBase2 supportedCommand = commands[i];
                if (supportedCommand.GetType() == command.GetType())
                {
                    return i;
                }
            }

            return -1;
        }
    }

    public KeyboardCommandList Keyboard => ApplicationHost.GetInstance().Context.WEControls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;

    /// <summary>
    /// Resets this <see cref="KeyBinding"/>.
    /// </summary>
    public void Reset()
    {
        // Writes the fields directly, so no change notifications are raised.
        key = Key.None;
        isOn = false;
        isEnabled = false;
        command = null;
    }

    /// <summary>
    /// Returns a <see cref="KeyBinding"/> with the same values of this.
    /// </summary>
    public KeyBinding Clone()
    {
        KeyBinding keyBindingCommand = new KeyBinding();
        keyBindingCommand.CopyFrom(this);

        return keyBindingCommand;
    }

    /// <summary>
    /// Copies <paramref name="keyBindingCommand"/> values into this.
    /// </summary>
    public void CopyFrom(KeyBinding keyBindingCommand)
    {
        // Goes through the setters so changes are notified. If this binding already holds a
        // command of the same type, the Command setter drops the clone.
        Key = keyBindingCommand.Key;
        IsOn = keyBindingCommand.isOn;
        IsEnabled = keyBindingCommand.isEnabled;
        Command = keyBindingCommand.command?.Clone();
    }

    /// <summary>
    /// Saves the DTO to an <see cref="XmlDocument"/>.
    /// </summary>
    public override void SaveXmlState(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
    {
        // Save key as an int.
        int keyInt = (int)key;
        // Key is written as its numeric enum value, and the flags as "True" or "False".
        FenbeRa.Xml.XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "Key", keyInt.ToString()); ;
        FenbeRa.Xml.XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, nameof(IsOn), isOn.ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, nameof(IsEnabled), isEnabled.ToString());

        FenbeRa.SystemUtils.Plugins.PluginUtils.SavePlugin("Command", command, xmlSaveFile, xmlElement);
    }

    /// <summary>
    /// Loads the DTO from an <see cref="XmlDocument"/>.
    /// </summary>
    public override bool LoadXmlState(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        // Starting from Reset means an element absent from the file keeps its reset value; for
        // example, IsOn stays false.
        Reset();
        foreach (XmlNode xmlChild in xmlNode.ChildNodes)
        {
            // Key stored as an int. On load, convert it to Key.
            int keyInt = 0;
            // Values outside 0..int.MaxValue are not accepted as a key.
            if (FenbeRa.Xml.XmlUtils.TryToLoadInt(xmlChild, "Key", 0, int.MaxValue, ref keyInt))
            {
                key = (Key)keyInt;
                continue;
            }

            // The checks run in order and stop at the first match, so the command plugin is tried
            // only on a child that is neither IsOn nor IsEnabled.
            if (!FenbeRa.Xml.XmlUtils.TryToLoadBool(xmlChild, nameof(IsOn), ref isOn) &&
                !FenbeRa.Xml.XmlUtils.TryToLoadBool(xmlChild, nameof(IsEnabled), ref isEnabled) &&
                 FenbeRa.SystemUtils.Plugins.PluginUtils.TryToLoadPlugin("Command", xmlLoadFile, xmlChild, typeof(CommandBase2), Assembly.GetExecutingAssembly(), out FenbeRa.SystemUtils.Plugins.IPlugin DTOPlugin))
            {
                command = (CommandBase2)DTOPlugin;
            }
        }

        // Loading succeeds only when a command was read, so a key and flags without a command
        // report false. Fields are written directly, so loading raises no notifications.
        return command != null;
    }

    // Names the KeyboardCommand callers use (joined from src/KeyboardCommand.cs).
    public void ResetDefaults() => Reset();
    public KeyboardCommand CloneItem() => Clone();
    public void SaveXml(XmlSaveFile file, System.Xml.XmlElement dataIe) => SaveXmlState(file, dataIe);
    public bool LoadXml(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode rootIe) => LoadXmlState(file, rootIe);
}
