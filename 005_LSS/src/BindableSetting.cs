/*
 * Holds one binding of a channel address, an integer value, an enabled flag and a command object,
 * raises ReactiveUI change notifications and saves itself to XML. Each settable property ignores
 * an unchanged value and otherwise raises both its own name and its read-only twin, so bindings to
 * either refresh. CommandIndex finds the command's position by runtime type in the application's
 * supported MIDI command list. LoadXmlState resets every field first, fills what the child
 * elements provide, and succeeds only when a command was read.
 */
using System.Reflection;
using System.Xml;

using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

using ReactiveUI;

public class BindableSetting : XmlPersistableObject
{
    protected ChannelNumber address;
    protected bool isEnabled = false;
    protected int value_ = -1;
    protected CommandBase2 command;

    // BindableSetting
    public BindableSetting()
    {
        address = new ChannelNumber(0,0); 
        value_ = 0;
        isEnabled = false;
        
        // A setting built here has no command, so CommandIndex reports -1 until one is assigned.
        command = null;
    }
    
    // BindableSetting
    public BindableSetting(ChannelNumber addr, bool e, CommandBase2 c)
    {
        address = addr;
        value_ = 0;
        isEnabled = e;

        command = c;
    }

    // Address
    public ChannelNumber Address 
    { 
        get => address; 

        set
        {
            // Returning early on an equal value keeps repeated assignments from raising
            // notifications.
            if (address == value)
                return;

            address = value;
            
            this.RaisePropertyChanged("Address");
            this.RaisePropertyChanged("AddressReadonly");
        }
    }

    // AddressReadonly
    public ChannelNumber AddressReadonly => address;

    // Value
    public int Value 
    { 
        get => value_; 

        set
        {
            if (value_ == value)
                return;

            value_ = value;
            
            this.RaisePropertyChanged("Value");
            this.RaisePropertyChanged("ValueReadonly");
        }
    }

    // ValueReadonly
    public int ValueReadonly => value_;

    // IsEnabled
    public bool IsEnabled 
    { 
        get => isEnabled;

        set
        {
            if (isEnabled == value)
                return;

            isEnabled = value;
            
            this.RaisePropertyChanged("IsEnabled");
            this.RaisePropertyChanged("IsEnabledReadonly");
        }
    }

    // IsEnabledReadonly
    public bool IsEnabledReadonly => isEnabled;

    // Command
    public CommandBase2 Command
    { 
        get => command;

        set
        {
            // A new instance of the same runtime type counts as unchanged and is not stored, so
            // swapping one command for another of the same class keeps the current instance and
            // its state.
            if (command == value || (command != null && value != null && command.GetType() == value.GetType()))
                return;

            command = value;
            
            this.RaisePropertyChanged("Command");
            this.RaisePropertyChanged("CommandIndex");
        }
    }

    // CommandIndex
    public int CommandIndex 
    {
        get
        {
            // With no command, -1 stands for "no entry selected".
            if (command is null)
                return -1;

            var controls = ApplicationHost.GetInstance().Context.WEControls.MIDI.SupportedCommands;

            // Matches on exact runtime type, not on instance; e.g. with supported list [A, B, C]
            // and a command of type B, the result is 1; a type absent from the list also gives -1.
            for (int i = 0; i < controls.Count; i ++)
            {
                CommandBase2 control = controls[i];
                if (control.GetType() == command.GetType())
                {
                    return i;
                }
            }

            return -1;
        }
    }

    // SaveXmlState
    public override void SaveXmlState(XmlSaveFile saveFile, XmlElement element)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, element, "Value", value_.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, element, "IsEnabled", isEnabled.ToString());

        // The address is stored as attributes on its own Address child element rather than as
        // text.
        XmlElement addressEl = saveFile.XmlDoc.CreateElement("Address");
        address.SaveAttributes(saveFile, addressEl);
        element.AppendChild(addressEl);
        
        PluginUtils.SavePlugin("Command", (IPlugin)command, saveFile, element);
    }

    // LoadXmlState
    public override bool LoadXmlState(XmlLoadFile loadFile, XmlNode element)
    {
        // Resetting first means any element missing from the file leaves a default value, never
        // the state from before the load.
        ResetDefaults();
        
        foreach (XmlNode childNode in element.ChildNodes)
        {
            // Each child is tried against Value, IsEnabled, Address and Command in turn; the first
            // match moves on to the next child.
            if (XmlUtils.TryToLoadInt(childNode, "Value", 0, int.MaxValue, ref value_) == true)
            {
                continue;
            }
            
            if (XmlUtils.TryToLoadBool(childNode, "IsEnabled", ref isEnabled) == true)
            {
                continue;
            }
            
            if (childNode.Name == "Address")
            {
                // Reads into the ChannelNumber that ResetDefaults just assigned.
                address.LoadAttributes(loadFile, childNode);
                continue;
            }

            if (PluginUtils.TryToLoadPlugin("Command", loadFile, childNode, typeof(CommandBase2), Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                // If the file holds several Command elements, the last one that loads wins.
                command = (CommandBase2)plugin;
            }
        }

        // A file with a value, flag and address but no loadable command still reports failure.
        return command != null;
    }

    // ResetDefaults
    public virtual void ResetDefaults()
    {
        // Assigns fields directly, so no change notifications are raised here.
        address = new ChannelNumber(0,0);
        value_ = 0;
        isEnabled= false;
        command = null;
    }

    // CopyFrom
    public virtual void CopyFrom(BindableSetting control)
    {
        // Going through the public setters raises notifications only for values that differ from
        // the source.
        Address = control.address;
        Value = control.value_;
        IsEnabled = control.isEnabled; 

        // A Clone() of the source's command is passed rather than its instance, but the Command
        // setter still keeps the current one if it has the same type.
        Command = control.command != null ? control.command.Clone() : null;
    }
}
