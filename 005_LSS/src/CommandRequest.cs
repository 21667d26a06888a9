/*
 * Undoable edit that changes one property, chosen by propertyId, on the command found at a
 * ChannelAddress2, using a bool, int, double or string value. The constructor overload fixes
 * valueKind, and Execute, InvExecute and RememberOrigValue each branch on it, so only the new and
 * orig fields of that kind are used. RememberOrigValue reads the current value through the getter
 * for that kind. Execute writes the new value and InvExecute the saved one through the matching
 * TestOption overload, and both then refresh the last opened window and the dock widgets of the
 * shell's active view.
 */
using System;
using LSS;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

public sealed class CommandRequest : IEditCommand
{
    /// <summary>
    /// None is what the parameterless constructor and Clear leave; with it, Execute and InvExecute
    /// set nothing and only refresh the views.
    /// </summary>
    public enum ChangeValueKind
    {
        None = 0,
        Bool = 1,
        Int = 2,
        Double = 3,
        String = 4
    }

    private ChangeValueKind valueKind;
    private bool newBool;
    private bool origBool;
    private ChannelAddress2 address = ChannelAddress2.Empty;
    private int propertyId = -1;
    private int newInt = -1;
    private double newDouble = -1.0;
    private string newString = "";
    private int origInt = -1;
    private double origDouble = -1.0;
    private string origString = "";

    public CommandRequest() : base()
    {
    }

    public CommandRequest(ChannelAddress2 adrDir, int pID, bool newValue)
    {
        address = adrDir;
        propertyId = pID;
        valueKind = ChangeValueKind.Bool;
        newBool = newValue;
    }

    public CommandRequest(ChannelAddress2 adrDir, int pID, int newValue)
    {
        address = adrDir;
        propertyId = pID;
        valueKind = ChangeValueKind.Int;
        newInt = newValue;
    }

    public CommandRequest(ChannelAddress2 adrDir, int pID, double newValue)
    {
        address = adrDir;
        propertyId = pID;
        valueKind = ChangeValueKind.Double;
        newDouble = newValue;
    }

    public CommandRequest(ChannelAddress2 adrDir, int pID, string newValue)
    {
        address = adrDir;
        propertyId = pID;
        valueKind = ChangeValueKind.String;
        newString = newValue;
    }

    public override string TypeName => "ChangeCommandProperty2";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        address = ChannelAddress2.Empty;
        propertyId = -1;
        valueKind = ChangeValueKind.None;

        newBool = false;
        newInt = -1;
        newDouble = -1.0;
        newString = "";

        origBool = false;
        origInt = -1;
        origDouble = -1.0;
        origString = "";
    }

    /// <summary>
    /// Copies every field, including the captured originals, so a clone can undo the same change;
    /// the hard cast throws InvalidCastException if src is another command type.
    /// </summary>
    public override void Copy(IEditCommand src)
    {
        Clear();

        CommandRequest arg = (CommandRequest)src;
        address = arg.address;
        propertyId = arg.propertyId;
        valueKind = arg.valueKind;

        newBool = arg.newBool;
        newInt = arg.newInt;
        newDouble = arg.newDouble;
        newString = arg.newString;

        origBool = arg.origBool;
        origInt = arg.origInt;
        origDouble = arg.origDouble;
        origString = arg.origString;
    }

    public override IEditCommand Clone()
    {
        CommandRequest copyTo = new CommandRequest();
        copyTo.Copy(this);
        return copyTo;
    }

    /// <summary>
    /// The target is looked up anew on each call, so Execute and InvExecute act on whatever command
    /// currently sits at address.
    /// </summary>
    public override void Execute(ActionContext Context)
    {
        IEditCommand pDataRecord = Context.GetCommandFromAddress(address);

        if (valueKind == ChangeValueKind.Bool)
            pDataRecord.TestOption(propertyId, newBool);
        else if (valueKind == ChangeValueKind.Int)
            pDataRecord.TestOption(propertyId, newInt);
        else if (valueKind == ChangeValueKind.Double)
            pDataRecord.TestOption(propertyId, newDouble);
        else if (valueKind == ChangeValueKind.String)
            pDataRecord.TestOption(propertyId, newString);

        // The old-style window is refreshed independently of the new main view; either, both or
        // neither may exist.
        if (Context.LastOpenedWindow != null)
            Context.LastOpenedWindow.UpdateControls();

        MainView nMw = Context.NewMainWindow;

        if (nMw != null)
        {
            // Update docks
            if (nMw.OwnerWindow is ShellWindow sh)
            {
                if (sh.ActiveView != null)
                    sh.ActiveView.RefreshAllDockWidgets();
            }
        }
    }

    public override void InvExecute(ActionContext Context)
    {
        IEditCommand pDataRecord = Context.GetCommandFromAddress(address);

        if (valueKind == ChangeValueKind.Bool)
            pDataRecord.TestOption(propertyId, origBool);
        else if (valueKind == ChangeValueKind.Int)
            pDataRecord.TestOption(propertyId, origInt);
        else if (valueKind == ChangeValueKind.Double)
            pDataRecord.TestOption(propertyId, origDouble);
        else if (valueKind == ChangeValueKind.String)
            pDataRecord.TestOption(propertyId, origString);

        if (Context.LastOpenedWindow != null)
            Context.LastOpenedWindow.UpdateControls();

        MainView nMw = Context.NewMainWindow;

        if (nMw != null)
        {
            // Update docks
            if (nMw.OwnerWindow is ShellWindow sh)
            {
                if (sh.ActiveView != null)
                    sh.ActiveView.RefreshAllDockWidgets();
            }
        }
    }

    /// <summary>
    /// Only the orig field of the current kind is filled; if this never runs, InvExecute writes
    /// back the initial defaults, such as -1 for an Int property.
    /// </summary>
    public override void RememberOrigValue(ActionContext Context)
    {
        IEditCommand pDataRecord = Context.GetCommandFromAddress(address);

        if (valueKind == ChangeValueKind.Bool)
        {
            origBool = pDataRecord.__neee07df7f8fce6e373ab8208(propertyId);
        }

        if (valueKind == ChangeValueKind.Int)
        {
            origInt = pDataRecord.FindIndex(propertyId);
        }

        if (valueKind == ChangeValueKind.Double)
        {
            origDouble = pDataRecord.GetScale(propertyId);
        }

        if (valueKind == ChangeValueKind.String)
        {
            origString = pDataRecord.GetLabel(propertyId);
        }
    }

    /// <summary>
    /// Adds nothing of its own; the work is done by the base implementation.
    /// </summary>
    public override void ExecuteCore(ActionContext Context)
    {
        base.ExecuteCore(Context);
    }
}
