//=============================================================================
[ByteTag((byte)1)]
public sealed class StopShowAction : IEditCommand
{
    /// <summary>
    /// When true, Execute also writes the stop time into the timeline state's StopDisplay field.
    /// </summary>
    private bool _stopDisplaySelection;
    /// <summary>
    /// Stop position handed to the preview, the timeline range and the player. Both constructors
    /// assign it, so the -1 initializer never survives construction, and the parameterless form
    /// gives 0.
    /// </summary>
    private long time = -1;

    public StopShowAction(bool stopDisplaySelection = true)
    {
        time = 0;
        this._stopDisplaySelection = stopDisplaySelection;
    }

    public StopShowAction(long time, bool stopDisplaySelection = true)
    {
        this.time = time;
        this._stopDisplaySelection = stopDisplaySelection;
    }

    public override string TypeName { get { return "StopSelectedShow"; } }
    public override ActionKind ActionType { get { return ActionKind.Control; } }
    public override string GenerateDescription(ActionContext arguments)
    {
        return "Stop show";
    }


    /// <summary>
    /// Equality is by runtime type alone, so any two stop actions compare equal whatever their time
    /// or display flag.
    /// </summary>
    public override bool CompareProperty(IEditCommand op)
    {
        return op.GetType() == this.GetType();
    }

    public override void Clear()
    {
        time = 0;
        this._stopDisplaySelection = true;
    }

    /// <summary>
    /// The argument is cast directly, so it must be a StopShowAction. Clear runs first, but both
    /// fields are then overwritten from the source.
    /// </summary>
    public override void Copy(IEditCommand op1)
    {
        Clear();
        StopShowAction op = (StopShowAction)op1;
        this.time = op.time;
        this._stopDisplaySelection = op._stopDisplaySelection;
    }

    public override IEditCommand Clone()
    {
        // Copy replaces both constructor values with this instance's time and flag.
        StopShowAction clone = new StopShowAction(0, true);
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// Does nothing when no show is selected or the preview context has no timeline.
    /// </summary>
    public override void Execute(ActionContext arguments)
    {
        Show? show = arguments.SelectedShow;

        if (show == null)
        {
            return;
        }

        // The preview is reset before the timeline is fetched. That timeline is then added back to
        // the preview context before the stop time is applied to the preview, the range start and
        // the player.
        arguments.RenderingContext.GetPreviewContext().ResetPreview();
        Timeline? info = arguments.RenderingContext.GetPreviewContext().GetPreviewInfo();
        if (info == null)
            return;
        arguments.RenderingContext.GetPreviewContext().AddPreviewInfo(info);
        arguments.RenderingContext.GetPreviewContext().SetPreviewStopTime(time);
        info.SetRangeStart(time);
        arguments.Player.Stop(time);
        
        if (_stopDisplaySelection)
        {
            info.GetState().StopDisplay = time;
        }
    }

    /// <summary>
    /// Updates the UI after a stop. It copies the preview time into whichever main window models
    /// exist, then redraws the control bound to the preview timeline.
    /// </summary>
    public override void ExecuteCore(ActionContext arguments)
    {
        Timeline? info = arguments.RenderingContext.GetPreviewContext().GetPreviewInfo();
        if (info == null)
            return;

        if (arguments.MainWindow != null)
        {
            arguments.MainWindow.MainWindowModel.PreviewTime = arguments.RenderingContext.GetPreviewContext().GetPreviewTime();
        }

        if (arguments.NewMainWindow != null)
        {
            arguments.NewMainWindow.MainWindowModel.PreviewTime = arguments.RenderingContext.GetPreviewContext().GetPreviewTime();
        }

        // A null control skips the redraw and button updates, leaving only the window models
        // updated.
        var UC = arguments.GetTimelineUC(info);
        if (UC != null)
        {
            UC.Redraw();
            UC.UpdateButtons();
            UC.UpdatePlayerControls();
        }
    }
}


[ByteTag((byte)1)]
public sealed class SetRgbCubeColorAction : IEditCommand
{
    /// <summary>
    /// Sentinel meaning no channel was chosen. Every apply and snapshot step checks against it
    /// before casting the channel to an index into RgbColors.
    /// </summary>
    private const ColorBalancePreset.RgbColor NoColor = (ColorBalancePreset.RgbColor)(-1);

    /// <summary>
    /// Execute applies _newColor and InvExecute restores _oldColor. _oldColor is filled by
    /// RememberOrigValue or CopyOrigValue.
    /// </summary>
    private RgbwColor? _newColor;
    private RgbwColor? _oldColor;
    private SourceRef _cbName = SourceRef.Empty;
    private ColorBalancePreset.RgbColor _rgbType = NoColor;

    public SetRgbCubeColorAction() { }


    public SetRgbCubeColorAction(
        SourceRef cbName,
        ColorBalancePreset.RgbColor rgbType,
        RgbwColor? newColor)
    {
        _cbName = cbName;
        _rgbType = rgbType;
        _newColor = newColor;
    }

    public override string TypeName { get { return "SetCBRgbCubeColor"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }
    public override string GenerateDescription(ActionContext arguments)
    {
        return "Set color fade";
    }

    public override void Clear()
    {
        _cbName = SourceRef.Empty;
        _rgbType = NoColor;
        _newColor = null;
        _oldColor = null;
    }

    /// <summary>
    /// Both colors go through Clone instead of being assigned by reference. The cube name and
    /// channel are copied as they are.
    /// </summary>
    public override void Copy(IEditCommand op1)
    {
        Clear();
        SetRgbCubeColorAction? op = op1 as SetRgbCubeColorAction;
        _cbName = op!._cbName;
        _rgbType = op._rgbType;
        _newColor = op._newColor?.Clone();
        _oldColor = op._oldColor?.Clone();
    }

    public override IEditCommand Clone()
    {
        SetRgbCubeColorAction clone = new SetRgbCubeColorAction();
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// If the new shell's active view is a mapping view, the color is applied and that view
    /// refreshed, returning before UpdateControls. Otherwise the same change is made and the last
    /// opened window updates its controls.
    /// </summary>
    public override void Execute(ActionContext arguments)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow? shell = arguments.NewShellWindow;
        if (shell != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView? view = shell.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (view != null)
            {
                ColorBalancePreset cube = arguments.Workspace.GetCBRgbCube(_cbName);
                if (_rgbType != NoColor)
                {
                    // With NoColor nothing is written, but the view is still refreshed.
                    cube.RgbColors[(int)_rgbType].CopyFrom(_newColor!);
                }

                view.Refresh();
                return;
            }
        }

        {
            ColorBalancePreset cube = arguments.Workspace.GetCBRgbCube(_cbName);
            if (_rgbType != NoColor)
            {
                cube.RgbColors[(int)_rgbType].CopyFrom(_newColor!);
            }
        }

        arguments.LastOpenedWindow.UpdateControls();
    }

    /// <summary>
    /// Mirror of Execute that writes _oldColor back, so a snapshot must have been taken before this
    /// runs.
    /// </summary>
    public override void InvExecute(ActionContext arguments)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow? shell = arguments.NewShellWindow;
        if (shell != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView? view = shell.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (view != null)
            {
                ColorBalancePreset cube = arguments.Workspace.GetCBRgbCube(_cbName);
                if (_rgbType != NoColor)
                {
                    cube.RgbColors[(int)_rgbType].CopyFrom(_oldColor!);
                }

                view.Refresh();
                return;
            }
        }

        {
            ColorBalancePreset cube = arguments.Workspace.GetCBRgbCube(_cbName);
            if (_rgbType != NoColor)
            {
                cube.RgbColors[(int)_rgbType].CopyFrom(_oldColor!);
            }
        }

        arguments.LastOpenedWindow.UpdateControls();
    }

    /// <summary>
    /// Takes the snapshot from the cube's current channel color, so it must run before Execute
    /// overwrites that color. With NoColor a fresh RgbwColor is stored so _oldColor is set.
    /// </summary>
    public override void RememberOrigValue(ActionContext arguments)
    {
        ColorBalancePreset cube = arguments.Workspace.GetCBRgbCube(_cbName);
        if (_rgbType != NoColor)
        {
            _oldColor = cube.RgbColors[(int)_rgbType].Clone();
        }
        else
        {
            _oldColor = new RgbwColor();
        }
    }


    /// <summary>
    /// Accepts only a command that CompareProperty matches, meaning the same cube and channel. It
    /// takes over that command's recorded original color, so undoing this command restores that
    /// color.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand op1)
    {
        if (!CompareProperty(op1))
        {
            return false;
        }

        SetRgbCubeColorAction? op = op1 as SetRgbCubeColorAction;

        _oldColor = op!._oldColor.Clone();

        return true;
    }


    /// <summary>
    /// A match needs the same TypeName, cube reference and channel. The new color is not compared,
    /// so two edits of one channel to different colors still match.
    /// </summary>
    public override bool CompareProperty(IEditCommand op1)
    {
        if (op1.TypeName != TypeName)
        {
            return false;
        }

        SetRgbCubeColorAction? op = op1 as SetRgbCubeColorAction;

        if (op!._cbName == this._cbName && op._rgbType == _rgbType)
        {
            return true;
        }

        return false;
    }
}
