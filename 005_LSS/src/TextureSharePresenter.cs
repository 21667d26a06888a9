/*
 * Undoable edit commands built on CommandBase2 are defined here for the show repeat mode, removal
 * from the example list and mapping selection, along with a struct for per-frame stage timestamps.
 * Each command follows the same pattern: Clear resets its fields, Copy resets and then takes
 * another instance's state, and Clone builds an empty instance and copies into it. Commands that
 * can be undone capture what they need before or while running, and InvExecute reverses the
 * change. Two global aliases give other names to the example-list removal command and to the
 * mapping selection command.
 */
global using ItemIndexArgument = RemoveExampleListItem;
global using SelectMappingAction = SelectMapping;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LSS.GUI.Timelines;
using FenbeRa.Performance;
using SkiaSharp;
using Spectra.Capture.TextureShare;

/// <summary>
/// Item for setting the show repeat mode, restarting a playing show if needed.
/// </summary>
public sealed partial class SetShowRepeatExclusive : CommandBase2
{
    private SetShowRepeatAction.RepeatSetting _repeat;
    /// <summary>
    /// Built lazily on the first Execute and reused afterwards, so the stop and replay decision and
    /// the seek position are fixed at that moment. Copy does not carry this field over, so a clone
    /// builds its own composition.
    /// </summary>
    private MultiCommand2 _command;

    public SetShowRepeatExclusive()
    {
    }

    /// <summary>
    /// Constructor takes the repeat setting to apply.
    /// </summary>
    /// <param name="repeat">Repeat setting to apply.</param>
    public SetShowRepeatExclusive(SetShowRepeatAction.RepeatSetting repeat)
    {
        _repeat = repeat;
    }

    /// <inheritdoc/>
    public override string TypeName { get { return "SetShowRepeatExclusive"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    /// <inheritdoc/>
    public override string GenerateDescription(MainViewModel m)
    {
        if (_repeat == SetShowRepeatAction.RepeatSetting.Off)
            return "Repeat Off";
        if (_repeat == SetShowRepeatAction.RepeatSetting.On)
            return "Repeat On";
        if (_repeat == SetShowRepeatAction.RepeatSetting.Switch)
            return "Repeat Switch";
        // Any repeat value other than Off, On or Switch gets an empty description.
        return "";
    }

    /// <inheritdoc/>
    public override void Clear()
    {
        _repeat = SetShowRepeatAction.RepeatSetting.Off;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        SetShowRepeatExclusive other = (SetShowRepeatExclusive)o;
        _repeat = other._repeat;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        SetShowRepeatExclusive o = new SetShowRepeatExclusive();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        if (_command == null)
            CreateCommand(m);
        // After the composed command runs, the selected show's Repeat is overwritten with the
        // global repeat value, so the show follows whatever the repeat action left there.
        _command.Execute(m);
        ScenePreview show = m.SelectedShow;
        if (show != null)
            show.Repeat = m.GlobalRepeat;
    }

    private void CreateCommand(MainViewModel m)
    {
        TimelinePlayer player = m.Player;
        if (player == null)
        {
            // With no player, only the repeat action is needed.
            _command = new MultiCommand2(new SetShowRepeatAction(_repeat), true, "");
            return;
        }

        // A playing show is stopped, given the new repeat setting and restarted at its current
        // position, so playback picks up the change without jumping back.
        if (player.IsPlaying)
        {
            long position = 0;
            // The checks use exact runtime types, so a subclass of these players matches no branch
            // and restarts from position 0.
            if (player.GetType() == typeof(ClockPlayer))
            {
                position = m.RenderingContext.GetTransitionRenderer().GetSeekPosition();
                // A negative seek position is clamped, so -5 becomes 0.
                if (position < 0)
                    position = 0;
            }
            else if (player.GetType() == typeof(MusicPlayer))
            {
                position = m.RenderingContext.GetTransitionRenderer().GetSeekPosition();
                if (position < 0)
                    position = 0;
            }
            else if (player.GetType() == typeof(MTCPlayer))
            {
                MTCPlayer mtcPlayer = (MTCPlayer)player;
                LayerTransitionRenderer renderer = m.RenderingContext.GetTransitionRenderer();
                // An MTC player that is not allowed to play restarts from 0 rather than from the
                // renderer's seek position.
                position = mtcPlayer.IsAllowedPlaying ? renderer.GetSeekPosition() : 0;
            }

            _command = new MultiCommand2(new StopShowAction(0, true), new SetShowRepeatAction(_repeat),
                new PlayShowAction(position, false, PlayShowAction.ShowRepeatMode.Global), true, "");
            return;
        }

        // When the player exists but is stopped, only the repeat setting changes.
        _command = new MultiCommand2(new SetShowRepeatAction(_repeat), true, "");
    }
}

/// <summary>
/// Item for clearing an exemplary item from the example list.
/// </summary>
public sealed class RemoveExampleListItem : CommandBase2
{
    /// <summary>
    /// Set by Execute and reinserted by InvExecute. Copy duplicates it, so a clone never shares
    /// this object with the original.
    /// </summary>
    private ExampleWorkspaceObject removedItem;
    /// <summary>
    /// -1 marks an instance with no index yet, as after the empty constructor or Clear.
    /// </summary>
    private int _index = -1;

    /// <inheritdoc/>
    public override string TypeName { get { return "RemoveExampleListItem"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public RemoveExampleListItem() { }
    /// <summary>
    /// Constructor that takes an index as input.
    /// </summary>
    /// <param name="index">Index to be removed from the example list.</param>
    public RemoveExampleListItem(int index) { _index = index; }

    /// <inheritdoc/>
    public override string GenerateDescription(MainViewModel m) { return "Remove example list item"; }

    /// <inheritdoc/>
    public override void Clear()
    {
        _index = -1;
        removedItem = null;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        RemoveExampleListItem other = (RemoveExampleListItem)o;
        _index = other._index;
        removedItem = (other.removedItem != null) ? other.removedItem.Duplicate() : null;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        RemoveExampleListItem o = new RemoveExampleListItem();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        // The item is read before removal so that undo can put back the same object at the same
        // index.
        removedItem = m.WEExamples.ExampleList[_index];
        m.WEExamples.RemoveExampleAt(_index);
    }

    /// <inheritdoc/>
    public override void InvExecute(MainViewModel m)
    {
        // Reinserts at the original index, which restores the earlier order only if the list has
        // not changed since Execute.
        m.WEExamples.InsertExample(_index, removedItem);
    }
}

/// <summary>
/// Structure that stores the timestamps of a frame's stages and whether
/// the frame was captured and presented.
/// </summary>
public struct FrameTiming
{
    /// <summary>
    /// Each timestamp holds -1 until its stage is recorded.
    /// </summary>
    public long CaptureTicks;
    public long PresentTicks;
    public long ReadyTicks;
    public long DisplayTicks;
    public bool IsCaptured;
    public bool IsPresented;

    /// <summary>
    /// Default empty constructor.
    /// </summary>
    public FrameTiming()
    {
        // Only an explicit new FrameTiming() runs this constructor. default(FrameTiming) and array
        // elements get 0 ticks instead of -1.
        CaptureTicks = -1;
        PresentTicks = -1;
        ReadyTicks = -1;
        DisplayTicks = -1;
        IsCaptured = false;
        IsPresented = false;
    }
}

/// <summary>
/// Item for selecting a mapping.
/// </summary>
public sealed class SelectMapping : CommandBase2
{
    private int _indexNew = -1;
    /// <summary>
    /// Filled by RememberOrigValue, which must run before Execute so that InvExecute can restore
    /// the earlier selection.
    /// </summary>
    private int _indexOld = -1;

    /// <inheritdoc/>
    public override string TypeName { get { return "SelectMapping"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Select; } }

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public SelectMapping()
    {
    }

    /// <summary>
    /// Constructor takes new selection index as parameter.
    /// </summary>
    /// <param name="newIndex">Selection index to set.</param>
    public SelectMapping(int newIndex)
    {
        _indexNew = newIndex;
    }

    /// <inheritdoc/>
    public override void Clear()
    {
        _indexNew = -1;
        _indexOld = -1;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        SelectMapping other = (SelectMapping)o;
        _indexNew = other._indexNew;
        _indexOld = other._indexOld;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        SelectMapping o = new SelectMapping();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        LSS.GUI.NewDesign.Mapping.MappingView mv;
        LSS.GUI.NewDesign.Shell.ShellWindow sw = m.NewShellWindow;
        // The new-design mapping view, when it is the active view, only needs a refresh after the
        // index changes.
        if (sw != null && (mv = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView) != null)
        {
            m.SelMappingIndex = _indexNew;
            mv.Refresh();
            return;
        }

        m.SelMappingIndex = _indexNew;
        // Otherwise the last opened window is assumed to be a MappingWindow. The cast throws if it
        // is any other window.
        LSS.GUI.Mapping.MappingWindow w = (LSS.GUI.Mapping.MappingWindow)m.LastOpenedWindow;
        w.MappingDockWindow.UC.UpdateControls();
    }

    /// <inheritdoc/>
    public override void InvExecute(MainViewModel m)
    {
        LSS.GUI.NewDesign.Mapping.MappingView mv;
        LSS.GUI.NewDesign.Shell.ShellWindow sw = m.NewShellWindow;
        if (sw != null && (mv = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView) != null)
        {
            m.SelMappingIndex = _indexOld;
            mv.Refresh();
            return;
        }

        m.SelMappingIndex = _indexOld;
        LSS.GUI.Mapping.MappingWindow w = (LSS.GUI.Mapping.MappingWindow)m.LastOpenedWindow;
        w.MappingDockWindow.UC.UpdateControls();
    }

    /// <inheritdoc/>
    public override bool CompareProperty(CommandBase2 o)
    {
        // Any two SelectMapping commands compare equal, whatever their indices.
        bool b = o.TypeName == TypeName;
        return b;
    }

    /// <inheritdoc/>
    public override void RememberOrigValue(MainViewModel m)
    {
        _indexOld = m.SelMappingIndex;
    }
}
