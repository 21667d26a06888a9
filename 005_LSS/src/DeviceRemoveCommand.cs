/*
 * Undoable command that changes which ME output strip is selected in the action context, and
 * reports itself as a Select action under the type name SelectMEObject. RememberOrigValue captures
 * the current selection before Execute applies the new address, and InvExecute puts the captured
 * one back. Both directions then redraw either a MappingView in the new shell or the last opened
 * MappingWindow.
 */
using System;

/// <summary>
/// Select an ME output strip.
/// </summary>
public sealed class DeviceRemoveCommand : IEditCommand
{
    /// <summary>
    /// Target selection given to the constructor; the default constructor leaves it as NoAddr until
    /// Copy fills it, as Clone does.
    /// </summary>
    private StripAddress NewAddress = StripAddress.NoAddr();
    /// <summary>
    /// Selection seen before Execute, filled by RememberOrigValue or CopyOrigValue and restored by
    /// InvExecute.
    /// </summary>
    private StripAddress OrigAddress = StripAddress.NoAddr();

    #region Constructor(s)

    /// <summary>
    /// Default constructor.
    /// </summary>
    public DeviceRemoveCommand()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="newAddr">The ME output strip address.</param>
    public DeviceRemoveCommand(StripAddress newAddr)
    {
        NewAddress = newAddr;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Returns a short string that can be used to represent the object's type.
    /// For example, MoveSceneObjectAction returns "MoveSceneObject".
    /// </summary>
    public override String TypeName
    {
        get { return "SelectMEObject"; }
    }

    /// <summary>
    /// Returns whether the Action is an Edit, Add, Move, etc.
    /// </summary>
    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    #endregion

    public override void Clear()
    {
        NewAddress.Clear();
        OrigAddress.Clear();
    }


    public override void Copy(IEditCommand action)
    {
        Clear();

        // The cast throws InvalidCastException unless action is a DeviceRemoveCommand.
        DeviceRemoveCommand sma = (DeviceRemoveCommand)action;
        NewAddress = sma.NewAddress;
        OrigAddress = sma.OrigAddress;
    }

    public override IEditCommand Clone()
    {
        DeviceRemoveCommand sma = new DeviceRemoveCommand();
        sma.Copy(this);
        return sma;
    }


    public override void Execute(ActionContext executionContext)
    {
        // When the new shell's active view is a MappingView, only that view is refreshed;
        // otherwise LastOpenedWindow must be a MappingWindow, since the direct cast below throws
        // for any other window type.
        DALDAREL.GUI.NewDesign.Mapping.MappingView mappingView = (executionContext.NewShellWindow?.ActiveView as DALDAREL.GUI.NewDesign.Mapping.MappingView);
        if (mappingView != null)
        {
            executionContext.SelMEOutputStripAddr = NewAddress;
            mappingView.Refresh();
            return;
        }

        executionContext.SelMEOutputStripAddr = NewAddress;
        DALDAREL.GUI.Mapping.MappingWindow mappingWindow = (DALDAREL.GUI.Mapping.MappingWindow)executionContext.LastOpenedWindow;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
    }


    public override void InvExecute(ActionContext executionContext)
    {
        // Mirrors Execute with OrigAddress, so undo shows the selection taken by
        // RememberOrigValue.
        DALDAREL.GUI.NewDesign.Mapping.MappingView mappingView = (executionContext.NewShellWindow?.ActiveView as DALDAREL.GUI.NewDesign.Mapping.MappingView);
        if (mappingView != null)
        {
            executionContext.SelMEOutputStripAddr = OrigAddress;
            mappingView.Refresh();
            return;
        }

        executionContext.SelMEOutputStripAddr = OrigAddress;
        DALDAREL.GUI.Mapping.MappingWindow mappingWindow = (DALDAREL.GUI.Mapping.MappingWindow)executionContext.LastOpenedWindow;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
    }


    public override Boolean CompareProperty(IEditCommand action)
    {
        // Matches on type name alone, so any two of these commands compare equal whatever
        // addresses they hold.
        return (action.TypeName == TypeName);
    }


    public override void RememberOrigValue(ActionContext executionContext)
    {
        OrigAddress = executionContext.SelMEOutputStripAddr;
    }

    public override Boolean CopyOrigValue(IEditCommand action)
    {
        // Takes the other command's remembered address and always reports success; the cast needs
        // a DeviceRemoveCommand.
        DeviceRemoveCommand sma = (DeviceRemoveCommand)action;
        OrigAddress = sma.OrigAddress;
        return true;
    }
}
