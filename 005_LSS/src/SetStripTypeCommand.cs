/*
 * Undoable edit that changes the strip type of one output in the selected mapping's Ethernet
 * device, reachable also as ChangeStripTypeAction. RememberOrigValue must run before InvExecute,
 * since InvExecute restores the type it stored; Execute applies the chosen type. Both directions
 * notify SelectedStripType and refresh an open MappingView.
 */
global using ChangeStripTypeAction = SetStripTypeCommand;
using FenbeRa.LEDNET3;
using ReactiveUI;
using LSS.GUI.NewDesign.Mapping;

// Change strip type.
public sealed class SetStripTypeCommand : IEditCommand
{
    /// <summary>
    /// Cast of 255 used as the "not set" marker by the constructor defaults and by Clear.
    /// </summary>
    private const StripType.AvTypes NoStripType = (StripType.AvTypes)255;

    /// <summary>
    /// Index into Ethernet.Outputs; stays -1 for a command built without arguments until Copy fills
    /// it.
    /// </summary>
    private int _index = -1;
    private StripType.AvTypes _selectedtype = NoStripType;
    private StripType.AvTypes _origtype = NoStripType;

    public SetStripTypeCommand() : base()
    {
    }


    public SetStripTypeCommand(int index, StripType.AvTypes selectedtype) : this()
    {
        _index = index;
        _selectedtype = selectedtype;
    }

    public override string TypeName => "ChangeMEStripType";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext appEnv)
    {
        var ethernet = appEnv.SelectedMapping.Ethernet;
        var output = ethernet.Outputs[_index];
        // Reads the output's current type, not _selectedtype, so the text depends on whether
        // Execute has already run.
        return $"Change strip type {StripType.GetStrip(output.StripType.Type).Title}";
    }

    public override void Clear()
    {
        _index = -1;
        _selectedtype = NoStripType;
        _origtype = NoStripType;
    }

    public override void Copy(IEditCommand item)
    {
        // Resetting first means all three fields come only from the source.
        Clear();
        var source = (SetStripTypeCommand)item;

        this._index = source._index;
        this._selectedtype = source._selectedtype;
        this._origtype = source._origtype;
    }

    public override IEditCommand Clone()
    {
        var item = new SetStripTypeCommand();
        item.Copy(this);
        return item;
    }

    public override void Execute(ActionContext appEnv)
    {
        var ethernet = appEnv.SelectedMapping.Ethernet;
        var output = ethernet.Outputs[_index];
        // The output gets a strip looked up from the type value, not the type value itself.
        output.StripType = StripType.GetStrip(_selectedtype);

        appEnv.RaisePropertyChanged(nameof(appEnv.SelectedStripType));

        (appEnv.NewShellWindow?.ActiveView as MappingView)?.Refresh();
    }

    public override void InvExecute(ActionContext appEnv)
    {
        var ethernet = appEnv.SelectedMapping.Ethernet;
        var output = ethernet.Outputs[_index];
        output.StripType = StripType.GetStrip(_origtype);

        appEnv.RaisePropertyChanged(nameof(appEnv.SelectedStripType));
        (appEnv.NewShellWindow?.ActiveView as MappingView)?.Refresh();
    }

    /// <summary>
    /// Any other command of this kind matches, whatever output index or type it holds.
    /// </summary>
    public override bool CompareProperty(IEditCommand item) => item.TypeName == TypeName;

    public override void RememberOrigValue(ActionContext appEnv)
    {
        var ethernet = appEnv.SelectedMapping.Ethernet;
        var output = ethernet.Outputs[_index];
        // Only the type value is stored; InvExecute looks the strip up again from it.
        _origtype = output.StripType.Type;
    }

    public override bool CopyOrigValue(IEditCommand item)
    {
        var source = (SetStripTypeCommand)item;
        // Takes over the other command's original type and always reports success.
        _origtype = source._origtype;
        return true;
    }
}
