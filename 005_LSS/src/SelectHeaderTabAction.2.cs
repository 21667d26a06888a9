/// <summary>
/// Selection command that sets the tab index on the window context of the last opened window and
/// then updates that window's controls. RememberOrigValue must run first so InvExecute can restore
/// the tab that was selected before. CompareProperty matches any command with the same TypeName,
/// whatever its tab index. CopyOrigValue therefore lets this command take over the starting tab
/// recorded by another tab selection. GenerateDescription returns ibf when it is not null and
/// otherwise builds text such as "Select tab 2". Copy and Clone carry both indices, so a clone can
/// also undo.
/// </summary>
public sealed class SelectHeaderTabAction : IEditCommand
{
    private int tabIndex = -1;
    private int origTabIndex = -1;


    public SelectHeaderTabAction() { }


    public SelectHeaderTabAction(int TabIndex)
    {
        tabIndex = TabIndex;
    }


    public override string TypeName => "SelectHeaderTab";

    public override ActionKind ActionType => ActionKind.Select;


    public override string GenerateDescription(ActionContext sWorkspace)
    {
        if (ibf != null)
            return ibf;
        else
            return $"Select tab {tabIndex}";
    }


    public override void Clear()
    {
        tabIndex = -1;
        origTabIndex = -1;
    }


    public override void Copy(IEditCommand source)
    {
        Clear();
        SelectHeaderTabAction AN = (SelectHeaderTabAction)source;
        tabIndex = AN.tabIndex;
        origTabIndex = AN.origTabIndex;
    }


    public override IEditCommand Clone()
    {
        SelectHeaderTabAction AN = new SelectHeaderTabAction();
        AN.Copy(this);
        return AN;
    }


    public override void Execute(ActionContext sWorkspace)
    {
        LSS.GUI.LSSWindow FW = sWorkspace.LastOpenedWindow;

        FW.WindowContext.SelectedTabIndex = tabIndex;
        FW.UpdateControls();
    }


    public override void InvExecute(ActionContext sWorkspace)
    {
        LSS.GUI.LSSWindow FW = sWorkspace.LastOpenedWindow;

        FW.WindowContext.SelectedTabIndex = origTabIndex;
        FW.UpdateControls();
    }


    public override void RememberOrigValue(ActionContext sWorkspace)
    {
        LSS.GUI.LSSWindow FW = sWorkspace.LastOpenedWindow;

        origTabIndex = FW.WindowContext.SelectedTabIndex;
    }


    public override bool CopyOrigValue(IEditCommand SourceAction)
    {
        if (CompareProperty(SourceAction))
        {
            SelectHeaderTabAction SA = (SelectHeaderTabAction)SourceAction;
            origTabIndex = SA.origTabIndex;
            return true;
        }
        return false;
    }


    public override bool CompareProperty(IEditCommand A)
    {
        return (A.TypeName == TypeName);
    }
}
