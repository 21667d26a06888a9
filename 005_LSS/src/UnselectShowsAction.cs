/*
 * Clears the show selection in the SD card view, and on undo restores it from a list captured by
 * RememberOrigValue. Each method works on the active SDCardView of the new shell window when that
 * window exists, and otherwise on the last opened window taken as an SDCardWindow.
 * RememberOrigValue must run before Execute, because once the selection is cleared there is
 * nothing left to capture.
 */
using Avalonia.Collections;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.SDCards;

public sealed class UnselectShowsAction : IEditCommand
{
    private AvaloniaList<Show> rememberedShows = new AvaloniaList<Show>();
    
    public UnselectShowsAction()
    {
        IncludeInStatistics = false;
    }

    public override string TypeName
    {
        get
        {
            return "UnselectSDCardAllShows";
        }
    }

    public override string DisplayName => "Unselect shows";

    public override ActionKind ActionType => ActionKind.Select;

    public override IEditCommand Clone()
    {
        UnselectShowsAction copy = new UnselectShowsAction();
        copy.Copy(this);

        return copy;
    }

    #region Overrides
    /// <inheritdoc/>
    public override string GenerateDescription(ActionContext context)
    {
        return "Unselect all shows";
    }

    /// <summary>
    /// In the new shell, nothing happens unless the SD card view is the active view.
    /// </summary>
    public override void Execute(ActionContext namespace_Rendering_Context)
    {
        if (namespace_Rendering_Context.NewShellWindow != null)
        {
            if (namespace_Rendering_Context.NewShellWindow?.ActiveView is SDCardView sdCardView)
            {
                sdCardView.ViewModel.UnselectAllShows();
            }
        }
        else
        {
            SDCardWindow sdCardWindow = namespace_Rendering_Context.LastOpenedWindow as SDCardWindow;
            sdCardWindow.SDCardWindowModel.UnselectAllShows();
        }
    }

    public override void InvExecute(ActionContext namespace_Rendering_Context)
    {
        if (namespace_Rendering_Context.NewShellWindow != null)
        {
            SDCardView sdCardView = namespace_Rendering_Context.NewShellWindow?.ActiveView as SDCardView;
            if (sdCardView?.ViewModel != null)
            {
                sdCardView.ViewModel.SelectShows(rememberedShows);
            }
        }
        else
        {
            SDCardWindow sdCardWindow = namespace_Rendering_Context.LastOpenedWindow as SDCardWindow;
            sdCardWindow.SDCardWindowModel.SelectShows(rememberedShows);
        }
    }

    public override void RememberOrigValue(ActionContext namespace_Rendering_Context)
    {
        // Clearing first keeps shows from an earlier capture out of the new snapshot.
        rememberedShows.Clear();
        if (namespace_Rendering_Context.NewShellWindow != null)
        {
            SDCardView sdCardView = namespace_Rendering_Context.NewShellWindow?.ActiveView as SDCardView;
            if (sdCardView?.ViewModel != null)
            {
                // Shows are copied into a separate list, so the snapshot keeps them after the
                // view's selection changes.
                foreach (Show selectedShow in sdCardView.ViewModel.SelectedShows)
                {
                    rememberedShows.Add(selectedShow);
                }
            }
        }
        else
        {
            SDCardWindow sdCardWindow = namespace_Rendering_Context.LastOpenedWindow as SDCardWindow;
            foreach (Show selectedShow in sdCardWindow.SDCardWindowModel.SelectedShows)
            {
                rememberedShows.Add(selectedShow);
            }
        }
    }

    /// <summary>
    /// Matches any command with the same type name; the remembered shows are not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand _cmp)
    {
        return _cmp.TypeName == TypeName;
    }
    #endregion
}
