/*
 * Undoable selection of one or more files, by index, in the SD card view. Execute selects the
 * stored indices and InvExecute unselects the same ones. When the new shell window exists, both go
 * through the active SDCardView's view model; otherwise they go through the last opened
 * SDCardWindow.
 */
using FenbeRa.Xml;
using System.Collections.Generic;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.SDCards;
using LSS.GUI.NewDesign.Shell;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SelectSdCardFileAction : CommandBase2
{
    /// <summary>
    /// File indices in the order given; the constructors copy them, so later changes to the
    /// caller's list do not affect this command.
    /// </summary>
    private List<int> _selectedIndices = new List<int>();

    /// <summary>
    /// Only this constructor sets IncludeInStatistics to false; the other two leave it as the base
    /// class sets it.
    /// </summary>
    public SelectSdCardFileAction()
    {
        IncludeInStatistics = false;
    }

    public SelectSdCardFileAction(int selectedIndex)
    {
        _selectedIndices.Add(selectedIndex);
    }

    public SelectSdCardFileAction(List<int> selectedIndices)
    {
        foreach (var t in selectedIndices)
        {
            _selectedIndices.Add(t);
        }
    }

    public override string TypeName => "SelectSDCardFile"; // never localize this
    public override string DisplayName => "Select SD card file";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        base.Clear();
        _selectedIndices.Clear();
    }

    /// <summary>
    /// Replaces the indices with a copy of other's; if other is a different command type, the list
    /// ends up empty.
    /// </summary>
    public override void Copy(CommandBase2 other)
    {
        base.Copy(other);

        _selectedIndices.Clear();
        if (other is SelectSdCardFileAction source)
        {
            foreach (var t in source._selectedIndices)
            {
                _selectedIndices.Add(t);
            }
        }
    }

    public override CommandBase2 Clone()
    {
        var cmd = new SelectSdCardFileAction();
        cmd.Copy(this);
        return cmd;
    }

    /// <summary>
    /// Names the file only for a single selection, taking its title from the first SD card; zero or
    /// several indices give the generic text.
    /// </summary>
    public override string GenerateDescription(MainViewModel context)
    {
        var card = context.WESDCards.FirstCard;

        if (_selectedIndices.Count == 1)
        {
            var si = _selectedIndices[0];
            var scene = card.Files[si].Title;

            return $"Select {scene}";
        }

        return "Select files";
    }

    public override void Execute(MainViewModel context)
    {
        var mainWindow = context.NewShellWindow;

        // With the new shell, nothing happens unless its active view is an SDCardView with a view
        // model.
        if (mainWindow != null)
        {
            var view = mainWindow?.ActiveView as SDCardView;

            if (view?.ViewModel != null)
            {
                view.ViewModel.SelectFiles(_selectedIndices);
            }
        }
        else
        {
            var sdCardWindow = context.LastOpenedWindow as SDCardWindow;

            sdCardWindow.SDCardWindowModel.SelectFiles(_selectedIndices);
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        var mainWindow = context.NewShellWindow;

        if (mainWindow != null)
        {
            var view = mainWindow?.ActiveView as SDCardView;

            if (view?.ViewModel != null)
            {
                view.ViewModel.UnselectFiles(_selectedIndices);
            }
        }
        else
        {
            var sdCardWindow = context.LastOpenedWindow as SDCardWindow;

            sdCardWindow.SDCardWindowModel.UnselectFiles(_selectedIndices);
        }
    }

    /// <summary>
    /// Any command with the same TypeName counts as matching, whatever indices it holds.
    /// </summary>
    public override bool CompareProperty(CommandBase2 other)
    {
        CommandBase2 se = other;
        return (se.TypeName == TypeName);
    }
}
