/*
 * Undoable control command that sets one global preview time. Execute pushes previewTime into the
 * rendering machine's context through dpj().kld, mirrors it into the model of whichever main
 * window (old or new) is open, and refreshes that window's controls. RememberOrigValue reads the
 * current time through dpj().klc into origPreviewTime, and InvExecute replays that saved value the
 * same way. Undo therefore restores the earlier time only if RememberOrigValue ran before Execute.
 * Both fields hold -1 until they are set.
 */
using LSS;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

public sealed class AddressEdit : IEditCommand
{
    private long previewTime = -1;
    private long origPreviewTime = -1;

    public AddressEdit() : base()
    {
    }

    public AddressEdit(long newValue)
    {
        previewTime = newValue;
    }

    public override string TypeName => "SetGlobalPreviewTime";

    public override ActionKind ActionType => ActionKind.Control;

    public override string GenerateDescription(ActionContext Context)
    {
        return $"Set preview time {previewTime}";
    }

    public override void Clear()
    {
        previewTime = -1;
        origPreviewTime = -1;
    }

    /// <summary>
    /// src must be an AddressEdit; for any other type the as cast yields null and the field reads
    /// then throw.
    /// </summary>
    public override void Copy(IEditCommand src)
    {
        Clear();

        AddressEdit isrc = src as AddressEdit;

        previewTime = isrc.previewTime;
        origPreviewTime = isrc.origPreviewTime;
    }

    public override IEditCommand Clone()
    {
        AddressEdit copyTo = new AddressEdit();
        copyTo.Copy(this);
        return copyTo;
    }

    public override void Execute(ActionContext Context)
    {
        Context.RenderingMachine.Context.dpj().kld(previewTime);

        MainWindow mW = Context.MainWindow;
        if (mW != null)
        {
            mW.MainWindowModel.PreviewTime = previewTime;
            mW.UpdateControls();
        }

        MainView nMw = Context.NewMainWindow;
        if (nMw != null)
        {
            nMw.MainWindowModel.PreviewTime = previewTime;
            nMw.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext Context)
    {
        Context.RenderingMachine.Context.dpj().kld(origPreviewTime);

        MainWindow mW = Context.MainWindow;
        if (mW != null)
        {
            mW.MainWindowModel.PreviewTime = origPreviewTime;
            mW.UpdateControls();
        }

        MainView nMw = Context.NewMainWindow;
        if (nMw != null)
        {
            nMw.MainWindowModel.PreviewTime = origPreviewTime;
            nMw.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext Context)
    {
        origPreviewTime = Context.RenderingMachine.Context.dpj().klc();
    }

    /// <summary>
    /// Adopts the original value captured by another command of the same type name, so undoing this
    /// one restores that earlier time; otherwise returns false and changes nothing.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand sample)
    {
        if (!CompareProperty(sample))
            return false;
        AddressEdit isrc = sample as AddressEdit;
        origPreviewTime = isrc.origPreviewTime;

        return true;
    }

    /// <summary>
    /// Only the type name is compared, so any two AddressEdit commands match whatever their preview
    /// times.
    /// </summary>
    public override bool CompareProperty(IEditCommand sample)
    {
        var copyFrom = (IEditCommand)sample;
        return copyFrom.TypeName == TypeName;
    }
}
