/*
 * Undoable command that switches one show's player source to a synchronizer of a given type, along
 * with the audio path it plays, if any. RememberOrigValue captures the current source type and
 * audio path from the selected show's timeline player so the switch can be reversed. Execute and
 * InvExecute select the synchronizer of the new or old type in the show's synchronization list and
 * set the show's MTC flag. ExecuteCore and Run push the new or old source into the timeline
 * controls of the old-style and new-design main windows, then refresh them.
 */
using System;
using FenbeRa;
using LSS;
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.Timelines;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

public sealed class SetPlayerSourceAction : CommandBase2
{
    /// <summary>
    /// Index into Workspace.WEShows.Shows and MTC.MTCShows. Clear leaves it at -1, so a cleared
    /// command needs a real index before it runs.
    /// </summary>
    private int showIndex;
    private Type newSourceType;
    private string newSourcePath;
    /// <summary>
    /// Filled by RememberOrigValue; typeof(object) after Clear until then.
    /// </summary>
    private Type oldSourceType;
    private string oldSourcePath;

    public SetPlayerSourceAction()
    {
    }

    /// <summary>
    /// Makes the synchronizer of the type (with the path it plays, if any) the player source of
    /// the show at the index.
    /// </summary>
    public SetPlayerSourceAction(int showIndex, Type sourceType, string sourcePath)
    {
        this.showIndex = showIndex;
        newSourceType = sourceType;
        newSourcePath = sourcePath;
    }

    public override string TypeName { get
        {
            return "SetShowPlayerSource";
        } }

    public override ActionKind ActionType { get
        {
            return ActionKind.Edit;
        } }

    public override string GenerateDescription(MainViewModel param)
    {

        PluginBase test = (PluginBase)PluginUtils.CreatePlugin("newPlayerSourceType", typeof(PluginBase), System.Reflection.Assembly.GetAssembly(typeof(PluginBase)));

        return "Set player {playerSource.Description}";
    }

    public override void Clear()
    {
        showIndex = -1;
        newSourceType = typeof(object);
        newSourcePath = "";
        oldSourceType = typeof(object);
        oldSourcePath = "";
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();
        var lsrc = (SetPlayerSourceAction)src;
        showIndex = lsrc.showIndex;
        newSourceType = lsrc.newSourceType;
        newSourcePath = lsrc.newSourcePath;
        oldSourceType = lsrc.oldSourceType;
        oldSourcePath = lsrc.oldSourcePath;
    }

    public override CommandBase2 Clone()
    {
        var a = new SetPlayerSourceAction();
        a.Copy(this);
        return a;
    }

    public override void Execute(MainViewModel param)
    {
        var ws = param.Workspace;
        var show = ws.WEShows.Shows[showIndex];
        // The object egj returns for the type is looked up in Synchronizers, and its position
        // becomes the selected index.
        var syncl = show.Synchronization.egj(newSourceType);
        show.Synchronization.SelectedSynchronizerIndex = show.Synchronization.Synchronizers.IndexOf(syncl);
        var wec = param.WEControls;
        var mtc = wec.MTC;
        // The show's MTC entry is marked active only when the new source is exactly
        // MtcSynchronizer, and inactive for any other type.
        mtc.MTCShows[showIndex].IsActive = newSourceType == typeof(MtcSynchronizer);
    }
    /// <summary>
    /// Mirror of Execute, using the type recorded by RememberOrigValue.
    /// </summary>
    public override void InvExecute(MainViewModel param)
    {
        var ws = param.Workspace;
        var show = ws.WEShows.Shows[showIndex];
        var syncl = show.Synchronization.egj(oldSourceType);
        show.Synchronization.SelectedSynchronizerIndex = show.Synchronization.Synchronizers.IndexOf(syncl);
        var wec = param.WEControls;
        var mtc = wec.MTC;
        mtc.MTCShows[showIndex].IsActive = oldSourceType == typeof(MtcSynchronizer);
    }

    public override void ExecuteCore(MainViewModel param)
    {
        LSS.GUI.MainWindow.MainWindow win = param.MainOpenedWindow;
        if (win != null)
        {
            TimelineUC tuc = param.GetMainWindowTimeline(win.ShowsUC.SelectedShow.Timeline);
            if (tuc != null)
            {
                var ws = param.Workspace;
                var show = ws.WEShows.Shows[showIndex];
                // The value read here is written back after SetSource and ixd(0), so the swap
                // leaves it as it was.
                long ppos = show.Timeline.ixj().kgv;
                var newsource = show.Synchronization.egj(newSourceType);
                tuc.SetSource(newsource, newSourcePath);
                show.Timeline.ixd(0);
                show.Timeline.ixj().kgv = ppos;
                tuc.UpdatePlayerControls();
                tuc.Redraw();
            }
        }
        // This branch works on param.SelectedShow rather than the show at showIndex, and does not
        // carry the ixj().kgv value across.
        MainView? newwin = param.NewMainWindow;
        if (newwin != null)
        {
            var show = param.SelectedShow;
            if (show != null)
            {
                var tuc = param.GetNewDesignTimeline(show.Timeline);
                if (tuc != null)
                {
                    var newsource = show.Synchronization.egj(newSourceType);
                    tuc.SetSource(newsource, newSourcePath);
                    show.Timeline.ixd(0);
                    tuc.UpdatePlayerControls();
                    tuc.Redraw();
                }
            }
            newwin.ShowsUC?.UpdateControls();
            // Preview time and the timecode and music-player events are refreshed so listeners
            // pick up the change.
            newwin.MainWindowModel.PreviewTime = param.RenderingContext.guv().mwh();
            param.RaiseTimecodeChanged();
            param.RaiseMusicPlayerChanged();
        }

    }

    /// <summary>
    /// Same steps as ExecuteCore, but applies the old source type and path.
    /// </summary>
    public override void Run(MainViewModel param)
    {
        LSS.GUI.MainWindow.MainWindow win = param.MainOpenedWindow;
        if (win != null)
        {
            TimelineUC tuc = param.GetMainWindowTimeline(win.ShowsUC.SelectedShow.Timeline);
            if (tuc != null)
            {
                var ws = param.Workspace;
                var show = ws.WEShows.Shows[showIndex];
                long ppos = show.Timeline.ixj().kgv;
                var newsource = show.Synchronization.egj(oldSourceType);
                tuc.SetSource(newsource, oldSourcePath);
                show.Timeline.ixd(0);
                show.Timeline.ixj().kgv = ppos;
                tuc.UpdatePlayerControls();
                tuc.Redraw();
            }
        }
        MainView? newwin = param.NewMainWindow;
        if (newwin != null)
        {
            var show = param.SelectedShow;
            if (show != null)
            {
                var tuc = param.GetNewDesignTimeline(show.Timeline);
                if (tuc != null)
                {
                    var newsource = show.Synchronization.egj(oldSourceType);
                    tuc.SetSource(newsource, oldSourcePath);
                    show.Timeline.ixd(0);
                    tuc.UpdatePlayerControls();
                    tuc.Redraw();
                }
            }
            newwin.ShowsUC?.UpdateControls();
            newwin.MainWindowModel.PreviewTime = param.RenderingContext.guv().mwh();
            param.RaiseTimecodeChanged();
            param.RaiseMusicPlayerChanged();
        }
    }

    public override void RememberOrigValue(MainViewModel param)
    {
        LSS.GUI.MainWindow.MainWindow win = param.MainOpenedWindow;
        Timeline timeline = null;
        if (win != null)
        {
            timeline = win.ShowsUC.SelectedShow.Timeline;
        }
        // The old-style window's selected show is preferred; the new-design window's selection is
        // used only when no timeline came from the first.
        if (timeline == null && param.NewMainWindow != null)
        {
            timeline = param.SelectedShow?.Timeline;
        }
        // With no timeline found, nothing is recorded and the old fields keep their values.
        if (timeline != null)
        {
            var player = param.GetTimelinePlayer(timeline);
            oldSourceType = player.Source.GetType();
            // The type test is exact, so a subclass of AudioSynchronizer records no path; for any
            // other source, oldSourcePath keeps its earlier value.
            if (player.Source.GetType() == typeof(AudioSynchronizer))
            {
                var plt = (AudioSynchronizer)player.Source;
                oldSourcePath = plt.GetAudioPath();
            }
        }
    }

}
