global using StartTimeAction = PlayShowAction;
using System;

using FenbeRa.Xml;
using FenbeRa.SystemUtils;

using LSS.GUI;

/// <summary>
/// Playing a selected show. 
/// </summary>
/// <remarks>
/// The show to play is defined in the Selection variable of the application.
/// </remarks>
public sealed partial class PlayShowAction : CommandBase2
{
    /// <summary>
    /// The repeat mode for the playback.
    /// </summary>
    public enum ShowRepeatMode
    {
        DoNotRun, RunOnce, TakeOverRepeatState,
        // The names the play buttons, the show controls and the MCP pass: each plays with the
        // repeat state the player holds (set just before, where they set it).
        Play = TakeOverRepeatState,
        Playing = TakeOverRepeatState,
        FromStartTime = TakeOverRepeatState,
        Global = TakeOverRepeatState,
        ExtendedPropertyRange = TakeOverRepeatState,
    }

    /// <summary>
    /// The other name set's names (StartTimeAction.RepeatSetting) for the ShowRepeatMode values.
    /// </summary>
    public static class RepeatSetting
    {
        public const ShowRepeatMode Milliseconds = ShowRepeatMode.TakeOverRepeatState;
        public const ShowRepeatMode Keep = ShowRepeatMode.TakeOverRepeatState;
        public const ShowRepeatMode Default = ShowRepeatMode.TakeOverRepeatState;
        public const ShowRepeatMode Loop = ShowRepeatMode.RunOnce;
        // The timeline's play and play-from-highlight (written by area start): the player's repeat state.
        public const ShowRepeatMode FROM_MODEL_POSITION = ShowRepeatMode.TakeOverRepeatState;
    }

    /// <summary>
    /// Type of the action.
    /// </summary>
    override public string TypeName { get { return "PlaySelectedShow"; } }

    /// <summary>
    /// The action type.
    /// </summary>
    override public ActionKind ActionType { get { return ActionKind.Control; } }

    /// <summary>
    /// Constructor.
    /// </summary>
    public PlayShowAction()
    {
    }

    public PlayShowAction(long startTime, bool wasRepeatSelected, ShowRepeatMode repeatMode = ShowRepeatMode.TakeOverRepeatState)
    {
        this.startTime = startTime;
        this.repeatMode = repeatMode;
        this.wasRepeatSelected = wasRepeatSelected;
    }


    #region Properties

    /// <summary>
    /// The start time for the playback.        
    /// </summary>
    public long StartTime
    {
        get
        {
            return startTime;
        }
        set
        {
            if (this.startTime != value)
            {
                this.startTime = value;
            }
        }
    }

    /// <summary>
    /// The repeat mode for the playback. 
    /// </summary>
    public ShowRepeatMode RepeatMode
    {
        get
        {
            return repeatMode;
        }
        set
        {
            if (this.repeatMode != value)
            {
                this.repeatMode = value;
            }
        }
    }

    #endregion


    /// <summary>
    /// Description of the action.
    /// </summary>
    /// <remarks>Added, in order to make it explicit on the dock that "Play" is the action.</remarks>
    public override string GenerateDescription(MainViewModel app)
    {
        return "Play show";
    }

    /// <summary>
    /// Clear the action.
    /// </summary>
    public override void Clear()
    {
        // Clear resets to DoNotRun, not to TakeOverRepeatState, which the constructor uses as its
        // default.
        startTime = 0;
        repeatMode = ShowRepeatMode.DoNotRun;
        wasRepeatSelected = false;
    }

    /// <summary>
    /// Copy action.
    /// </summary>
    public override void Copy(CommandBase2 source)
    {
        Clear();

        var sourceAction = (PlayShowAction)source;

        startTime = sourceAction.startTime;
        repeatMode = sourceAction.repeatMode;
        wasRepeatSelected = sourceAction.wasRepeatSelected;
    }

    /// <summary>
    /// Clone action.
    /// </summary>
    public override CommandBase2 Clone()
    {
        var newAction = new PlayShowAction();
        newAction.Copy(this);
        return newAction;
    }

    /// <summary>
    /// Execute the player.
    /// </summary>
    public override void Execute(MainViewModel gui)
    {
        // Without a selected show, nothing is stopped or started.
        if (gui.SelectedShow == null)
        {
            return;
        }

        // The time display is stopped and the scene selection cleared before any new playback
        // starts.
        gui.RenderingContext.GetShowTimeDisplay().Stop();

        ApplicationHost.GetInstance().Context.SelectScene(null, false);

        if(gui.ExecutionOrigin == ExecutionOrigin.Activation || gui.ExecutionOrigin == ExecutionOrigin.GPIO)
        {
            // pressing the 'Play' button in the 'SHOWS' dock (or via GPIO) causes the show to play just once from start. 
            // This is in contrast with what happens when a show starts its execution as part of a script
            return;
        }   

        var repeatSelected = false;
        if (gui.Player != null)
        {
            // TakeOverRepeatState reads the player's current Repeat flag. Otherwise RunOnce gives
            // true and DoNotRun gives false.
            if (this.repeatMode == ShowRepeatMode.TakeOverRepeatState)
            {
                repeatSelected = gui != null ? gui.Player.Repeat : false;
            }
            else
            {
                repeatSelected = this.repeatMode != ShowRepeatMode.DoNotRun;
            }

            // The player receives wasRepeatSelected, stored when the action was created, while the
            // time display receives repeatSelected computed here. The two can differ.
            gui.Player.Play(startTime, wasRepeatSelected);
        }

        // This still runs when Player is null, and then repeatSelected stays false.
        gui.RenderingContext.GetShowTimeDisplay().Hold(startTime, repeatSelected);
    }

    /// <summary>
    /// Refresh the timeline of the main window.
    /// </summary>
    public override void ExecuteCore(MainViewModel gui)
    {
        if (gui.SelectedShow == null)
        {
            return;
        }

        // The time display hands back the timeline it plays; null leaves nothing to refresh.
        Timeline timeline = gui.RenderingContext.GetShowTimeDisplay().GetCurrentSource();

        if (timeline == null)
        {
            return;
        }

        // Showing the timeline
        var vis = gui.GetMainWindowTimeline(timeline);

        if (vis == null)
        {
            return;
        }

        // Redraw runs first, then buttons and player controls are updated from the new state.
        vis.Redraw();
        vis.UpdateButtons();
        vis.UpdatePlayerControls();
    }

    #region Private variables

    /// <summary>
    /// The start time for the playback.        
    /// </summary>
    long startTime = 0;

    /// <summary>
    /// The repeat mode for the playback. 
    /// </summary>
    ShowRepeatMode repeatMode = ShowRepeatMode.DoNotRun;

    /// <summary>
    /// The value for the Repeat radiobutton at the time the action was first executed
    /// </summary>
    bool wasRepeatSelected = false;
    #endregion
}
