/*
 * Undoable command that sets the selected Art-Net device index on the main view model and then
 * refreshes the mapping view. The index comes either from a stored value or from a device object
 * looked up in the workspace's Art-Net mapping. RememberOrigValue stores the index in force
 * beforehand so that InvExecute can restore it.
 */
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;

public sealed class SelectArtNetDeviceCommand : CommandBase2
{
    ControllerConfig? _ArtNetDevice;

    int _NewArtNetDeviceIndex = -1;

    int _OldArtNetDeviceIndex = -1;
    public SelectArtNetDeviceCommand()
    {

    }

    public SelectArtNetDeviceCommand(int DeviceIndex)
    {
        _NewArtNetDeviceIndex = DeviceIndex;
    }

    public SelectArtNetDeviceCommand(ControllerConfig ArtNetDevice)
    {
        _ArtNetDevice = ArtNetDevice;
    }

    public override string TypeName
    {
        get
        {
            return "SelectArtNetDevice";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Select;
        }
    }

    public override string GenerateDescription(MainViewModel Context)
    {
        // With neither a device nor an index given, the command selects nothing, which Execute
        // applies as index -1.
        if (_ArtNetDevice == null && _NewArtNetDeviceIndex == -1)
        {
            return "Unselect Art-Net device";
        }

        return "Select Art-Net device";
    }

    public override void Clear()
    {
        _NewArtNetDeviceIndex = -1;

        _OldArtNetDeviceIndex = -1;

        _ArtNetDevice = null;
    }

    public override void Copy(CommandBase2 Template)
    {
        Clear();

        SelectArtNetDeviceCommand SelectArtNetDeviceControlActionTemplate = (SelectArtNetDeviceCommand)Template;

        _NewArtNetDeviceIndex = SelectArtNetDeviceControlActionTemplate._NewArtNetDeviceIndex;

        _OldArtNetDeviceIndex = SelectArtNetDeviceControlActionTemplate._OldArtNetDeviceIndex;

        _ArtNetDevice = SelectArtNetDeviceControlActionTemplate._ArtNetDevice;
    }

    public override CommandBase2 Clone()
    {
        CommandBase2 clone_VideoActionAndResolumePropertyControl = new SelectArtNetDeviceCommand();

        clone_VideoActionAndResolumePropertyControl.Copy(this);

        return clone_VideoActionAndResolumePropertyControl;
    }

    public override void Execute(MainViewModel Context)
    {
        // A device object takes precedence over the stored index. A device no longer in ADevices
        // gives IndexOf's -1.
        int NewIndex = _ArtNetDevice != null ? Context.WEArtNet.Mapping.ADevices.IndexOf(_ArtNetDevice) : _NewArtNetDeviceIndex;

        Context.SelArtNetDeviceIndex = NewIndex;

        MappingView? NewMappingView = Context.NewShellWindow?.ActiveView as MappingView;

        if (NewMappingView != null)
        {
            NewMappingView.Refresh();

            return;
        }

        // Without an active mapping view in the new shell, the last opened window must be a
        // MappingWindow, because the direct cast throws for any other window.
        LSSWindow? LastOpenedWindow = Context.LastOpenedWindow;

        MappingWindow MW = (MappingWindow)LastOpenedWindow;

        MW.MappingDockWindow.UC.UpdateControls();
    }

    public override void InvExecute(MainViewModel Context)
    {
        // Restores the index captured by RememberOrigValue. If that never ran, the field's initial
        // -1 is applied.
        Context.SelArtNetDeviceIndex = _OldArtNetDeviceIndex;

        MappingView? NewMappingView = Context.NewShellWindow?.ActiveView as MappingView;

        if (NewMappingView != null)
        {
            NewMappingView.Refresh();

            return;
        }

        LSSWindow? LastOpenedWindow = Context.LastOpenedWindow;

        MappingWindow MW = (MappingWindow)LastOpenedWindow;

        MW.MappingDockWindow.UC.UpdateControls();
    }

    /// <summary>
    /// Any two commands of this type match, whatever devices they select.
    /// </summary>
    public override bool CompareProperty(CommandBase2 With)
    {
        CommandBase2 SelectArtNetDeviceControlActionTemplate = With;

        return SelectArtNetDeviceControlActionTemplate.TypeName == TypeName;
    }

    public override void RememberOrigValue(MainViewModel Context)
    {
        _OldArtNetDeviceIndex = Context.SelArtNetDeviceIndex;
    }
}
