/*
 * Appends a clone of a library animation to one group of the editor's animation library as an edit
 * command, then redraws the new shell's active view or, if there is no new shell, the last opened
 * window.
 */
global using AddLibraryAnimationAction = AddLibraryAnimAction;
public sealed class AddLibraryAnimAction : IEditCommand
{
    private int groupIndex = -1;

    private LibraryAnimation mAnimation;

    public AddLibraryAnimAction()
    {
    }

    public AddLibraryAnimAction(int index, LibraryAnimation anim)
    {
        groupIndex = index;
        // The constructor clones the animation, so later edits to the caller's object do not
        // change what Execute adds; Copy and Clone instead share the stored instance.
        mAnimation = anim.Clone();
    }

    public override string TypeName => "AddLibAnim";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        groupIndex = -1;
        mAnimation = null;
    }

    public override void Copy(IEditCommand actionParameter)
    {
        Clear();
        AddLibraryAnimAction addLibAnimParameter = (AddLibraryAnimAction)actionParameter;
        groupIndex = addLibAnimParameter.groupIndex;
        mAnimation = addLibAnimParameter.mAnimation;
    }

    public override IEditCommand Clone()
    {
        AddLibraryAnimAction addLibAnimParameter = new AddLibraryAnimAction();
        addLibAnimParameter.Copy(this);
        return addLibAnimParameter;
    }

    public override void Execute(ActionContext editor)
    {
        AnimationLibrary2 library = editor.Library;
        // groupIndex is used unchecked, so it must name an existing group when Execute runs.
        AnimationGroup animationGroup = library.Groups[groupIndex];
        animationGroup.Animations.Add(mAnimation);
        LSS.GUI.NewDesign.Shell.ShellWindow newShellWindow = editor.NewShellWindow;
        if (newShellWindow != null)
        {
            newShellWindow.ActiveView?.Refresh();
        }
        else
        {
            LSS.GUI.LSSWindow lastOpenedWindow = editor.LastOpenedWindow;
            lastOpenedWindow?.Redraw();
        }
    }
}
