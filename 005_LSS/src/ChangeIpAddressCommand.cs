/*
 * Undoable edit that changes the selected mapping's IP address. RememberOrigValue must run before
 * Execute so that origIP holds the address to restore. Execute applies newIP and InvExecute
 * restores origIP, each by the same steps: stop the mapping, set its IP, restart it, call
 * SetReceiveAddress, then refresh the mapping view if it is the shell window's active view.
 */
using FenbeRa.Xml;
using System.Net;

public sealed partial class ChangeIpAddressCommand : IEditCommand
{
    /// <summary>
    /// Starts as IPAddress.None, so GenerateDescription and Clear work before any address is given.
    /// </summary>
    private IPAddress newIP = IPAddress.None;

    private IPAddress origIP = IPAddress.None;

    public override string TypeName => "ChangeIPAddress";

    public override ActionKind ActionType => ActionKind.Edit;

    public ChangeIpAddressCommand()
    {
    }

    public ChangeIpAddressCommand(IPAddress inNewIP)
    {
        newIP = inNewIP;
    }

    public override string GenerateDescription(ActionContext cc)
    {
        return "Change IP address " + newIP.ToString();
    }

    public override void Clear()
    {
        newIP = IPAddress.None;
        origIP = IPAddress.None;
    }

    public override void Copy(IEditCommand c)
    {
        Clear();
        // c must be a ChangeIpAddressCommand, or this cast throws InvalidCastException.
        ChangeIpAddressCommand cip = (ChangeIpAddressCommand)c;
        newIP = cip.newIP;
        origIP = cip.origIP;
    }

    public override IEditCommand Clone()
    {
        ChangeIpAddressCommand changeIPAddress = new ChangeIpAddressCommand();
        changeIPAddress.Copy(this);
        return changeIPAddress;
    }

    public override void Execute(ActionContext cc)
    {
        cc.SelectedMapping?.Stop();
        cc.SelectedMapping.IP = newIP;
        cc.SelectedMapping?.Start();

        // SetReceiveAddress gets the address being replaced: origIP here, and newIP in InvExecute.
        SetReceiveAddress(cc, origIP);

        if (cc.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell &&
            shell.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mapping)
        {
            mapping.Refresh();
        }
    }

    public override void InvExecute(ActionContext cc)
    {
        cc.SelectedMapping?.Stop();
        cc.SelectedMapping.IP = origIP;
        cc.SelectedMapping?.Start();

        SetReceiveAddress(cc, newIP);

        if (cc.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell &&
            shell.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mapping)
        {
            mapping.Refresh();
        }
    }

    public override bool CompareProperty(IEditCommand c)
    {
        // Any two commands of this type match, whatever addresses they hold.
        return c.TypeName == TypeName;
    }

    public override void RememberOrigValue(ActionContext cc)
    {
        origIP = cc.SelectedMapping.IP;
    }

    public override bool CopyOrigValue(IEditCommand orig)
    {
        // Takes only origIP from orig and keeps this command's own newIP. It always reports
        // success.
        ChangeIpAddressCommand cip = (ChangeIpAddressCommand)orig;
        origIP = cip.origIP;
        return true;
    }
}
