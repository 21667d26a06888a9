/*
 * Moves one animation entry in the animation library grid, where row selects the group and column
 * the position inside it. Execute removes the entry at the source cell and inserts it at the
 * target cell. When both cells are in the same row and the move is rightward, it shifts the insert
 * index to allow for the removal. Afterwards it refreshes the shell window's active view if there
 * is one, and otherwise redraws the last opened window.
 */
using LSS; using LSS.GUI; using LSS.GUI.NewDesign.Shell; using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class MoveLibAnimAction : CommandBase2
{
    /// <summary>
    /// Both cells stay Unset until the two-argument constructor or Copy fills them.
    /// </summary>
    GridCell2 source = GridCell2.Unset;
    GridCell2 target = GridCell2.Unset;

    public MoveLibAnimAction() { }

    public MoveLibAnimAction(GridCell2 from, GridCell2 to)
    {
        source = from;
        target = to;
    }

    public override string TypeName
    {
        get { return "MoveLibAnim"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.EditLibrary; }
    }

    public override void Clear()
    {
        source = GridCell2.Unset;
        target = GridCell2.Unset;
    }

    /// <summary>
    /// The cast throws if other is not a MoveLibAnimAction.
    /// </summary>
    public override void Copy(CommandBase2 other)
    {
        Clear();
        MoveLibAnimAction b = (MoveLibAnimAction)(object)other;
        source = b.source;
        target = b.target;
    }

    public override CommandBase2 Clone()
    {
        MoveLibAnimAction r = new MoveLibAnimAction();
        r.Copy(this);
        return r;
    }

    /// <summary>
    /// The entry is read before removal, because RemoveAt shifts the later entries.
    /// </summary>
    public override void Execute(MainViewModel viewModel)
    {
        AnimationLibrary2 library = viewModel.Library;
        EffectGroup sourceGroup = library.Groups[source.row];
        StripSceneEntry animation = sourceGroup.Animations[source.column];
        EffectGroup targetGroup = library.Groups[target.row];

        if ( target.row == source.row )
        {
            // Moving left needs no index correction. Example: in [A,B,C,D], moving D from 3 to 1
            // removes it ([A,B,C]) and inserts at 1, giving [A,D,B,C].
            if ( target.column < source.column )
            {
                sourceGroup.Animations.RemoveAt(source.column);
                targetGroup.Animations.Insert(target.column, animation);
            }
            else
            {
                // After removal every later column drops by one, so the insert index is lowered to
                // match. Example: in [A,B,C,D], moving A from 0 to 3 gives [B,C,D] and then
                // inserts at 2, giving [B,C,A,D].
                sourceGroup.Animations.RemoveAt(source.column);
                targetGroup.Animations.Insert(target.column - 1, animation);
            }
        }
        else
        {
            // Across groups the two lists are separate, so removal does not move the target index.
            sourceGroup.Animations.RemoveAt(source.column);
            targetGroup.Animations.Insert(target.column, animation);
        }

        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = viewModel.NewShellWindow;

        // The early return means the older window is left alone whenever a shell window exists.
        if ( shellWindow != null )
        {
            shellWindow.ActiveView?.Refresh();
            return;
        }

        LSSWindow window = viewModel.LastOpenedWindow;
        window?.Redraw();
    }
}
