using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Threading;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using Newtonsoft.Json;
using ReactiveUI;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// A command mapping used to keep track of commands and their dmx addresses
/// </summary>
public class DmxChannel : XmlPersistableObject
{
    /// <summary>
    /// Unset state is DMX address -1 and no command. Value starts at 0 from the constructors and at
    /// -1 after ResetState.
    /// </summary>
    private bool mIsEnabled;
    private CommandBase2 mCommand;
    private int mDMXAddress = -1;
    private int mValue = -1;

    /// <summary>
    /// Create an empty DmxChannel
    /// </summary>
    public DmxChannel()
    {
        DMXAddress = -1;
        Value = 0;
        IsEnabled = false;
        Command = null;
    }

    /// <summary>
    /// Create a new command mapping with the given DMX address
    /// </summary>
    /// <param name="dmxAddress"></param>
    /// <param name="isEnabled"></param>
    /// <param name="command"></param>
    public DmxChannel(int dmxAddress, bool isEnabled, CommandBase2 command)
    {
        DMXAddress = dmxAddress;
        Value = 0;
        IsEnabled = isEnabled;
        Command = command;
    }

    public DmxChannel(int dmxAddress, int value)
    {
        DMXAddress = dmxAddress;
        Value = value;
        IsEnabled = false;
        Command = null;
    }

    /// <summary>
    /// The DMX address of the command
    /// </summary>
    public int DMXAddress
    {
        get { return mDMXAddress; }
        set
        {
            // Setters return early on an unchanged value, so no change notification is raised.
            if (mDMXAddress == value)
            {
                return;
            }

            mDMXAddress = value;
            this.RaisePropertyChanged(nameof(DMXAddress));
            // The read-only mirror shares the field, so its binding is refreshed here too.
            this.RaisePropertyChanged(nameof(DMXAddressReadonly));
        }
    }

    /// <summary>
    /// The DMX address of the command
    /// </summary>
    public int DMXAddressReadonly
    {
        get { return mDMXAddress; }
    }

    /// <summary>
    /// The value of the command
    /// </summary>
    public int Value
    {
        get { return mValue; }
        set
        {
            if (mValue == value)
            {
                return;
            }

            mValue = value;
            this.RaisePropertyChanged(nameof(Value));
            this.RaisePropertyChanged(nameof(ValueReadonly));
        }
    }

    /// <summary>
    /// The value of the command
    /// </summary>
    public int ValueReadonly
    {
        get { return mValue; }
    }

    /// <summary>
    /// Is the command enabled
    /// </summary>
    public bool IsEnabled
    {
        get { return mIsEnabled; }
        set
        {
            if (mIsEnabled == value)
            {
                return;
            }

            mIsEnabled = value;
            this.RaisePropertyChanged(nameof(IsEnabled));
            this.RaisePropertyChanged(nameof(IsEnabledReadonly));
        }
    }

    /// <summary>
    /// Is the command enabled
    /// </summary>
    public bool IsEnabledReadonly
    {
        get { return mIsEnabled; }
    }

    /// <summary>
    /// The command
    /// </summary>
    public CommandBase2 Command
    {
        get { return mCommand; }
        set
        {
            // Only a change of command type counts as a change. A different instance of the same
            // type leaves the current command in place, which matches CommandIndex matching by
            // type.
            if ((object)mCommand == (object)value ||
                ((mCommand != null && value != null && mCommand.GetType() == value.GetType())))
            {
                return;
            }

            mCommand = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    /// <summary>
    /// The command index
    /// </summary>
    public int CommandIndex
    {
        get
        {
            if (mCommand == null)
            {
                return -1;
            }

            // Returns the position of the first supported command with the same runtime type, or
            // -1 if there is no command or no match.
            var actions = Artnet.SupportedCommands;
            for (int i = 0; i < actions.Count; i++)
            {
                var item = actions[i];
                if (item.GetType() == mCommand.GetType())
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// The artnet command
    /// </summary>
    public ArtNetController2 Artnet
    {
        get
        {
            // Looked up from the application host on every access. The result is null if that
            // control is not an ArtNetController2.
            return ApplicationHost.GetInstance().Context.WEControls.GetControl(typeof(ArtNetController2)) as ArtNetController2;
        }
    }

    /// <summary>
    /// Reset everything as if it was just created. To be used
    /// when you want to hijack a command mapping pool
    /// </summary>
    public virtual void ResetState()
    {
        // Fields are written directly, so bindings receive no change notifications. The command
        // object is cleared but kept, not replaced.
        mDMXAddress = -1;
        mValue = -1;
        mIsEnabled = false;

        if (mCommand != null)
        {
            mCommand.Clear();
        }
    }

    /// <summary>
    /// Copy the given mapping into this one
    /// </summary>
    /// <param name="other"></param>
    public void CopyFrom(DmxChannel other)
    {
        DMXAddress = other.mDMXAddress;
        Value = other.mValue;
        IsEnabled = other.mIsEnabled;
        // The command is cloned so the two channels never share one command instance.
        Command = other.mCommand != null ? (CommandBase2)other.mCommand.Clone() : null;
    }

    public override void SaveXmlState(FenbeRa.Xml.XmlSaveFile saveFile, XmlElement commandMappingElement)
    {
        // These element names must match the ones Load reads.
        XmlUtils.AppendElement(saveFile.XmlDoc, commandMappingElement, "DMXAddress", this.mDMXAddress.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, commandMappingElement, "Value", mValue.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, commandMappingElement, "IsEnabled", mIsEnabled.ToString());
        PluginUtils.SavePlugin("Command", mCommand, saveFile, commandMappingElement);
    }

    public override bool Load(FenbeRa.Xml.XmlLoadFile loadFile, XmlNode commandMappingNode)
    {
        // Reset first so elements missing from the XML leave the unset defaults.
        ResetState();
        foreach (XmlNode child in commandMappingNode.ChildNodes)
        {
            XmlNode node = child;
            // A DMX address is only accepted in the range 0 to 511.
            if (XmlUtils.TryToLoadInt(node, "DMXAddress", 0, 511, ref mDMXAddress))
                continue;
            if (XmlUtils.TryToLoadInt(node, "Value", int.MinValue, int.MaxValue, ref mValue))
                continue;
            if (XmlUtils.TryToLoadBool(node, "IsEnabled", ref mIsEnabled))
                continue;
            IPlugin plugin;
            if (PluginUtils.TryToLoadPlugin("Command", loadFile, node, typeof(CommandBase2), System.Reflection.Assembly.GetExecutingAssembly(), out plugin))
            {
                mCommand = (CommandBase2)plugin;
            }

        }
        // Loading counts as successful only if a Command element produced a command.
        return mCommand != null;
    }
}
