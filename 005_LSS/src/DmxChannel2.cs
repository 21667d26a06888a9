/*
 * Holds one DMX channel's settings (a relative address, a value, an enabled flag and an optional
 * command) and exposes them as change-notifying properties, plus read-only mirrors for binding.
 * The address and the command are resolved against the DmxInputDevice fetched from the application
 * host on each access. This gives an absolute address and the command's position in the device's
 * supported list. SaveXmlState writes three elements and the command plugin. LoadXmlState first
 * calls ResetDefaults, then fills the fields directly from child nodes. The global alias lets
 * other code name this class DmxCommandHolder.
 */
global using DmxCommandHolder = DmxChannel2;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

[ByteMarker(1)]
[ByteTag(0)]
public class DmxChannel2 : XmlPersistableObject
{
    /// <summary>
    /// The field initialisers match ResetDefaults, and each constructor then overwrites all four
    /// fields.
    /// </summary>
    int _DMXAddress = -1;
    int _Value = -1;
    bool _IsEnabled = false;
    CommandBase2 _Command = null;

    /// <summary>
    /// A new empty channel starts with address -1, value 0 and no command.
    /// </summary>
    public DmxChannel2()
    {
        _DMXAddress = -1;
        _Value = 0;
        _IsEnabled = false;
        _Command = null;
    }

    public DmxChannel2(int dMX_address, bool isEnabled, CommandBase2 command)
    {
        _DMXAddress = dMX_address;
        _Value = 0;
        _IsEnabled = isEnabled;
        _Command = command;
    }

    public DmxChannel2(int dMX_address, int value)
    {
        _DMXAddress = dMX_address;
        _Value = value;
        _IsEnabled = false;
        _Command = null;
    }

    /// <summary>
    /// Setting a different address notifies DMXAddress and the two properties computed from it; an
    /// equal value raises nothing.
    /// </summary>
    public int DMXAddress
    {
        get
        {
            return _DMXAddress;
        }
        set
        {
            if (_DMXAddress != value)
            {
                _DMXAddress = value;
                this.RaisePropertyChanged("DMXAddress");
                this.RaisePropertyChanged("DMXAddressReadonly");
                this.RaisePropertyChanged("DMXFinalAddress");
            }
        }
    }

    public int DMXAddressReadonly
    {
        get
        {
            return _DMXAddress;
        }
    }

    /// <summary>
    /// Absolute address is the input device's base plus this channel's offset, e.g. base 10 and
    /// offset 5 give 15.
    /// </summary>
    public int DMXFinalAddress
    {
        get
        {
            return DMXIn.DMXAddress + _DMXAddress;
        }
    }

    public int Value
    {
        get
        {
            return _Value;
        }
        set
        {
            if (_Value != value)
            {
                _Value = value;
                this.RaisePropertyChanged("Value");
                this.RaisePropertyChanged("ValueReadonly");
            }
        }
    }

    public int ValueReadonly
    {
        get
        {
            return _Value;
        }
    }

    public bool IsEnabled
    {
        get
        {
            return _IsEnabled;
        }
        set
        {
            if (_IsEnabled != value)
            {
                _IsEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
                this.RaisePropertyChanged("IsEnabledReadonly");
            }
        }
    }

    public bool IsEnabledReadonly
    {
        get
        {
            return _IsEnabled;
        }
    }

    public CommandBase2 Command
    {
        get
        {
            return _Command;
        }
        set
        {
            // Ignores both the same object and a different command of the same runtime type, so
            // assigning a fresh instance of the current command kind raises no notification and
            // keeps the old instance.
            if ((object)_Command == value || (_Command != null && value != null && _Command.GetType() == value.GetType()))
                return;
            _Command = value;
            this.RaisePropertyChanged("Command");
            this.RaisePropertyChanged("CommandIndex");
        }
    }

    /// <summary>
    /// Index of the first supported command whose runtime type matches the current one, or -1 when
    /// there is no command or no match.
    /// </summary>
    public int CommandIndex
    {
        get
        {
            if (_Command == null)
            {
                return -1;
            }
            IAvaloniaReadOnlyList<CommandBase2> supportedCommands = DMXIn.SupportedCommands;
            for (int num = 0; num < ((IReadOnlyCollection<CommandBase2>)supportedCommands).Count; num++)
            {
                CommandBase2 action = ((IReadOnlyList<CommandBase2>)supportedCommands)[num];
                if (action.GetType() == _Command.GetType())
                {
                    return num;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Looked up through the application host on every access; the as-cast yields null if the
    /// registered effect is not a DmxInputDevice.
    /// </summary>
    public DmxInputDevice DMXIn => ApplicationHost.GetInstance().Context.WEControls.GetActionEffect(typeof(DmxInputDevice)) as DmxInputDevice;

    /// <summary>
    /// Writes the fields directly, so no change notifications are raised.
    /// </summary>
    public virtual void ResetDefaults()
    {
        _DMXAddress = -1;
        _Value = -1;
        _IsEnabled = false;
        _Command = null;
    }

    /// <summary>
    /// Goes through the setters so bindings are notified. The command becomes the source's Clone()
    /// result, but the Command setter drops it if it has the same type as the current command.
    /// </summary>
    public void CopyFrom(DmxChannel2 copyFrom)
    {
        DMXAddress = copyFrom._DMXAddress;
        Value = copyFrom._Value;
        IsEnabled = copyFrom._IsEnabled;
        Command = copyFrom._Command != null ? copyFrom._Command.Clone() : null;
    }

    public override void SaveXmlState(XmlSaveFile file, XmlElement node)
    {
        XmlUtils.AppendElement(file.XmlDoc, (XmlNode)node, "DMXAddress", _DMXAddress.ToString());
        XmlUtils.AppendElement(file.XmlDoc, (XmlNode)node, "Value", _Value.ToString());
        XmlUtils.AppendElement(file.XmlDoc, (XmlNode)node, "IsEnabled", _IsEnabled.ToString());
        PluginUtils.SavePlugin("Command", (IPlugin)_Command, file, node);
    }

    public override bool LoadXmlState(XmlLoadFile file, XmlNode node)
    {
        // Resets first so any element missing from the node keeps its default.
        ResetDefaults();
        foreach (XmlNode childNode in node.ChildNodes)
        {
            // The address reader is given bounds 0 and 511; a matching node skips the other
            // readers.
            if (XmlUtils.TryToLoadInt(childNode, "DMXAddress", 0, 511, ref _DMXAddress))
            {
                continue;
            }
            // The command plugin is tried only after the Value and IsEnabled readers have both
            // rejected the node.
            if (!XmlUtils.TryToLoadInt(childNode, "Value", int.MinValue, int.MaxValue, ref _Value)
                && !XmlUtils.TryToLoadBool(childNode, "IsEnabled", ref _IsEnabled)
                && PluginUtils.TryToLoadPlugin("Command", file, childNode, typeof(CommandBase2), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                _Command = (CommandBase2)plugin;
            }
        }
        // Reports success only when a command was loaded, whatever happened to the other fields.
        return _Command != null;
    }
}
