/*
 * Holds three commands built on CommandBase2: moving a strip within the strip list, selecting a
 * layer of the video scene being edited, and setting the live white level. They share one
 * lifecycle: the command is built with its target, RememberOrigValue captures the state to
 * restore, Execute applies the change and InvExecute restores it, while Clear, Copy and Clone keep
 * copies independent. Moving a strip re-renders the preview and selecting a layer refreshes the
 * matching view of the new shell window when one exists. The white command only writes the live
 * setting and redraws previews, and its undo does nothing.
 */
using System;
using System.Xml;
using FenbeRa.Xml;
using LSS.Data.Scenes.VideoScenes;

// moves a strip from one position in the list of strips to another
//
public sealed class MoveStripAction : CommandBase2
{
    /// <summary>
    /// List positions: fromIndex is where the strip is taken from, toIndex the slot counted before
    /// removal, origIndex the position recorded by RememberOrigValue.
    /// </summary>
    int fromIndex = -1;
    int toIndex = -1;
    int origIndex = -1;

    public MoveStripAction() : base()
    {
    }

    public MoveStripAction(int fromInd, int toInd)
    {
        fromIndex = fromInd;
        toIndex = toInd;
    }

    public override string TypeName => "MoveStrip";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Names the strip found at fromIndex in the current list.
    /// </summary>
    public override string GenerateDescription(MainViewModel viewModel)
    {
        LedStripCollection lEDStrips = viewModel.WEStrips;
        LedStrip stripInfo = lEDStrips.LEDStrips[fromIndex];
        return "Move " + stripInfo.Name;
    }

    // initializes all the collected data
    //
    public override void Clear()
    {
        fromIndex = -1;
        toIndex = -1;
        origIndex = -1;
    }

    // copies from the argument, always starting with Clear()
    //
    public override void Copy(CommandBase2 f)
    {
        Clear();
        MoveStripAction r = (MoveStripAction)f;

        fromIndex = r.fromIndex;
        toIndex = r.toIndex;
        origIndex = r.origIndex;
    }

    public override CommandBase2 Clone()
    {
        MoveStripAction r = new MoveStripAction();

        r.Copy(this);

        return r;
    }

    public override void Execute(MainViewModel viewModel)
    {
        LedStripCollection lEDStrips = viewModel.WEStrips;

        LedStrip si = lEDStrips.LEDStrips[fromIndex];

        // Removing first shifts every later strip down by one, so a target behind the original
        // position is reduced by one. Example: strips [A,B,C,D,E], moving from 1 to 4 with
        // origIndex 1 inserts at 3, giving [A,C,D,B,E].
        lEDStrips.RemoveStrip(si);
        lEDStrips.InsertStrip(origIndex < toIndex ? toIndex - 1 : toIndex, si);

        // Only the mapping view is refreshed, and only when it is the active view of the new shell
        // window.
        viewModel.PreviewRenderer.Render();

        // redraw the mapping view if it is active
        //
        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView mv = ssw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (mv != null)
                mv.Refresh();
        }
    }

    // inverse execute is called when we need to undo the operation
    //
    public override void InvExecute(MainViewModel viewModel)
    {
        LedStripCollection lEDStrips = viewModel.WEStrips;

        // Reinserts the strip currently at fromIndex at the recorded origIndex, then re-renders
        // and refreshes as Execute does.
        LedStrip si = lEDStrips.LEDStrips[fromIndex];

        lEDStrips.RemoveStrip(si);
        lEDStrips.InsertStrip(origIndex, si);

        viewModel.PreviewRenderer.Render();

        // redraw the mapping view if it is active
        //
        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView mv = ssw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (mv != null)
                mv.Refresh();
        }
    }

    // remember the state before the execute is called, needed for undo
    //
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        LedStripCollection lEDStrips = viewModel.WEStrips;
        LedStrip si = lEDStrips.LEDStrips[fromIndex];

        // IndexOf gives the position of the strip just read at fromIndex, captured before Execute
        // moves it.
        origIndex = lEDStrips.LEDStrips.IndexOf(si);
    }
}

/// <summary>
/// Changes which element of the video scene being edited is selected; an index of -1 means no
/// element is selected.
/// </summary>
public sealed class SelectVideoElementAction : CommandBase2
{
    int selectedIndex = -1;
    int origIndex = -1;

    public SelectVideoElementAction() : base()
    {
    }

    public SelectVideoElementAction(int index)
    {
        selectedIndex = index;
    }

    public override string TypeName => "SelectVideoElement";

    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// Returns the unselect text for -1; otherwise reads the element's generator name from the
    /// scene, so the index has to be valid there.
    /// </summary>
    public override string GenerateDescription(MainViewModel viewModel)
    {
        if (selectedIndex == -1)
            return "Unselect layer";

        VideoScene vs = viewModel.VideoSceneForEdit;
        SceneElement vsei = vs.Elements[selectedIndex];

        return "Select layer " + vsei.ImageGenerator.DisplayName;
    }

    public override void Clear()
    {
        selectedIndex = -1;
        origIndex = -1;
    }

    // copies from the argument, always starting with Clear()
    //
    public override void Copy(CommandBase2 f)
    {
        Clear();
        SelectVideoElementAction r = f as SelectVideoElementAction;

        selectedIndex = r.selectedIndex;
        origIndex = r.origIndex;
    }

    public override CommandBase2 Clone()
    {
        SelectVideoElementAction r = new SelectVideoElementAction();

        r.Copy(this);

        return r;
    }

    /// <summary>
    /// Sets the selection index, then refreshes the video scene view if the new shell window shows
    /// it; without a new shell window the last opened legacy window updates its controls instead.
    /// With a new shell window whose active view is something else, no view is refreshed.
    /// </summary>
    public override void Execute(MainViewModel viewModel)
    {
        viewModel.SelVideoElementIndex = selectedIndex;

        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView vsw = ssw.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            if (vsw != null)
                vsw.Refresh();
        }

        else
        {
            LSS.GUI.LSSWindow lw = viewModel.LastOpenedWindow;

            if (lw != null)
                lw.UpdateControls();
        }
    }

    // inverse execute is called when we need to undo the operation
    //
    public override void InvExecute(MainViewModel viewModel)
    {
        // Restores the index captured by RememberOrigValue and refreshes the same way as Execute.
        viewModel.SelVideoElementIndex = origIndex;

        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView vsw = ssw.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            if (vsw != null)
                vsw.Refresh();
        }

        else
        {
            LSS.GUI.LSSWindow lw = viewModel.LastOpenedWindow;

            if (lw != null)
                lw.UpdateControls();
        }
    }

    // remember the state before the execute is called, needed for undo
    //
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        origIndex = viewModel.SelVideoElementIndex;
    }

    /// <summary>
    /// When the other command is of the same type, this command takes over its origIndex, so
    /// undoing this one returns to the selection that the other command started from; otherwise it
    /// returns false and changes nothing.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 prop)
    {
        if (!CompareProperty(prop))
            return false;

        SelectVideoElementAction p = prop as SelectVideoElementAction;

        origIndex = p.origIndex;

        return true;
    }

    /// <summary>
    /// Matches on TypeName alone, so any two selection commands compare as equal whatever their
    /// indices.
    /// </summary>
    public override bool CompareProperty(CommandBase2 anEdit)
    {
        return anEdit.TypeName == TypeName;
    }
}

public sealed partial class SetWhiteAction : CommandBase2
{
    /// <summary>
    /// Live white level; MatchesParameter stores it as a value scaled by 255.
    /// </summary>
    int whiteValue;
    public SetWhiteAction(int val) : base()
    {
        whiteValue = val;
    }

    public override string TypeName => "SetWhite";

    public override string DisplayName => "White";

    public override ActionKind ActionType => ActionKind.Control;

    /// <summary>
    /// Only parameter index 0 is accepted; its value is multiplied by 255 and rounded with
    /// Math.Round's default round-half-to-even. Example: 0.5 gives 127.5, stored as 128; 1.0 gives
    /// 255.
    /// </summary>
    public override bool MatchesParameter(int ind, double val)
    {
        if (ind == 0)
        {
            whiteValue = (int)Math.Round(val * 255);
            return true;
        }
        return false;
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return "SetWhite";
    }

    public override void Clear()
    {
        whiteValue = 0;
    }

    public override void Copy(CommandBase2 f)
    {
        Clear();
        SetWhiteAction r = (SetWhiteAction)f;

        whiteValue = r.whiteValue;
    }

    public override CommandBase2 Clone()
    {
        SetWhiteAction r = new SetWhiteAction();

        r.Copy(this);

        return r;
    }

    public override void Execute(MainViewModel viewModel)
    {
        // Writes straight to the live settings; the command keeps no previous value, and
        // InvExecute does nothing.
        viewModel.LiveSettings.White = whiteValue;
    }

    public override void InvExecute(MainViewModel viewModel)
    {
    }

    /// <summary>
    /// Redraws previews in the legacy and new main windows, skipping any window that already
    /// redraws on a regular schedule.
    /// </summary>
    public override void ExecuteCore(MainViewModel viewModel)
    {
        if (viewModel.MainWindow != null)
        {
            if (!viewModel.MainWindow.IsRegularRedrawing)
                viewModel.MainWindow.RedrawPreviews();
        }

        if (viewModel.NewMainWindow != null && !viewModel.NewMainWindow.IsRegularRedrawing)
            viewModel.NewMainWindow.RedrawPreviews();
    }

    //
    // here the load function doesn't change anything since
    // the class doesn't save/load anything
    //
    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        return true;
    }
}
