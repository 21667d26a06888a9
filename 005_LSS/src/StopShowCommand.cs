/*
 * Command that pauses the show playing in the render session's player and then updates the main
 * windows' preview time and timeline controls. Execute works on the player and ExecuteCore on the
 * UI. Both stop early when the player has no show presentation.
 */
global using StopShowAction2 = StopShowCommand;
public sealed class StopShowCommand : CommandBase2
{
    public StopShowCommand()
    {

    }

    public override string TypeName
    {
        get
        {
            return "PauseSelectedShow";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Control;
        }
    }

    public override string GenerateDescription(MainViewModel Context)
    {
        return "Stop show";
    }

    public override bool CompareProperty(CommandBase2 With)
    {
        CommandBase2 PauseSelectedShowShowActionTemplate = With;

        // Matches on runtime type rather than on TypeName.
        return PauseSelectedShowShowActionTemplate.GetType() == GetType();
    }

    public override void Clear()
    {

    }

    public override void Copy(CommandBase2 Template)
    {
        Clear();
    }

    public override CommandBase2 Clone()
    {
        CommandBase2 clone_VideoActionAndResolumePropertyControl = new StopShowAction(0L, true);

        clone_VideoActionAndResolumePropertyControl.Copy(this);

        return clone_VideoActionAndResolumePropertyControl;
    }

    public override void Execute(MainViewModel Context)
    {
        ScenePreview? VideoScene = Context.SelectedShow;

        if (VideoScene == null)
        {
            return;
        }

        // The transition is reset before the presentation is checked, so it is reset even when no
        // show presentation exists.
        Context.RenderingContext.GetPlayer().ResetTransition();

        Timeline? ShowPresentation = Context.RenderingContext.GetPlayer().GetShowPresentation();

        if (ShowPresentation == null)
        {
            return;
        }

        // The pause position is the player's current timestamp minus its pause timestamp, for
        // example 12,000 − 2,000 = 10,000. The presentation is then handed back to the player
        // before the player itself pauses.
        ShowPresentation.SetPause(Context.RenderingContext.GetPlayer().GetCurrentTimestamp() - Context.RenderingContext.GetPlayer().GetPauseTimestamp());

        Context.RenderingContext.GetPlayer().AddShowPresentation(ShowPresentation);

        Context.Player.Pause();
    }

    public override void ExecuteCore(MainViewModel Context)
    {
        Timeline? ShowPresentation = Context.RenderingContext.GetPlayer().GetShowPresentation();

        if (ShowPresentation == null)
        {
            return;
        }

        if (Context.MainWindow != null)
        {
            // Each main window that exists gets the same value that Execute uses as the pause
            // position.
            Context.MainWindow.MainWindowModel.PreviewTime = Context.RenderingContext.GetPlayer().GetCurrentTimestamp() - Context.RenderingContext.GetPlayer().GetPauseTimestamp();
        }

        if (Context.NewMainWindow != null)
        {
            Context.NewMainWindow.MainWindowModel.PreviewTime = Context.RenderingContext.GetPlayer().GetCurrentTimestamp() - Context.RenderingContext.GetPlayer().GetPauseTimestamp();
        }

        LSS.GUI.MainWindow.TimelineUC? TL = Context.GetMainWindowTimeline(ShowPresentation);

        if (TL != null)
        {
            TL.Redraw();

            TL.UpdateButtons();

            TL.UpdatePlayerControls();
        }
    }
}
