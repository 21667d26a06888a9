/*
 * Removes one group from the animation library by its stored index as an edit command. It then
 * refreshes the active shell view or, without a shell window, redraws the last opened window.
 */
using LSS.GUI;
using LSS.GUI.AnimationLibrary;
using LSS.GUI.NewDesign.Shell;

public sealed class RemoveLibGroupEffect : CommandBase2
{
    int _index = -1;

    public RemoveLibGroupEffect()
    {

    }

    public RemoveLibGroupEffect(int index)
    {
        _index = index;
    }

    public override string TypeName => "RemoveLibGroup";
    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        _index = -1;
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();
        RemoveLibGroupEffect actionRemove = (RemoveLibGroupEffect)action;
        _index = actionRemove._index;
    }

    public override CommandBase2 Clone()
    {
        RemoveLibGroupEffect action = new RemoveLibGroupEffect();
        action.Copy(this);
        return action;
    }

//Execute
    public override void Execute(MainViewModel manager)
    {
        AnimationLibrary2 library = manager.Library;
        // Previews are removed while the index still names this group, since RemoveAt shifts every
        // later group down one place.
        ALPreviewManager.RemoveAllPreviewsForGroup(_index);
        library.Groups.RemoveAt(_index);
        
        ShellWindow sw = manager.NewShellWindow;
        if (sw != null)
        {
            sw.ActiveView?.Refresh();
        }
        else
        {
            LSSWindow w = manager.LastOpenedWindow;
            w?.Redraw();
        }
    }
}
