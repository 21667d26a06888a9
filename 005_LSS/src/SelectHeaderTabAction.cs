/*
 * Undoable command that selects a header tab in the last opened window and remembers the
 * previously selected tab so InvExecute can select it again. Both directions call UpdateControls
 * after changing the index.
 */
using System;
using LSS.GUI;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SelectHeaderTabAction : CommandBase2
{
    /// <summary>
    /// Both indexes stay -1 until set by the constructor, RememberOrigValue or Copy, and Clear
    /// returns them to -1.
    /// </summary>
    private Int32 mTabIndex = -1;
    private Int32 mOrigIndex = -1;

    public SelectHeaderTabAction() { }

    public SelectHeaderTabAction(Int32 tabIndex)
    {
        mTabIndex = tabIndex;
    }

    public override string TypeName
    {
        get { return "SelectHeaderTab"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override string GenerateDescription(MainViewModel system)
    {
        // A description already stored in description5 wins; otherwise the text reads like "Select
        // tab 3".
        if (description5 != null) return description5;

        return "Select tab " + mTabIndex;
    }

    public override void Clear()
    {
        mTabIndex = -1;
        mOrigIndex = -1;
    }

    public override void Copy(CommandBase2 action)
    {
        this.Clear();

        SelectHeaderTabAction sha = (SelectHeaderTabAction)action;
        mTabIndex = sha.mTabIndex;
        mOrigIndex = sha.mOrigIndex;
    }

    public override CommandBase2 Clone()
    {
        SelectHeaderTabAction res = new SelectHeaderTabAction();

        res.Copy(this);

        return res;
    }

    /// <summary>
    /// The window is looked up at execution time, so the index goes to whichever window was opened
    /// last at that moment.
    /// </summary>
    public override void Execute(MainViewModel system)
    {
        LSSWindow window = system.LastOpenedWindow;

        window.WindowContext.SelectedTabIndex = mTabIndex;
        window.UpdateControls();
    }

    public override void InvExecute(MainViewModel system)
    {
        LSSWindow window = system.LastOpenedWindow;

        window.WindowContext.SelectedTabIndex = mOrigIndex;
        window.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel system)
    {
        LSSWindow window = system.LastOpenedWindow;
        mOrigIndex = window.WindowContext.SelectedTabIndex;
    }

    /// <summary>
    /// Accepts only an action with the same type name, and then takes just its remembered original
    /// index.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!this.CompareProperty(action))
            return false;

        SelectHeaderTabAction sha = action as SelectHeaderTabAction;
        mOrigIndex = sha.mOrigIndex;

        return true;
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        return action.TypeName == TypeName;
    }
}
