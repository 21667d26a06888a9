/*
 * Command that selects a library group by stored index, where -1 is the cleared state. Execute
 * writes the index to the view model's SelLibGroupIndex and then refreshes the UI. Clone relies on
 * Copy to carry over the index.
 */
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Shell;

[ByteMarker(1)][ByteTag(0)]
public sealed class SelectLibGroupAction : CommandBase2
{
    int m_iGrIndex = -1;

    public SelectLibGroupAction()
    {
    }

    public SelectLibGroupAction(int index)
    {
        m_iGrIndex = index;
    }

    public override string TypeName => "SelectLibGroup";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        m_iGrIndex = -1;
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();

        // The explicit cast throws if src is a different command type.
        SelectLibGroupAction spCloneSrc = (SelectLibGroupAction)src;

        m_iGrIndex = spCloneSrc.m_iGrIndex;
    }

    public override CommandBase2 Clone()
    {
        SelectLibGroupAction retVal = new SelectLibGroupAction();

        retVal.Copy(this);

        return retVal;
    }

    public override void Execute(MainViewModel env)
    {
        _ = env.Library;
        env.SelLibGroupIndex = m_iGrIndex;

        ShellWindow newShellWindow = env.NewShellWindow;

        // When a shell window exists, only its active view is refreshed and the last opened window
        // is not updated.
        if (newShellWindow != null)
        {
            newShellWindow.ActiveView?.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lastOpenedWindow = env.LastOpenedWindow;

        if (lastOpenedWindow != null)
            lastOpenedWindow.UpdateControls();
    }

}
