/*
 * An undoable selection of SD card shows by index, kept out of statistics. Execute selects and
 * InvExecute unselects the same shows, which are resolved afresh from context.WEShows at each
 * call. Both act on the SD card view of the new shell when one exists, and otherwise on the last
 * opened SD card window. The description names the show when exactly one is chosen.
 */
using System.Collections.Generic;
using LSS.Data;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;

public sealed class SelectShowsAction : CommandBase2
{
    /// <summary>
    /// Indexes into WEShows.Shows, kept in order with any duplicates.
    /// </summary>
    private List<int> showIndexes = new List<int>();

    public SelectShowsAction()
    {
        IncludeInStatistics = false;
    }

    public SelectShowsAction(int showIndex)
    {
        IncludeInStatistics = false;
        showIndexes.Add(showIndex);
    }

    public SelectShowsAction(List<int> showIndexes)
    {
        IncludeInStatistics = false;
        foreach (int index in showIndexes)
        {
            this.showIndexes.Add(index);
        }
    }

    public override string TypeName
    {
        get { return "SelectSDCardShow"; }
    }

    public override string DisplayName
    {
        get { return "Select show"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override void Clear()
    {
        base.Clear();
        showIndexes.Clear();
    }

    public override void Copy(CommandBase2 source)
    {
        base.Copy(source);
        showIndexes.Clear();
        // A source of another type leaves the list empty instead of throwing.
        if (source is SelectShowsAction other)
        {
            foreach (int index in other.showIndexes)
            {
                showIndexes.Add(index);
            }
        }
    }

    public override CommandBase2 Clone()
    {
        SelectShowsAction copy = new SelectShowsAction();
        copy.Copy(this);
        return copy;
    }

    public override string GenerateDescription(MainViewModel context)
    {
        WEShows data = context.WEShows;
        // Exactly one index gives "Select " plus that show's name; zero or several give "Select
        // shows".
        if (showIndexes.Count == 1)
        {
            int index = showIndexes[0];
            string name = ((IReadOnlyList<ScenePreview>)data.Shows)[index].Name;
            return "Select " + name;
        }
        return "Select shows";
    }

    public override void Execute(MainViewModel context)
    {
        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            // If the active view is not an SD card view or has no view model, nothing is selected.
            SDCardView view = shell.ActiveView as SDCardView;
            SDCardViewModel viewModel = view?.ViewModel;
            if (viewModel != null)
            {
                view.ViewModel.SelectShows(CollectShows(context.WEShows));
            }
        }
        else
        {
            // Without a shell, the last opened window must be an SDCardWindow; any other window
            // makes the `as` yield null and the next line throws.
            SDCardWindow window = context.LastOpenedWindow as SDCardWindow;
            window.SDCardWindowModel.SelectShows(CollectShows(context.WEShows));
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            SDCardView view = shell.ActiveView as SDCardView;
            SDCardViewModel viewModel = view?.ViewModel;
            if (viewModel != null)
            {
                view.ViewModel.UnselectShows(CollectShows(context.WEShows));
            }
        }
        else
        {
            SDCardWindow window = context.LastOpenedWindow as SDCardWindow;
            window.SDCardWindowModel.UnselectShows(CollectShows(context.WEShows));
        }
    }

    public override bool CompareProperty(CommandBase2 other)
    {
        // Any two SelectShowsAction instances compare equal, whatever their indexes.
        return other.TypeName == TypeName;
    }

    /// <summary>
    /// Every stored index must be valid in Shows at call time; the result keeps the stored order.
    /// </summary>
    private List<ScenePreview> CollectShows(WEShows data)
    {
        List<ScenePreview> shows = new List<ScenePreview>();
        foreach (int index in showIndexes)
        {
            shows.Add(((IReadOnlyList<ScenePreview>)data.Shows)[index]);
        }
        return shows;
    }
}
