/*
 * Records a group name and, when executed, appends a new EffectGroup with that name to the main
 * view model's library. It then repaints whichever window is open so the group appears.
 */
using FenbeRa;
using LSS.GUI.Start;
using LSS.GUI.Objects3D;
using LSS.Data.Timeline;

using FenbeRa.Xml;
using LSS.Terms;
using LSS.Data;

public sealed class AddLibraryGroupAction : CommandBase2
{
    private string groupName;
    public override string TypeName => "AddLibGroup";
    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        groupName = "";
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();
        // The cast throws if src is another command type, so copies must come from an
        // AddLibraryGroupAction.
        var lsrc = (AddLibraryGroupAction)src;
        groupName = lsrc.groupName;
    }

    public override CommandBase2 Clone()
    {
        var a = new AddLibraryGroupAction();
        a.Copy(this);
        return a;
    }

    public override void Execute(MainViewModel param)
    {
        var lib = param.Library;
        lib.Groups.Add(new EffectGroup(groupName));
        var win = param.NewShellWindow;
        if (win != null) {
            win.ActiveView?.Refresh();
        }
        else {
            var mwin = param.LastOpenedWindow;
            mwin?.Redraw();
        }
    }

}
