/*
 * An undoable edit command that unselects one SD card file by its index and reselects it on undo.
 * Execute and InvExecute take one of two routes. When a shell window exists, they act on the
 * SDCardView that is its active view. Otherwise they act on the last opened window as an
 * SDCardWindow. ExecuteCore then refreshes the main window controls and copies the rendering time
 * into the main window's preview time.
 */
global using UnselectSdCardAction = DeselectFileCommand;
using LSS.GUI;
using LSS.GUI.SDCards;
using Newtonsoft.Json;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI.NewDesign.MainWindow;
using Avalonia;

public sealed class DeselectFileCommand : IEditCommand
{
    /// <summary>
    /// Holds -1 after the parameterless constructor and after Clear, until Copy or the index
    /// constructor sets it.
    /// </summary>
    int index = -1;

    public DeselectFileCommand()
    {
        this.IncludeInStatistics = false;
    }

    public DeselectFileCommand(int index)
    {
        this.IncludeInStatistics = false;
        this.index = index;
    }

    public override string TypeName
    {
        get
        {
            return "UnselectSDCardFile";
        }
    }
    public override string DisplayName { get { return "Unselect SD card"; } }
    public override ActionKind ActionType { get { return ActionKind.Select; } }
    public override void Clear()
    {
        base.Clear();
        index = -1;
    }

    /// <summary>
    /// obj must be a DeselectFileCommand, because the as cast gives null for any other type and
    /// reading its index would then throw.
    /// </summary>
    public override void Copy(IEditCommand obj)
    {
        base.Copy(obj);
        var selectSDCardFileObj = obj as DeselectFileCommand;

        this.index = selectSDCardFileObj.index;
    }
    /// <summary>
    /// Building an empty command and then calling Copy carries over both the base state and the
    /// index.
    /// </summary>
    public override IEditCommand Clone()
    {
        var cloneObject = new DeselectFileCommand();
        cloneObject.Copy(this);
        return cloneObject;
    }

    /// <summary>
    /// The description is the title of the file at index on the first card; for example, index 2
    /// gives FirstCard.Files[2].Title.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        var parentSDCard = context.WESDCards.FirstCard;
        return parentSDCard.Files[index].Title;
    }
    public override void Execute(ActionContext context)
    {
        ShellWindow newShellWindow = context.NewShellWindow;

        // With a shell window present, nothing happens unless its active view is an SDCardView;
        // the older window route is used only when there is no shell window.
        if (newShellWindow != null)
        {
            var sdcardView = newShellWindow?.ActiveView as SDCardView;
            if (sdcardView != null)
            {
                sdcardView.ViewModel.UnselectFile(index);
            }
        }
        else
        {
            var sdcardWindow = context.LastOpenedWindow as SDCardWindow;
            sdcardWindow.SDCardWindowModel.UnselectFile(index);
        }
    }
    /// <summary>
    /// Mirrors Execute step for step but calls SelectFile, so undo restores the selection on the
    /// same view or window that Execute used.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        ShellWindow newShellWindow = context.NewShellWindow;
        if (newShellWindow != null)
        {
            var sdcardView = newShellWindow?.ActiveView as SDCardView;
            if (sdcardView != null)
            {
                sdcardView.ViewModel.SelectFile(index);
            }
        }
        else
        {
            var sdcardWindow = context.LastOpenedWindow as SDCardWindow;
            sdcardWindow.SDCardWindowModel.SelectFile(index);
        }
    }

    public override void ExecuteCore(ActionContext context)
    {
        //Refresh GUI
        if (context.MainOpenedWindow != null)
        {
            context.MainOpenedWindow.UpdateControls();
        }
        var mainViewRef = context.NewMainWindow;
        if (mainViewRef != null)
        {
            // Keeps the main window's preview time in step with the time currently held by the
            // rendering context.
            mainViewRef.MainWindowModel.PreviewTime = context.RenderingContext.GetContext().getTime();
        }
    }
    /// <summary>
    /// Any command with the same TypeName matches, whatever its index.
    /// </summary>
    public override bool CompareProperty(IEditCommand obj)
    {
        return obj.TypeName == this.TypeName;
    }
}
