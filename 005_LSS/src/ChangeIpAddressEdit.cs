/*
 * Undoable edit that moves the selected mapping to a new IP address and back. RememberOrigValue
 * must run before Execute to record the current address; otherwise InvExecute restores
 * IPAddress.None. Execute and InvExecute differ only in which address they write and which they
 * pass on as replaced. Each wraps the write in BeginIpChangeManualAddress and
 * EndIpChangeManualAddress, releases the device, raises a SelectedMapping change on the view
 * model, then refreshes the mapping view if it is the shell window's active view.
 */
global using ChangeIpAddressCommand = ChangeIpAddressEdit;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using System.Net;
using ReactiveUI;

public sealed class ChangeIpAddressEdit : CommandBase2
{
    private IPAddress m_IP = IPAddress.None;
    private IPAddress m_OriginalIP = IPAddress.None;

    public ChangeIpAddressEdit() { }
    /// <summary>
    /// The original address stays IPAddress.None until RememberOrigValue or CopyOrigValue sets it.
    /// </summary>
    public ChangeIpAddressEdit(IPAddress newIP)
    {
        this.m_IP = newIP;
    }

    public override string TypeName
    {
        get { return "ChangeIPAddress"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel state)
    {
        return "Change IP address " + this.m_IP.ToString();
    }

    public override void Clear()
    {
        this.m_IP = IPAddress.None;
        this.m_OriginalIP = IPAddress.None;
    }

    public override void Copy(CommandBase2 command)
    {
        this.Clear();

        // A command of any other type makes this cast throw InvalidCastException.
        ChangeIpAddressEdit src = (ChangeIpAddressEdit)command;
        this.m_IP = src.m_IP;
        this.m_OriginalIP = src.m_OriginalIP;
    }

    public override CommandBase2 Clone()
    {
        ChangeIpAddressEdit newCmd = new ChangeIpAddressEdit();
        newCmd.Copy(this);
        return newCmd;
    }

    public override void Execute(MainViewModel state)
    {
        if (state.SelectedMapping != null)
            state.SelectedMapping.BeginIpChangeManualAddress();
        state.SelectedMapping.IP = m_IP;
        if (state.SelectedMapping != null)
            state.SelectedMapping.EndIpChangeManualAddress();
        // The mapping connects again on the new address (ReleaseDevice opens the link).
        state.SelectedMapping.ReleaseDevice();

        // The original address is handed on as the one being replaced; InvExecute passes the new
        // address instead.
        this.BroadcastToCurrentState(state, m_OriginalIP);

        var shellWindow = state.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is MappingView view)
            {
                view.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel state)
    {
        if (state.SelectedMapping != null)
            state.SelectedMapping.BeginIpChangeManualAddress();
        state.SelectedMapping.IP = m_OriginalIP;
        if (state.SelectedMapping != null)
            state.SelectedMapping.EndIpChangeManualAddress();
        // The mapping connects again on the new address (ReleaseDevice opens the link).
        state.SelectedMapping.ReleaseDevice();

        BroadcastToCurrentState(state, m_IP);

        var shellWindow = state.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is MappingView view)
            {
                view.Refresh();
            }
        }
    }

    /// <summary>
    /// Tells what is bound to the selected mapping that its address changed; replacedIP is the
    /// address it held before this step.
    /// </summary>
    private void BroadcastToCurrentState(MainViewModel state, IPAddress replacedIP)
    {
        // Only the SelectedMapping notification is raised, so bindings re-read the mapping, which
        // now holds the written address.
        state.RaisePropertyChanged(nameof(MainViewModel.SelectedMapping));
    }

    /// <summary>
    /// Any other IP change counts as matching, whatever addresses either holds, since only the type
    /// name is compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 command)
    {
        return (command.TypeName == this.TypeName);
    }

    public override void RememberOrigValue(MainViewModel state)
    {
        m_OriginalIP = state.SelectedMapping.IP;
    }

    /// <summary>
    /// Takes the other command's recorded original, so undoing this one returns to the address that
    /// command saw before its own change.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 command)
    {
        ChangeIpAddressEdit cmp = (ChangeIpAddressEdit)command;
        m_OriginalIP = cmp.m_OriginalIP;
        return true;
    }
}
