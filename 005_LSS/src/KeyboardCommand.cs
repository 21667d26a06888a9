/*
 * Reactive binding from a keyboard key to an edit command, with on and enabled flags. Each setter
 * raises change notifications for its property and for the derived read-only or index companion.
 * CommandIndex finds the position of the command's runtime type in the supported-command list of
 * the application's KeyboardController. Copies clone the command. Save writes Key, IsOn, IsEnabled
 * and the command as a plugin element, and LoadXml reads them back.
 */
using Avalonia.Input;

using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

using ReactiveUI;

public sealed class KeyboardCommand : RenderState
{
    #region Private members

    private Key key = Key.None;
    /// <summary>
    /// Starts true, while ResetDefaults sets it to false.
    /// </summary>
    private bool isOn = true;
    private bool isEnabled = false;
    private IEditCommand Action = null;

    #endregion

    #region Properties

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

    public string KeyTitle
    {
        get
        {
            if (key == Key.None)
            {
                return "Key: None";
            }

            return "Key: " + key;
        }
    }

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

    /// <summary>
    /// Read-only mirrors of the flags; the setters raise notifications for them.
    /// </summary>
    public bool IsOnReadonly => isOn;

    /// <summary>
    /// Selects a message by state: 0 when on, 1 when off.
    /// </summary>
    public int MessageIndex => isOn ? 0 : 1;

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

    public IEditCommand Command
    {
        get => Action;
        set
        {
            // A value whose runtime type matches the current command is ignored, so swapping in
            // another instance of the same command type keeps the old instance.
            if (Action == value || 
                (Action != null && value != null && Action.GetType() == value.GetType()))
            {
                return;
            }
            Action = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    public int CommandIndex
    {
        get
        {
            if (Action == null)
            {
                return -1;
            }

            // The list is looked up through the application on every read. For example, a list [A,
            // B, C] with a command of type B gives 1; a null command or an unlisted type gives -1.
            var list = Keyboard.SupportedCommands;

            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];

                if (item.GetType() == Action.GetType())
                {
                    return i;
                }
            }

            return -1;
        }
    }

    public KeyboardController Keyboard => ApplicationController.GetInstance().Context.WEControls.GetControlData(typeof(KeyboardController)) as KeyboardController;
    #endregion

    #region Construction

    public KeyboardCommand()
    {
    }

    public KeyboardCommand(Key key, bool isOn, bool isEnabled = true, IEditCommand command = null)
    {
        this.key = key;
        this.isOn = isOn;
        this.isEnabled = isEnabled;
        Action = command;
    }

    #endregion

    #region Methods

    public void ResetDefaults()
    {
        // Writes the fields directly, so no change notifications are raised.
        key = Key.None;
        isOn = false;
        isEnabled = false;
        Action = null;
    }

    public KeyboardCommand CloneItem()
    {
        var newData = new KeyboardCommand();

        newData.CopyFrom(this);

        return newData;
    }

    public void CopyFrom(KeyboardCommand a)
    {
        Key = a.Key;
        IsOn = a.isOn;
        IsEnabled = a.isEnabled;
        // Goes through the setter, so if this binding already holds a command of the same type,
        // that command is kept and the clone is discarded.
        Command = a.Action?.Clone();
    }

    public override void SaveXml(XmlSaveFile file, System.Xml.XmlElement dataIe)
    {
        // The key is stored as its integer enum value and read back with a cast.
        XmlUtils.AppendElement(file.XmlDoc, dataIe, "Key", ((int)Key).ToString());
        XmlUtils.AppendElement(file.XmlDoc, dataIe, "IsOn", IsOn.ToString());
        XmlUtils.AppendElement(file.XmlDoc, dataIe, "IsEnabled", IsEnabled.ToString());
        PluginUtils.SavePlugin("Command", (IPlugin)Command, file, dataIe);
    }

    public override bool LoadXml(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode rootIe)
    {
        // Loading starts from the reset state, so any element missing from the file leaves its
        // default.
        ResetDefaults();

        System.Xml.XmlNode dataIe;

        foreach (System.Xml.XmlNode ie in rootIe.ChildNodes)
        {
            dataIe = ie;

            int keyInt = 0;
            // Accepts key values from 0 up to int.MaxValue.
            if (XmlUtils.TryToLoadInt(dataIe, "Key", 0, int.MaxValue, ref keyInt))
            {
                key = (Key)keyInt;
                continue;
            }

            if (XmlUtils.TryToLoadBool(dataIe, "IsOn", ref isOn))
            {
                continue;
            }
            if (XmlUtils.TryToLoadBool(dataIe, "IsEnabled", ref isEnabled))
            {
                continue;
            }

            // The command type is looked up in the executing assembly and must implement
            // IEditCommand.
            if (PluginUtils.TryToLoadPlugin("Command", file, dataIe, typeof(IEditCommand), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                Action = (IEditCommand)plugin;
            }
        }

        // Loading counts as successful only when a command was read.
        return Action != null;
    }

    #endregion
}
