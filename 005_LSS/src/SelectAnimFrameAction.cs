/*
 * An undoable command that sets the view model's selected animation frame address.
 * RememberOrigValue must capture the current address before Execute runs so that InvExecute can
 * put it back. Execute and InvExecute each write the address and then refresh the last opened
 * window and shell view when they exist. Clone builds an empty instance and Copy fills both stored
 * addresses. CopyOrigValue lets one command take over another's original address when their
 * TypeName matches, and returns false otherwise.
 */
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

/// <summary>
/// Action for selecting an animation frame
/// </summary>
public sealed class SelectAnimFrameAction : CommandBase2
{
    // Stored state
    private StripFrameKey _newFrameAddr = StripFrameKey.Unassigned;
    /// <summary>
    /// Stays Unassigned until RememberOrigValue runs, so undoing before that sets the selection to
    /// Unassigned.
    /// </summary>
    private StripFrameKey _origFrameAddr = StripFrameKey.Unassigned;

    // Constructor
    public SelectAnimFrameAction() : base() { }
    public SelectAnimFrameAction(StripFrameKey aSelFrameAddr) { _newFrameAddr = aSelFrameAddr; }

    // *************************************************
    // properties
    // *************************************************

    public override string TypeName => "SelectAnimFrame";
    public override ActionKind ActionType => ActionKind.Select;

    // *************************************************
    // methods
    // *************************************************

    public override string GenerateDescription( MainViewModel aData )
    {
        // Describes only the target address; the original address plays no part in the text.
        return "Select frame " + _newFrameAddr.GetFrameIndex();
    }

    public override void Clear()
    {
        _newFrameAddr = StripFrameKey.Unassigned;
        _origFrameAddr = StripFrameKey.Unassigned;
    }

    public override void Copy(CommandBase2 aSrc)
    {
        Clear();

        // Copy expects aSrc to be a SelectAnimFrameAction, because both addresses are read from it
        // directly.
        var pSrc = aSrc as SelectAnimFrameAction;

        _newFrameAddr = pSrc._newFrameAddr;
        _origFrameAddr = pSrc._origFrameAddr;
    }

    public override CommandBase2 Clone()
    {
        var vRes = new SelectAnimFrameAction();

        vRes.Copy(this);

        return vRes;
    }

    public override void Execute(MainViewModel aData)
    {
        aData.SelAnimFrameAddr = _newFrameAddr;

        var pWin = aData.LastOpenedWindow;
        // Both refreshes use null-conditional calls, so a missing window or shell view is simply
        // skipped.
        pWin?.UpdateControls();

        // Also update the new shell view if it exists
        var pShellView = aData.LastOpenedShellView;
        pShellView?.Refresh();
    }

    public override void InvExecute(MainViewModel aData)
    {
        // Restores the address captured by RememberOrigValue, then refreshes the same views as
        // Execute.
        aData.SelAnimFrameAddr = _origFrameAddr;

        var pWin = aData.LastOpenedWindow;
        pWin?.UpdateControls();

        // Also update the new shell view if it exists
        var pShellView = aData.LastOpenedShellView;
        pShellView?.Refresh();
    }

    public override void RememberOrigValue(MainViewModel aData)
    {
        _origFrameAddr = aData.SelAnimFrameAddr;
    }

    public override bool CopyOrigValue(CommandBase2 aSrc)
    {
        // CompareProperty checks only TypeName, so any SelectAnimFrame command qualifies; only the
        // original address is taken, and this command's new address is kept.
        if (!CompareProperty(aSrc)) return false;

        var pSrc = aSrc as SelectAnimFrameAction;

        _origFrameAddr = pSrc._origFrameAddr;

        return true;
    }

    public override bool CompareProperty(CommandBase2 aOther)
    {
        return aOther.TypeName == TypeName;
    }
}
