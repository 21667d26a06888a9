/*
 * Undoable editor commands built on CommandBase2: one removes a set of effects from a show
 * timeline and puts them back, one clears strip selection, and one unselects an SD card scene.
 * Execute applies each change, InvExecute reverses it, and ExecuteCore refreshes whichever main
 * window is open. MoveEffectAction identifies effects only by event index, so RememberOrigValue
 * must run on the unchanged timeline before Execute. Execute and InvExecute must alternate,
 * because the removed effects are held between them. Clone builds an empty command and fills it
 * through Copy, and the two global aliases give the second and third commands other names.
 */
global using ClearSelectionCommand = UnselectAllStripsAction;
global using SceneIndexSelector = UnselectSceneAction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LSS;
using LSS.Data;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Execute removes the listed events from the selected timeline in one batch. InvExecute re-adds
/// them with the line, time and duration saved by RememberOrigValue, all keyed by event index.
/// </summary>
public sealed class MoveEffectAction : CommandBase2
{
    /// <summary>
    /// When set, Execute and InvExecute recompute the timeline's optimal layer count from freshly
    /// created lines after changing it.
    /// </summary>
    bool _handleCursor;
    /// <summary>
    /// Every step picks its timeline through Timeline.GetBySelection with this value; it stays
    /// Empty in an instance made by the parameterless constructor until Copy fills it.
    /// </summary>
    ShowSelection _assetType = ShowSelection.Empty;

    // Сортированные по времени эффекты, которые надо поместить
    List<int> _effects = new List<int>();
    // Удалённые во время команды эффекты
    Dictionary<int, EffectBase> _effectsRemove = new Dictionary<int, EffectBase>();
    // Исходная позиция на линии эффекта
    Dictionary<int, int> _effectsLineIndex = new Dictionary<int, int>();
    // Исходное время эффекта
    Dictionary<int, long> _effectsTime = new Dictionary<int, long>();
    // Исходная длительность эффекта
    Dictionary<int, long> _effectsDuration = new Dictionary<int, long>();

    /// <summary>
    /// Set only by Copy, to the effect's name when the source holds exactly one index;
    /// GenerateDescription prefers it whenever it is non-empty.
    /// </summary>
    string _removeDescription = "";

    /// <summary>
    /// Leaves every collection empty; Clone uses it and then fills the instance through Copy.
    /// </summary>
    public MoveEffectAction()
    {

    }

    /// <summary>
    /// Stores the single effect's event index, found from its parent event; GetEventIndex writes it
    /// through the out parameter over the -1 start value.
    /// </summary>
    public MoveEffectAction(ShowSelection assetType, EffectBase effect, bool handleCursor)
    {
        this._assetType = assetType;
        this._handleCursor = handleCursor;

        var timeline = effect.ParentEvent;

        int index = -1;
        Timeline.GetEventIndex(out index, timeline);
        _effects.Insert(0, index);
    }

    /// <summary>
    /// Inserts each index before the first smaller one, so _effects ends in descending order: 3, 7,
    /// 5 give [3], then [7, 3], then [7, 5, 3]. An index equal to one already present goes after
    /// it, and such a duplicate later makes the dictionary Add calls throw.
    /// </summary>
    public MoveEffectAction(ShowSelection assetType, IList<EffectBase> effects, bool handleCursor)
    {
        this._assetType = assetType;
        this._handleCursor = handleCursor;

        int i;
        foreach (var effect in effects)
        {
            var timeline = effect.ParentEvent;

            int index;
            Timeline.GetEventIndex(out index, timeline);

            for (i = 0; i < _effects.Count; i++)
            {
                if (_effects[i] < index)
                {
                    break;
                }
            }

            _effects.Insert(i, index);
        }
    }

    public override String TypeName
    {
        get { return "Move effect"; }
    }

    public override ActionKind ActionType
    {
        get {
            return ActionKind.Edit;
        }
    }

    /// <summary>
    /// Returns "Remove " plus the copied effect name if there is one, otherwise "Remove effects"
    /// for two or more indices, otherwise an empty string.
    /// </summary>
    public override String GenerateDescription(MainViewModel context)
    {
        if (this._removeDescription != "")
        {
            return "Remove " + this._removeDescription;
        }

        if (1 < this._effects.Count)
        {
            return "Remove effects";
        }

        return "";
    }

    /// <summary>
    /// Empties the snapshot dictionaries so that RememberOrigValue and Execute can Add the same
    /// keys again without duplicate-key errors.
    /// </summary>
    public override void Clear()
    {
        _assetType.Clear();
        _handleCursor = false;
        _effectsRemove.Clear();
        _effectsLineIndex.Clear();
        _effectsTime.Clear();
        _effectsDuration.Clear();

        _effectsDuration.Clear();
        _removeDescription = "";
    }

    /// <summary>
    /// Rebuilds this command from another MoveEffectAction. The source must hold saved values for
    /// each of its indices, or the lookups throw KeyNotFoundException. The current timeline must
    /// still have an event at each index, since the effect name is read from it. Removed effects
    /// are not carried over.
    /// </summary>
    public override void Copy(CommandBase2 cmd)
    {
        this.Clear();

        // Throws InvalidCastException when cmd is another command type.
        var c = (MoveEffectAction)cmd;

        this._assetType = c._assetType;
        this._handleCursor = c._handleCursor;

        Timeline showTimeline = Timeline.GetBySelection(this._assetType);

        foreach (int i in c._effects)
        {
            var timeline = Timeline.GetEventByIndex(showTimeline, i);
            var effect = timeline.Effect;

            if (this._removeDescription == "" && c._effects.Count == 1)
            {
                this._removeDescription = effect.Name;
            }

            this._effects.Add(i);
            this._effectsLineIndex.Add(i, c._effectsLineIndex[i]);
            this._effectsTime.Add(i, c._effectsTime[i]);
            this._effectsDuration.Add(i, c._effectsDuration[i]);
        }
    }

    public override CommandBase2 Clone()
    {
        MoveEffectAction cmd = new MoveEffectAction();
        cmd.Copy(this);
        return cmd;
    }

    public void GetAppliedIndices(out ShowSelection assetType, List<int> numbers)
    {
        assetType = this._assetType;

        numbers = new List<int>();
        foreach (int i in this._effectsRemove.Keys)
        {
            numbers.Add(i);
        }
    }

    /// <summary>
    /// Comparison for descending order: true when u has the larger index, the order the constructor
    /// gives _effects.
    /// </summary>
    public bool CompareByStart(CursorState u, CursorState v)
    {
        return u.Index > v.Index;
    }

    /// <summary>
    /// Same descending rule for strip ranges, comparing their index fields.
    /// </summary>
    public bool CompareByPosition(StripRange u, StripRange v)
    {
        return u.index > v.index;
    }

    /// <summary>
    /// Resolves every stored index before anything is removed, so each index still names the event
    /// that RememberOrigValue saw.
    /// </summary>
    public override void Execute(MainViewModel context)
    {
        Timeline showTimeline = Timeline.GetBySelection(this._assetType);

        List<EffectBase> effects = new List<EffectBase>();
        foreach (int index in this._effects)
        {
            TimelineEvent timeline = Timeline.GetEventByIndex(showTimeline, index);
            // Add throws ArgumentException if the index is already held, so Execute cannot run
            // twice without an InvExecute in between.
            this._effectsRemove.Add(index, timeline.Effect);
            effects.Add(timeline.Effect);
        }

        // Removal happens in one call, only after every index has been resolved.
        showTimeline.RemoveTimelines(effects, false);

        if (this._handleCursor)
        {
            showTimeline.RecalcOptimalLayerCount(showTimeline.CreateLines());
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        int index;
        Timeline showTimeline = Timeline.GetBySelection(this._assetType);

        List<int> positions = new List<int>();
        List<EffectBase> effects = new List<EffectBase>();
        List<int> lineIndexes = new List<int>();
        List<long> times = new List<long>();
        List<long> durations = new List<long>();

        // Walking the descending list backwards hands AddTimelines ascending positions: [7, 5, 3]
        // gives 3, 5, 7. Item k of each of the five lists describes the same effect.
        for (int i = this._effects.Count - 1; 0 <= i; i--)
        {
            index = this._effects[i];
            positions.Add(index);
            // Throws KeyNotFoundException if Execute has not run since the last undo.
            effects.Add(this._effectsRemove[index]);
            lineIndexes.Add(this._effectsLineIndex[index]);
            times.Add(this._effectsTime[index]);
            durations.Add(this._effectsDuration[index]);
        }

        // Emptying the removed set lets the next Execute add the same indices again.
        this._effectsRemove.Clear();

        showTimeline.AddTimelines(effects, positions, lineIndexes, times, durations);

        if (this._handleCursor)
        {
            showTimeline.RecalcOptimalLayerCount(showTimeline.CreateLines());
        }
    }

    /// <summary>
    /// Refreshes the UI after either direction. In the classic main window it works on the selected
    /// show's timeline control, not on _assetType: it ends any mouse drag, updates the working
    /// duration, stops playback, redraws, and then redraws the previews. In the new main window it
    /// only syncs the preview time to the media clock.
    /// </summary>
    public override void ExecuteCore(MainViewModel context)
    {
        if (context.MainOpenedWindow != null)
        {
            var timeline = context.MainOpenedWindow.ShowsUC.SelectedShow.Timeline;
            var timelineUC = context.GetMainWindowTimeline(timeline);
            if (timelineUC != null)
            {
                timelineUC.Editor.ResetMouseMoving();
                timelineUC.UpdateWorkingDuration();
                timelineUC.StopPlayer();
                timelineUC.Redraw();
            }

            context.MainOpenedWindow.RedrawPreviews();
        }
        if (context.NewMainWindow != null)
        {
            context.NewMainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetMediaSync().GetTime();
        }
    }

    /// <summary>
    /// Snapshots each event's line position, time and duration, keyed by event index. It must run
    /// before Execute, while the indices still refer to the events to be removed. It can run only
    /// once per fill, because a repeated Add on the same key throws.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        int i;
        TimelineEvent timeline;
        Timeline showTimeline = Timeline.GetBySelection(this._assetType);

        foreach (int index in this._effects)
        {
            i = index;
            timeline = Timeline.GetEventByIndex(showTimeline, i);
            EffectBase effect = timeline.Effect;
            EventLine line = timeline.Line;
            // IndexOf gives -1 when the line is not in the timeline's line list, and that -1 is
            // stored as is.
            int lineIndex = showTimeline.GetLines().IndexOf(line);
            this._effectsLineIndex.Add(i, lineIndex);
            this._effectsTime.Add(i, timeline.Time);
            this._effectsDuration.Add(i, timeline.Duration);
        }
    }
}

/// <summary>
/// Selection command with a fixed description; Clear and Copy do nothing, so a Clone is a fresh
/// instance with an empty strip list.
/// </summary>
public sealed class UnselectAllStripsAction : CommandBase2
{
    List<int> strips = new List<int>();

    public UnselectAllStripsAction()
    {

    }

    public override String TypeName
    {
        get { return "UnselectAllStrips"; }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Select;
        }
    }

    public override String GenerateDescription(MainViewModel context)
    {
        return "Unselect all strips";
    }

    public override void Clear()
    {

    }

    public override void Copy(CommandBase2 cmd)
    {

    }

    public override CommandBase2 Clone()
    {
        UnselectAllStripsAction cmd = new UnselectAllStripsAction();
        cmd.Copy(this);
        return cmd;
    }

    /// <summary>
    /// CompareProperty below returns false for every command, so this returns false at its first
    /// check and leaves the strip list unchanged.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 cmd)
    {
        if (!this.CompareProperty(cmd))
        {
            return false;
        }

        var c = cmd as UnselectAllStripsAction;

        strips.Clear();

        foreach (var i in c.strips)
        {
            this.strips.Add(i);
        }
        return true;
    }

    public override bool CompareProperty(CommandBase2 cmd)
    {
        return false;
    }
}

/// <summary>
/// Unselects one scene of the selected SD card bank by index, and InvExecute selects it again. It
/// works through the shell's active SDCardView when a shell window exists, and otherwise through
/// the last opened SDCardWindow.
/// </summary>
public sealed class UnselectSceneAction : CommandBase2
{
    /// <summary>
    /// -1 means no scene is set. Execute, InvExecute and GenerateDescription index the bank's
    /// scenes with this value directly, so it must be a valid scene index before they run.
    /// </summary>
    private int sceneIndex = -1;

    public UnselectSceneAction()
    {
        // Both constructors keep this command out of statistics.
        this.IncludeInStatistics = false;
    }

    public UnselectSceneAction(int sceneIndex)
    {
        this.IncludeInStatistics = false;
        this.sceneIndex = sceneIndex;
    }

    public override string TypeName => "UnselectSDCardScene";

    public override string DisplayName => "Unselect scene";

    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// The setter raises notifications for this property and SceneIndexReadonly only when the value
    /// changes, since both read the same field.
    /// </summary>
    public int SceneIndex
    {
        get => this.sceneIndex;
        set
        {
            if (this.sceneIndex != value)
            {
                this.sceneIndex = value;
                this.RaisePropertyChanged(nameof(this.SceneIndex));
                this.RaisePropertyChanged(nameof(this.SceneIndexReadonly));
            }
        }
    }

    /// <summary>
    /// One-based form for display: index 0 shows as 1, and the unset -1 shows as 0.
    /// </summary>
    public int SceneIndexReadonly => this.sceneIndex + 1;

    public override void Clear()
    {
        base.Clear();

        this.sceneIndex = -1;
    }

    public override void Copy(CommandBase2 cmd)
    {
        base.Copy(cmd);

        // cmd must be an UnselectSceneAction; any other type makes c null, and the next line
        // throws NullReferenceException.
        var c = cmd as UnselectSceneAction;
        this.sceneIndex = c.sceneIndex;
    }

    public override CommandBase2 Clone()
    {
        UnselectSceneAction cmd = new UnselectSceneAction();
        cmd.Copy(this);
        return cmd;
    }

    /// <summary>
    /// Names the scene from the MainViewModel's selected bank, not from the SD card view's bank.
    /// </summary>
    public override string GenerateDescription(MainViewModel context)
    {
        var bank = context.SelectedBank;

        return bank.Scenes[this.sceneIndex].Name;
    }

    public override void Execute(MainViewModel context)
    {
        var shellWindow = context.NewShellWindow;
        // In the shell path nothing happens when the active view is not an SDCardView or it has no
        // selected bank.
        if (shellWindow != null)
        {
            SDCardView? view = shellWindow?.ActiveView as SDCardView;

            SceneBank? bank = view?.ViewModel?.SelectedBank;
            if (bank != null)
            {
                view?.ViewModel?.UnselectScene(view.ViewModel.SelectedBank.Scenes[this.sceneIndex]);
            }
        }
        else
        {
            // Without a shell, LastOpenedWindow must be an SDCardWindow; otherwise window is null
            // and the next line throws.
            SDCardWindow? window = context.LastOpenedWindow as SDCardWindow;
            var vm = window.SDCardWindowModel;
            var bank = vm.SelectedBank;

            vm.UnselectScene(bank.Scenes[this.sceneIndex]);
        }
    }

    /// <summary>
    /// Mirrors Execute but calls SelectScene, so undo restores the selection.
    /// </summary>
    public override void InvExecute(MainViewModel context)
    {
        var shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            SDCardView? view = shellWindow?.ActiveView as SDCardView;

            SceneBank? bank = view?.ViewModel?.SelectedBank;
            if (bank != null)
            {
                view?.ViewModel?.SelectScene(view.ViewModel.SelectedBank.Scenes[this.sceneIndex]);
            }
        }
        else
        {
            SDCardWindow? window = context.LastOpenedWindow as SDCardWindow;
            var vm = window.SDCardWindowModel;
            var bank = vm.SelectedBank;

            vm.SelectScene(bank.Scenes[this.sceneIndex]);
        }
    }

    /// <summary>
    /// Updates the classic window's controls and syncs the new window's preview time to the media
    /// clock.
    /// </summary>
    public override void ExecuteCore(MainViewModel context)
    {
        if (context.MainOpenedWindow != null)
        {
            context.MainOpenedWindow.UpdateControls();
        }
        if (context.NewMainWindow != null)
        {
            context.NewMainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetMediaSync().GetTime();
        }
    }

    /// <summary>
    /// Any two commands of this type compare equal, whatever their scene index.
    /// </summary>
    public override bool CompareProperty(CommandBase2 cmd)
    {
        return cmd.TypeName == this.TypeName;
    }
}
