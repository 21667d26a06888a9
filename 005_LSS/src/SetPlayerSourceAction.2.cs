/*
 * Switches the playback source (synchronizer) of one show as an undoable edit. RememberOrigValue
 * has to run before the change, so that the current source type, and for a music source its strip
 * name, are kept as the old value. Execute and InvExecute select the new or old synchronizer in
 * the show's model and set the matching MTC show's active flag. ExecuteCore and ExecuteOnce push
 * the new or old source into whichever timeline controls are open and refresh them. Copy and Clone
 * carry all five fields, so a copied command can be replayed later.
 */
using System;
using LSS.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using LSS.Console;
using MsBox.Avalonia;
using LSS.GUI.MainWindow;
using LSS.GUI.Timelines.Actions;
using LSS.GUI.Timelines;
using LSS.GUI.MTC;
using LSS.Settings.Software.MIDISetup;
using Action = System.Action;
using LSS.IDN.Messages;
using LSS.GUI.NewDesign.Console.Debug;

public sealed class SetPlayerSourceAction : IEditCommand
{
    /// <summary>
    /// This is the position of the show in WEShows.Shows and is also used as the position in
    /// MTC.MTCShows, so both lists must line up; Clear sets it to -1.
    /// </summary>
    int showIndex;
    /// <summary>
    /// The type picks the synchronizer from the show, and the name goes with it to the timeline
    /// control's SetSource.
    /// </summary>
    Type newSourceType; string newSourceName;
    Type oldSourceType; string oldSourceName;

    //implementation of abstract methods
    public override string TypeName
    {
        get
        {
            return "SetShowPlayerSource";
        }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext runner)
    {
        {
            var ID = (ActiveSynchronizer)PluginUtils.CreatePlugin("newPlayerSourceType", typeof(ActiveSynchronizer), System.Reflection.Assembly.GetAssembly(typeof(ActiveSynchronizer)));
        }
        return "Set player {playerSource.Description}";
    }

    public override void Clear()
    {
        showIndex = -1;
        // typeof(object) and the empty string mark these fields as unset.
        newSourceType = typeof(object); oldSourceType = typeof(object);
        newSourceName = ""; oldSourceName = "";
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        // The cast throws InvalidCastException when action is a different command type.
        var a = (SetPlayerSourceAction)action;

        this.showIndex = a.showIndex;
        this.newSourceType = a.newSourceType;
        this.newSourceName = a.newSourceName;
        this.oldSourceType = a.oldSourceType;
        this.oldSourceName = a.oldSourceName;
    }
    public override IEditCommand Clone()
    {
        var a = new SetPlayerSourceAction();
        a.Copy(this);
        return a;
    }

    public override void Execute(ActionContext runner)
    {
        var W = runner.Workspace;

        var show = W.WEShows.Shows[this.showIndex];
        var ID = show.Synchronization.GetSynchronizerByType(this.newSourceType);
        // Selection is by position: the synchronizer found for the type is looked up in
        // Synchronizers, and its index becomes the selected one.
        show.Synchronization.SelectedSynchronizerIndex = show.Synchronization.Synchronizers.IndexOf(ID);
        // The type comparison is exact, so MTC is switched on only when the new type is
        // MidiTimecodeSynchronizer itself and off for any other source.
        runner.WEControls.MTC.MTCShows[this.showIndex].IsActive = this.newSourceType == typeof(MidiTimecodeSynchronizer);
    }

    public override void InvExecute(ActionContext runner)
    {
        var W = runner.Workspace;

        var show = W.WEShows.Shows[this.showIndex];
        var ID = show.Synchronization.GetSynchronizerByType(this.oldSourceType);
        // Mirrors Execute with the old type, restoring the previous selection and MTC flag.
        show.Synchronization.SelectedSynchronizerIndex = show.Synchronization.Synchronizers.IndexOf(ID);
        runner.WEControls.MTC.MTCShows[this.showIndex].IsActive = this.oldSourceType == typeof(MidiTimecodeSynchronizer);
    }

    //extra methods for inner use

    public override void ExecuteCore(ActionContext runner)
    {
        var MOW = runner.MainOpenedWindow;
        if (MOW != null)
        {
            var tl = MOW.ShowsUC.SelectedShow.Timeline;
            var MWUC = runner.GetMainTimelineControl(tl);
            if (MWUC != null)
            {
                // The show's logical current time is read before the source changes and written
                // back after SetRangeStart(0), so the playhead ends where it was.
                var _currentTime = runner.Workspace.WEShows.Shows[showIndex].Timeline.GetState().CurrentTimeLogic;

                var newSource = runner.Workspace.WEShows.Shows[showIndex].Synchronization.GetSynchronizerByType(this.newSourceType);
                MWUC.SetSource(newSource, this.newSourceName);
                runner.Workspace.WEShows.Shows[showIndex].Timeline.SetRangeStart(0);
                runner.Workspace.WEShows.Shows[showIndex].Timeline.GetState().CurrentTimeLogic = _currentTime;

                MWUC.UpdatePlayerControls();
                MWUC.Redraw();
            }
        }

        // The newer main window is handled separately from MainOpenedWindow, and both branches run
        // when both windows exist.
        var NMW = runner.NewMainWindow;
        if (NMW!=null)
        {
            var show = runner.Workspace.WEShows.SelectedShow;
            if (show != null)
            {
                var tl = show.Timeline;
                var c = runner.GetTimelineControl2(tl);
                if (c != null)
                {
                    var newSource = show.Synchronization.GetSynchronizerByType(this.newSourceType);
                    c.SetSource(newSource, this.newSourceName);
                    show.Timeline.SetRangeStart(0);
                    c.UpdatePlayerControls();
                    c.Redraw();
                }
            }
            
            // After the controls update, the preview time is taken from the editor state, and the
            // timecode and music-player change events are raised so that listeners pick up the new
            // source.
            NMW.MainWindowModel.PreviewTime = runner.RenderingContext.EditorState.Time;
            runner.RaiseCurrentTimecodeChanged();
            runner.RaiseMusicPlayerChanged();
        }
    }

    /// <summary>
    /// Performs the same steps as ExecuteCore but with the old type and name, putting the previous
    /// source back into the open timeline controls.
    /// </summary>
    public override void ExecuteOnce(ActionContext runner)
    {
        var MOW = runner.MainOpenedWindow;
        if (MOW != null)
        {
            var tl = MOW.ShowsUC.SelectedShow.Timeline;
            var MWUC = runner.GetMainTimelineControl(tl);
            if (MWUC != null)
            {
                var _currentTime = runner.Workspace.WEShows.Shows[showIndex].Timeline.GetState().CurrentTimeLogic;

                var newSource = runner.Workspace.WEShows.Shows[showIndex].Synchronization.GetSynchronizerByType(this.oldSourceType);
                MWUC.SetSource(newSource, this.oldSourceName);
                runner.Workspace.WEShows.Shows[showIndex].Timeline.SetRangeStart(0);

                runner.Workspace.WEShows.Shows[showIndex].Timeline.GetState().CurrentTimeLogic = _currentTime;
            
                MWUC.UpdatePlayerControls();
                MWUC.Redraw();
            }
        }

        var NMW = runner.NewMainWindow;
        if (NMW != null)
        {
            var show = runner.Workspace.WEShows.SelectedShow;
            if (show != null)
            {
                var tl1 = show.Timeline;
                var c = runner.GetTimelineControl2(tl1);
                if (c != null)
                {
                    var newSource = show.Synchronization.GetSynchronizerByType(this.oldSourceType);
                    c.SetSource(newSource, this.oldSourceName);
                    show.Timeline.SetRangeStart(0);
                    c.UpdatePlayerControls();
                    c.Redraw();
                }
            }

            NMW.MainWindowModel.PreviewTime = runner.RenderingContext.EditorState.Time;
            runner.RaiseCurrentTimecodeChanged();
            runner.RaiseMusicPlayerChanged();
        }
    }

    public override void RememberOrigValue(ActionContext runner)
    {
        var MOW = runner.MainOpenedWindow;
        // The old window's selected show is tried first; the newer window's selected show is used
        // only when that gives no timeline.
        Timeline tl = null;
        if (MOW != null)
        {
            tl = MOW.ShowsUC.SelectedShow.Timeline;
        }
        if (tl == null && (runner.NewMainWindow != null))
        {
            tl = runner.Workspace.WEShows.SelectedShow?.Timeline;
        }

        if (tl != null)
        {
            var tp = runner.GetTimelinePlayer(tl);
            // The source is read from the timeline player rather than from the show's
            // Synchronization, so the recorded value is the player's current source.
            ActiveSynchronizer src = tp.Source;
            this.oldSourceType = src.GetType();
            // Because the comparison is exact, only a MusicSynchronizer itself records a strip
            // name. For any other source, oldSourceName keeps its earlier value, which is the
            // empty string after Clear.
            if (src.GetType() == typeof(MusicSynchronizer))
            {
                var SPS = (MusicSynchronizer)src;
                this.oldSourceName = SPS.StripName;
            }
        }
    }
}
