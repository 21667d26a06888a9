/*
 * Undoable selection command that unselects one show, found by its index in the program's show
 * list, in whichever SD card screen is open. If the new shell exists, it uses the shell's active
 * SD card view; otherwise it uses the last opened legacy SD card window. Undo selects the same
 * show again. After either direction, ExecuteCore updates the old main window's controls and the
 * new main window's preview time. The command is left out of statistics, and CompareProperty
 * treats any two commands of this type as matching.
 */
using Avalonia.Media;
using LSS.Data.Scenes;
using LSS.Data.SDCards;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Pages;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using LSS.GUI.WEControls;
using ReactiveUI;

/// <summary>
/// Action that unselect Player Card show
/// </summary>
public sealed class UnselectSdCardShowAction : IEditCommand
{
    /// <summary>
    /// -1 means no show; any member that indexes Shows with it throws.
    /// </summary>
    int _showIndex = -1;

    #region Constructors
    public UnselectSdCardShowAction() : base()
    {
        // Set in both constructors, so every instance, including clones, stays out of statistics.
        IncludeInStatistics = false;
    }

    public UnselectSdCardShowAction(int showIndex) : base()
    {
        IncludeInStatistics = false;
        _showIndex = showIndex;
    }
    #endregion

    public override string TypeName => "UnselectSDCardShow";
    public override string DisplayName => "Unselect show";

    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// Index of the show
    /// </summary>
    public int ShowIndex
    {
        get => _showIndex;
        set
        {
            // Notifies only on a real change. ShowIndexReadonly is notified too because it is
            // derived from this index.
            if (_showIndex == value) return;
            _showIndex = value;
            this.RaisePropertyChanged(nameof(ShowIndex));
            this.RaisePropertyChanged(nameof(ShowIndexReadonly));
        }
    }

    /// <summary>
    /// Index for the user
    /// </summary>
    public int ShowIndexReadonly => _showIndex + 1;

    public override void Clear()
    {
        base.Clear();
        _showIndex = -1;
    }


    public override void Copy(IEditCommand ca)
    {
        base.Copy(ca);
        // If ca is another type, the as cast gives null and the next line throws
        // NullReferenceException.
        UnselectSdCardShowAction taca = ca as UnselectSdCardShowAction;
        // The field is written directly, so no change notification is raised; Clear behaves the
        // same way.
        _showIndex = taca._showIndex;
    }

    public override IEditCommand Clone()
    {
        UnselectSdCardShowAction ca = new UnselectSdCardShowAction();
        ca.Copy(this);
        return ca;
    }

    #region Actions
    public override string GenerateDescription(ActionContext program)
    {
        // The description is the show's name, so _showIndex must be a valid index when this is
        // called.
        return program.WEShows.Shows[_showIndex].Name;
    }

    public override void Execute(ActionContext program)
    {
        // Once the new shell exists, the legacy window is not checked. If the shell's active view
        // is not an SD card view, nothing happens.
        if (program.NewShellWindow != null)
        {
            if (program.NewShellWindow.ActiveView is SDCardView sdCardView)
                sdCardView.ViewModel.UnselectShow(program.WEShows.Shows[_showIndex]);
        }
        else if (program.LastOpenedWindow is SDCardWindow sdCardWindow)
            sdCardWindow.SDCardWindowModel.UnselectShow(program.WEShows.Shows[_showIndex]);
    }

    public override void InvExecute(ActionContext program)
    {
        if (program.NewShellWindow != null)
        {
            if (program.NewShellWindow.ActiveView is SDCardView sdCardView)
                sdCardView.ViewModel.SelectShow(program.WEShows.Shows[_showIndex]);
        }
        else if (program.LastOpenedWindow is SDCardWindow sdCardWindow)
            sdCardWindow.SDCardWindowModel.SelectShow(program.WEShows.Shows[_showIndex]);
    }
    #endregion

    public override void ExecuteCore(ActionContext program)
    {
        if (program.MainOpenedWindow != null)
            program.MainOpenedWindow.UpdateControls();

        if (program.NewMainWindow != null)
            program.NewMainWindow.MainWindowModel.PreviewTime = program.RenderingContext.GetPlayer().GetPosition();
    }

    /// <summary>
    /// Compares only the type name, so commands for different show indexes still match.
    /// </summary>
    public override bool CompareProperty(IEditCommand ca)
    {
        return ca.TypeName == TypeName;
    }
}
