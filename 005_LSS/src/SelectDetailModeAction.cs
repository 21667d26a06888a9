/*
 * Undoable command that switches the device detail mode of the mapping view between values such as
 * Ethernet and Dmx. RememberOrigValue captures the current mode before Execute applies the new
 * one, and InvExecute restores the captured mode. Each of these three methods first looks for a
 * MappingView as the active view of the new shell window, and falls back to the legacy
 * MappingWindow only when there is none.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;
using System.Linq;

public sealed partial class SelectDetailModeAction : CommandBase2
{
    /// <summary>
    /// Mode that Execute applies. It is set by the constructor, by Copy or by Clear.
    /// </summary>
    private LSS.GUI.NewDesign.Mapping.MappingDeviceDetailMode mode;
    /// <summary>
    /// Mode that InvExecute restores. It is filled by RememberOrigValue or taken over in Copy.
    /// </summary>
    private LSS.GUI.NewDesign.Mapping.MappingDeviceDetailMode origMode;
    
    public SelectDetailModeAction()
    {
    }

    public SelectDetailModeAction(LSS.GUI.NewDesign.Mapping.MappingDeviceDetailMode mode)
    {
        this.mode = mode;
    }


    public override string TypeName => "SelectDeviceDetailMode";
    
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return $"Select detail mode {this.mode}";
    }

    /// <summary>
    /// Resets both modes to Ethernet, which is also the state a fresh Clone starts from before Copy
    /// overwrites it.
    /// </summary>
    public override void Clear()
    {
        mode = MappingDeviceDetailMode.Ethernet;
        origMode = MappingDeviceDetailMode.Ethernet;
    }
    
    public override void Copy(CommandBase2 from)
    {
        Clear();
        SelectDetailModeAction frommode = (SelectDetailModeAction)from;
        this.mode = frommode.mode;
        this.origMode = frommode.origMode;
    }

    public override CommandBase2 Clone()
    {
        SelectDetailModeAction mode = new();
        mode.Copy(this);
        return mode;
    }

    public override void Execute(MainViewModel lf)
    {
        if (lf.NewShellWindow is ShellWindow sw)
        {
            if (sw.ActiveView is MappingView mv)
            {
                mv.Workspace.DeviceDetailMode = mode;
                mv.Refresh();
                return;
            }
        }
        
        // legacy
        var window = (MappingWindow)lf.LastOpenedWindow;
        MappingUC window2 = window.MappingDockWindow.UC;
        // Only Ethernet and Dmx map to a legacy selection call; any other mode leaves the legacy
        // control's selection unchanged before the refresh.
        if (window2 != null)
        {
            if(this.mode == MappingDeviceDetailMode.Ethernet)
            {
                window2.SelectEthernet();
            }
            else if(this.mode == MappingDeviceDetailMode.Dmx)
            {
                window2.SelectDMX();
            }
        }
        
        window.MappingDockWindow.UC.UpdateControls();
    }

    public override void InvExecute(MainViewModel lf)
    {
        if (lf.NewShellWindow is ShellWindow sw)
        {
            if (sw.ActiveView is MappingView mv)
            {
                mv.Workspace.DeviceDetailMode = origMode;
                mv.Refresh();
                return;
            }
        }
        
        // legacy
        var window = (MappingWindow)lf.LastOpenedWindow;
        MappingUC window2 = window.MappingDockWindow.UC;
        if (window2 != null)
        {
            if(this.origMode == MappingDeviceDetailMode.Ethernet)
            {
                window2.SelectEthernet();
            }
            else if(this.origMode == MappingDeviceDetailMode.Dmx)
            {
                window2.SelectDMX();
            }
        }
        
        window.MappingDockWindow.UC.UpdateControls();
    }
    
    /// <summary>
    /// Matches any action with the same TypeName, whatever mode it holds.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        return action.TypeName == this.TypeName;
    }

    public override void RememberOrigValue(MainViewModel f)
    {
        if (f.NewShellWindow is ShellWindow sw)
        {
            if (sw.ActiveView is MappingView mv)
            {
                this.origMode = mv.Workspace.DeviceDetailMode;
                return;
            }
        }
        
        // Without a new-shell mapping view the previous mode is not read, so undo in the legacy
        // window always selects Ethernet.
        origMode = MappingDeviceDetailMode.Ethernet;
    }
}
