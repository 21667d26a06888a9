/*
 * Undoable select command, also exposed globally as SelectAnimFrameAction, that sets the context's
 * selected animation frame address and refreshes the last opened window and shell view.
 * RememberOrigValue stores the current selection so InvExecute can put it back. CopyOrigValue lets
 * another command of the same type name hand over its saved original. Both addresses start as
 * FrameAddress.Unassigned.
 */
global using SelectAnimFrameAction = CommandTarget;
using LSS;
using LSS.GUI;
using LSS.GUI.NewDesign;

public sealed class CommandTarget : IEditCommand
{
    private FrameAddress frameAddress = FrameAddress.Unassigned;
    private FrameAddress origFrameAddress = FrameAddress.Unassigned;

    public CommandTarget() : base()
    {
    }

    public CommandTarget(FrameAddress newValue)
    {
        frameAddress = newValue;
    }

    public override string TypeName => "SelectAnimFrame";

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext Context)
    {
        // The description shows only the frame index taken from the address.
        return $"Select frame {frameAddress.GetFrameIndex()}";
    }

    public override void Clear()
    {
        frameAddress = FrameAddress.Unassigned;
        origFrameAddress = FrameAddress.Unassigned;
    }

    public override void Copy(IEditCommand src)
    {
        Clear();

        // src must be a CommandTarget; for another type the as cast yields null and reading its
        // fields throws.
        CommandTarget isrc = src as CommandTarget;

        frameAddress = isrc.frameAddress;
        origFrameAddress = isrc.origFrameAddress;
    }

    public override IEditCommand Clone()
    {
        CommandTarget copyTo = new CommandTarget();
        copyTo.Copy(this);
        return copyTo;
    }

    public override void Execute(ActionContext Context)
    {
        Context.SelAnimFrameAddr = frameAddress;

        LSSWindow mW = Context.LastOpenedWindow;
        if (mW != null)
            mW.UpdateControls();

        ShellView nMw = Context.LastOpenedShellView;
        if (nMw != null)
            nMw.Refresh();
    }

    public override void InvExecute(ActionContext Context)
    {
        Context.SelAnimFrameAddr = origFrameAddress;

        LSSWindow mW = Context.LastOpenedWindow;
        if (mW != null)
            mW.UpdateControls();

        ShellView nMw = Context.LastOpenedShellView;
        if (nMw != null)
            nMw.Refresh();
    }

    public override void RememberOrigValue(ActionContext Context)
    {
        origFrameAddress = Context.SelAnimFrameAddr;
    }

    public override bool CopyOrigValue(IEditCommand sample)
    {
        if (!CompareProperty(sample))
            return false;
        CommandTarget isrc = sample as CommandTarget;
        origFrameAddress = isrc.origFrameAddress;

        return true;
    }

    /// <summary>
    /// Matching is by type name alone, so the frame addresses of the two commands are not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand sample)
    {
        var copyFrom = (IEditCommand)sample;
        return copyFrom.TypeName == TypeName;
    }
}
