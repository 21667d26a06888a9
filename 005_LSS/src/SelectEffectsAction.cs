/*
 * Undoable command that replaces the timeline selection with a set of events. It stores a
 * ShowSelection that Timeline.izk resolves to a timeline, plus positions in that timeline's ixh()
 * list, so it holds indices rather than event references. The constructors fill the target state
 * through Init, and RememberOrigValue fills the orig fields from the current selection so that
 * InvExecute can restore them. Execute and InvExecute act on MainWindow if it is set, otherwise on
 * NewMainWindow, and do nothing when both are null. Copy, Clone and CopyOrigValue move this state
 * between instances.
 */
using Avalonia.Collections;

public sealed class SelectEffectsAction : CommandBase2
{
	/// <summary>
	/// When true, Execute moves the time position to the earliest selected event and scrolls the
	/// timeline. InvExecute uses the same flag to return to origTime.
	/// </summary>
	private bool jumpToEffects;

	/// <summary>
	/// The time InvExecute jumps back to. It is -1 from this initializer, 0 after Init, or the
	/// current time read by RememberOrigValue.
	/// </summary>
	private long origTime = -1L;

	/// <summary>
	/// Position in ixh() of the event whose effect was highlighted before; -1 means no highlight.
	/// </summary>
	private int origHighlightIndex = -1;

	/// <summary>
	/// Position in ixh() of the event whose effect Execute highlights; -1 clears the highlight.
	/// </summary>
	private int highlightIndex = -1;

	/// <summary>
	/// The target selection. Execute resolves it through Timeline.izk and treats a null timeline as
	/// unselect all.
	/// </summary>
	private ShowSelection selection = ShowSelection.Empty;

	private ShowSelection origSelection = ShowSelection.Empty;

	/// <summary>
	/// Positions in ixh() of the events to select, in input order. IndexOf gives -1 for an event
	/// that is not in the list.
	/// </summary>
	private List<int> eventIndices = new List<int>();

	/// <summary>
	/// Positions that InvExecute reselects, filled by RememberOrigValue or CopyOrigValue.
	/// </summary>
	private List<int> origEventIndices = new List<int>();

	public SelectEffectsAction()
	{
	}

	/// <summary>
	/// A null effect gives an empty list. Init then returns at once, so the action keeps no indices
	/// and has an empty description.
	/// </summary>
	public SelectEffectsAction(EffectBase effect)
	{
		List<EffectBase> effects = new List<EffectBase>();
		if (effect != null)
		{
			effects.Add(effect);
		}
		Init(effects, effect);
	}

	/// <summary>
	/// Takes the event's Effect, and Init maps it back through ParentEvent to find the index.
	/// </summary>
	public SelectEffectsAction(TimelineEvent timelineEvent)
	{
		List<EffectBase> effects = new List<EffectBase>();
		if (timelineEvent != null)
		{
			effects.Add(timelineEvent.Effect);
		}
		Init(effects, timelineEvent != null ? timelineEvent.Effect : null);
	}

	public SelectEffectsAction(TimelineEvent timelineEvent, bool jumpToEffects)
	{
		List<EffectBase> effects = new List<EffectBase>();
		if (timelineEvent != null)
		{
			effects.Add(timelineEvent.Effect);
		}
		Init(effects, timelineEvent != null ? timelineEvent.Effect : null);
		// Must follow Init, because Init sets jumpToEffects to true for any non-empty input.
		this.jumpToEffects = jumpToEffects;
		// Init has already copied the indices, so clearing this local list changes no state.
		effects.Clear();
	}

	public SelectEffectsAction(EffectBase effect, bool jumpToEffects)
	{
		List<EffectBase> effects = new List<EffectBase>();
		if (effect != null)
		{
			effects.Add(effect);
		}
		Init(effects, effect);
		this.jumpToEffects = jumpToEffects;
		effects.Clear();
	}

	/// <summary>
	/// Sets the target directly. origTime stays -1 and jumpToEffects stays false, so Execute does
	/// not move the time.
	/// </summary>
	public SelectEffectsAction(ShowSelection selection, int eventIndex)
	{
		this.selection = selection;
		eventIndices.Add(eventIndex);
		highlightIndex = eventIndex;
	}

	public SelectEffectsAction(ShowSelection selection, List<int> indices)
	{
		this.selection = selection;
		foreach (int index in indices)
		{
			eventIndices.Add(index);
		}
		// Highlights the first index, so [4, 7] highlights 4. An empty list gives -1 and no
		// highlight.
		highlightIndex = indices.Count != 0 ? indices[0] : -1;
	}

	public SelectEffectsAction(IList<EffectBase> effects)
	{
		// Highlights the first effect. An empty list passes null, and Init returns anyway.
		Init(effects, effects.Count != 0 ? effects[0] : null);
	}

	public SelectEffectsAction(IList<EffectBase> effects, EffectBase highlighted)
	{
		Init(effects, highlighted);
	}

	public SelectEffectsAction(IAvaloniaList<TimelineEvent> events)
	{
		// The cast routes the list to the TimelineEvent overload of Init, with the first event
		// highlighted.
		Init((IAvaloniaReadOnlyList<TimelineEvent>)events, events.Count != 0 ? events[0] : null);
	}

	public SelectEffectsAction(IAvaloniaReadOnlyList<TimelineEvent> events, TimelineEvent highlighted)
	{
		Init(events, highlighted);
	}

	public override string TypeName => "SelectEffects";

	public override ActionKind ActionType => ActionKind.Select;

	/// <summary>
	/// Empty input returns before any field changes. The selection stays Empty, the highlight -1,
	/// jumpToEffects false and origTime -1.
	/// </summary>
	private void Init(IList<EffectBase> effects, EffectBase highlighted)
	{
		if (effects.Count == 0)
		{
			return;
		}
		Timeline timeline = effects[0].ParentEvent.Timeline;
		foreach (EffectBase effect in effects)
		{
			TimelineEvent timelineEvent = effect.ParentEvent;
			timeline = timelineEvent.Timeline;
			// Runs once per effect, so selection ends up naming the last effect's timeline, while
			// each index is taken in that effect's own timeline.
			Timeline.izn(out selection, timeline);
			// For example, effects whose events sit at positions 2 and 5 give eventIndices [2, 5].
			int index = timeline.ixh().IndexOf(timelineEvent);
			eventIndices.Add(index);
		}
		if (highlighted != null)
		{
			// Looked up in the timeline of the last effect; an event missing there gives -1.
			highlightIndex = timeline.ixh().IndexOf(highlighted.ParentEvent);
		}
		else
		{
			highlightIndex = -1;
		}
		// Any action built from input jumps unless a constructor overrides the flag afterwards.
		// origTime 0 stands until RememberOrigValue replaces it.
		jumpToEffects = true;
		origTime = 0L;
	}

	private void Init(IAvaloniaReadOnlyList<TimelineEvent> events, TimelineEvent highlighted)
	{
		if (events.Count == 0)
		{
			return;
		}
		Timeline timeline = events[0].Timeline;
		foreach (TimelineEvent timelineEvent in events)
		{
			timeline = timelineEvent.Timeline;
			// As in the effect overload, the last event's timeline wins.
			Timeline.izn(out selection, timeline);
			int index = timeline.ixh().IndexOf(timelineEvent);
			eventIndices.Add(index);
		}
		if (highlighted != null)
		{
			// The highlighted event is looked up directly, without going through an effect.
			highlightIndex = timeline.ixh().IndexOf(highlighted);
		}
		else
		{
			highlightIndex = -1;
		}
		jumpToEffects = true;
		origTime = 0L;
	}

	/// <summary>
	/// The wording follows the index count. No indices give an empty text, a selection with no
	/// timeline gives "Unselect effects", one index gives "Select effect", and more give "Select
	/// effects".
	/// </summary>
	public override string GenerateDescription(MainViewModel viewModel)
	{
		if (eventIndices.Count == 0)
		{
			return "";
		}
		Timeline timeline = Timeline.izk(selection);
		if (timeline == null)
		{
			return "Unselect effects";
		}
		if (eventIndices.Count == 1)
		{
			return "Select effect";
		}
		if (eventIndices.Count > 1)
		{
			return "Select effects";
		}
		return "";
	}

	/// <summary>
	/// Resets the selection, indices, highlights and jump flag. origTime is neither reset here nor
	/// taken over by Copy.
	/// </summary>
	public override void Clear()
	{
		selection.Clear();
		origSelection.Clear();
		eventIndices.Clear();
		origEventIndices.Clear();
		jumpToEffects = false;
		origHighlightIndex = -1;
		highlightIndex = -1;
	}

	public override void Copy(CommandBase2 command)
	{
		// Clears first so the index lists are rebuilt rather than appended to.
		Clear();
		// The cast throws InvalidCastException for any other command type.
		SelectEffectsAction other = (SelectEffectsAction)command;
		selection = other.selection;
		origSelection = other.origSelection;
		// Indices are copied element by element, so the two actions never share a list.
		foreach (int index in other.eventIndices)
		{
			eventIndices.Add(index);
		}
		foreach (int index in other.origEventIndices)
		{
			origEventIndices.Add(index);
		}
		jumpToEffects = other.jumpToEffects;
		origHighlightIndex = other.origHighlightIndex;
		highlightIndex = other.highlightIndex;
	}

	public override CommandBase2 Clone()
	{
		SelectEffectsAction clone = new SelectEffectsAction();
		clone.Copy(this);
		return clone;
	}

	public override void Execute(MainViewModel viewModel)
	{
		// The old main window takes precedence; NewMainWindow is used only when MainWindow is
		// null.
		if (viewModel.MainWindow != null)
		{
			LSS.GUI.MainWindow.MainWindow mainWindow = viewModel.MainWindow;
			// The highlight context comes from LastOpenedWindow, not from MainWindow itself.
			LSS.GUI.WindowContext context = viewModel.LastOpenedWindow.WindowContext;
			// The scene highlight is cleared first. It is set again below only if a selected
			// SceneEffect has a scene.
			viewModel.HighlightedScene = null;
			Timeline timeline = Timeline.izk(selection);
			// No timeline for the selection: drop the highlight and the selection, then refresh
			// the views without touching the time.
			if (timeline == null)
			{
				context.HighlightEffect = null;
				mainWindow.MainWindowModel.UnselectAllEvents();
				mainWindow.ShowsUC?.UpdateControls();
				mainWindow.MainWindowModel.ActiveTimelineUC?.Redraw();
				mainWindow.PreviewUC?.UpdateControls();
				mainWindow.RedrawPreviews();
				return;
			}
			if (highlightIndex == -1)
			{
				context.HighlightEffect = null;
			}
			// Starts at long.MaxValue so the first event sets it. Events at 1200 and 800 leave
			// 800; with no indices it stays long.MaxValue.
			long firstTime = long.MaxValue;
			SceneEffect sceneEffect = null;
			List<TimelineEvent> events = new List<TimelineEvent>();
			foreach (int index in eventIndices)
			{
				TimelineEvent timelineEvent = timeline.ixh()[index];
				EffectBase effect = timelineEvent.Effect;
				if (effect.ParentEvent.Time < firstTime)
				{
					firstTime = effect.ParentEvent.Time;
				}
				events.Add(timelineEvent);
				// An exact type test, so subclasses of SceneEffect are skipped. When several
				// match, the last one wins.
				if (effect.GetType() == typeof(SceneEffect))
				{
					sceneEffect = (SceneEffect)effect;
				}
			}
			// SelectOnly replaces the whole selection with these events.
			mainWindow.MainWindowModel.SelectOnly(events);
			// mwt runs before mwr receives the timeline, and this order is the same in both
			// windows and in InvExecute.
			viewModel.RenderingContext.guv().mwt();
			viewModel.RenderingContext.guv().mwr(timeline);
			if (jumpToEffects)
			{
				// Moves the time to the earliest selected event, resets ixd to 0, and stores the
				// same time in ixj().kgv.
				viewModel.RenderingContext.guv().mwi(firstTime);
				timeline.ixd(0L);
				timeline.ixj().kgv = firstTime;
			}
			if (highlightIndex != -1)
			{
				// Resolved through the same ixh() list as the selected events.
				context.HighlightEffect = timeline.ixh()[highlightIndex].Effect;
			}
			events.Clear();
			if (sceneEffect != null)
			{
				Scene scene = sceneEffect.Scene;
				if (scene != null)
				{
					// Only a non-null scene replaces the null set at the start.
					viewModel.HighlightedScene = scene;
				}
			}
			viewModel.LastOpenedWindow.ShowsUC?.UpdateControls();
			LSS.GUI.MainWindow.TimelineUC timelineUC = viewModel.GetMainWindowTimeline(timeline);
			if (timelineUC != null)
			{
				// The scrollbar and player controls follow the effects only when jumping. The
				// player is stopped and the timeline redrawn in every case.
				if (jumpToEffects)
				{
					timelineUC.UpdateScrollbarByEffects();
					timelineUC.UpdatePlayerControls();
				}
				timelineUC.StopPlayer();
				timelineUC.Redraw();
			}
			mainWindow.RedrawPreviews();
			return;
		}
		// New design: the same steps as above, run against MainView and its WindowContext2.
		if (viewModel.NewMainWindow != null)
		{
			LSS.GUI.NewDesign.MainWindow.MainView mainView = viewModel.NewMainWindow;
			LSS.GUI.NewDesign.WindowContext2 context = mainView.WindowContext;
			viewModel.HighlightedScene = null;
			Timeline timeline = Timeline.izk(selection);
			// Unlike the old window, no active timeline control is redrawn here.
			if (timeline == null)
			{
				context.HighlightEffect = null;
				mainView.MainWindowModel.UnselectAllEvents();
				mainView.ShowsUC?.UpdateControls();
				mainView.PreviewUC?.UpdateControls();
				mainView.RedrawPreviews();
				return;
			}
			if (highlightIndex == -1)
			{
				context.HighlightEffect = null;
			}
			long firstTime = long.MaxValue;
			SceneEffect sceneEffect = null;
			List<TimelineEvent> events = new List<TimelineEvent>();
			foreach (int index in eventIndices)
			{
				TimelineEvent timelineEvent = timeline.ixh()[index];
				EffectBase effect = timelineEvent.Effect;
				if (effect.ParentEvent.Time < firstTime)
				{
					firstTime = effect.ParentEvent.Time;
				}
				events.Add(timelineEvent);
				if (effect.GetType() == typeof(SceneEffect))
				{
					sceneEffect = (SceneEffect)effect;
				}
			}
			mainView.MainWindowModel.SelectOnly(events);
			viewModel.RenderingContext.guv().mwt();
			viewModel.RenderingContext.guv().mwr(timeline);
			if (jumpToEffects)
			{
				viewModel.RenderingContext.guv().mwi(firstTime);
				timeline.ixd(0L);
				timeline.ixj().kgv = firstTime;
			}
			if (highlightIndex != -1)
			{
				context.HighlightEffect = timeline.ixh()[highlightIndex].Effect;
			}
			events.Clear();
			if (sceneEffect != null)
			{
				Scene scene = sceneEffect.Scene;
				if (scene != null)
				{
					viewModel.HighlightedScene = scene;
				}
			}
			mainView.ShowsUC?.UpdateControls();
			// The timeline control comes from GetNewDesignTimeline; a null result skips the
			// scroll, stop and redraw.
			LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUC = viewModel.GetNewDesignTimeline(timeline);
			if (timelineUC != null)
			{
				if (jumpToEffects)
				{
					timelineUC.UpdateScrollbarByEffects();
					timelineUC.UpdatePlayerControls();
				}
				timelineUC.StopPlayer();
				timelineUC.Redraw();
			}
			mainView.RedrawPreviews();
		}
	}

	/// <summary>
	/// Undo: rebuilds the state held in the orig fields, with the same window precedence as
	/// Execute.
	/// </summary>
	public override void InvExecute(MainViewModel viewModel)
	{
		if (viewModel.MainWindow != null)
		{
			LSS.GUI.MainWindow.MainWindow mainWindow = viewModel.MainWindow;
			LSS.GUI.WindowContext context = viewModel.LastOpenedWindow.WindowContext;
			viewModel.HighlightedScene = null;
			// A null timeline from origSelection unselects everything, as in Execute.
			Timeline timeline = Timeline.izk(origSelection);
			if (timeline == null)
			{
				context.HighlightEffect = null;
				mainWindow.MainWindowModel.UnselectAllEvents();
				mainWindow.ShowsUC?.UpdateControls();
				mainWindow.MainWindowModel.ActiveTimelineUC?.Redraw();
				mainWindow.PreviewUC?.UpdateControls();
				mainWindow.RedrawPreviews();
				return;
			}
			if (origHighlightIndex == -1)
			{
				context.HighlightEffect = null;
			}
			SceneEffect sceneEffect = null;
			List<TimelineEvent> events = new List<TimelineEvent>();
			foreach (int index in origEventIndices)
			{
				TimelineEvent timelineEvent = timeline.ixh()[index];
				EffectBase effect = timelineEvent.Effect;
				events.Add(timelineEvent);
				if (effect.GetType() == typeof(SceneEffect))
				{
					sceneEffect = (SceneEffect)effect;
				}
			}
			// The selection is emptied and then given the remembered events, instead of Execute's
			// SelectOnly.
			mainWindow.MainWindowModel.UnselectAllEvents();
			mainWindow.MainWindowModel.Select(events);
			viewModel.RenderingContext.guv().mwt();
			viewModel.RenderingContext.guv().mwr(timeline);
			if (jumpToEffects)
			{
				// Jumps back to origTime rather than to the earliest event. The flag is the one
				// this action was built with.
				viewModel.RenderingContext.guv().mwi(origTime);
				timeline.ixd(0L);
				timeline.ixj().kgv = origTime;
			}
			if (origHighlightIndex != -1)
			{
				context.HighlightEffect = timeline.ixh()[origHighlightIndex].Effect;
			}
			events.Clear();
			if (sceneEffect != null)
			{
				Scene scene = sceneEffect.Scene;
				if (scene != null)
				{
					viewModel.HighlightedScene = scene;
				}
			}
			viewModel.LastOpenedWindow.ShowsUC?.UpdateControls();
			LSS.GUI.MainWindow.TimelineUC timelineUC = viewModel.GetMainWindowTimeline(timeline);
			if (timelineUC != null)
			{
				if (jumpToEffects)
				{
					timelineUC.UpdateScrollbarByEffects();
					timelineUC.UpdatePlayerControls();
				}
				timelineUC.StopPlayer();
				timelineUC.Redraw();
			}
			mainWindow.RedrawPreviews();
			return;
		}
		// New design undo: mirrors the branch above against MainView.
		if (viewModel.NewMainWindow != null)
		{
			LSS.GUI.NewDesign.MainWindow.MainView mainView = viewModel.NewMainWindow;
			LSS.GUI.NewDesign.WindowContext2 context = mainView.WindowContext;
			viewModel.HighlightedScene = null;
			Timeline timeline = Timeline.izk(origSelection);
			if (timeline == null)
			{
				context.HighlightEffect = null;
				mainView.MainWindowModel.UnselectAllEvents();
				mainView.ShowsUC?.UpdateControls();
				mainView.PreviewUC?.UpdateControls();
				mainView.RedrawPreviews();
				return;
			}
			if (origHighlightIndex == -1)
			{
				context.HighlightEffect = null;
			}
			SceneEffect sceneEffect = null;
			List<TimelineEvent> events = new List<TimelineEvent>();
			foreach (int index in origEventIndices)
			{
				TimelineEvent timelineEvent = timeline.ixh()[index];
				EffectBase effect = timelineEvent.Effect;
				events.Add(timelineEvent);
				if (effect.GetType() == typeof(SceneEffect))
				{
					sceneEffect = (SceneEffect)effect;
				}
			}
			// Same empty-then-select order as the old window.
			mainView.MainWindowModel.UnselectAllEvents();
			mainView.MainWindowModel.Select(events);
			viewModel.RenderingContext.guv().mwt();
			viewModel.RenderingContext.guv().mwr(timeline);
			if (jumpToEffects)
			{
				viewModel.RenderingContext.guv().mwi(origTime);
				timeline.ixd(0L);
				timeline.ixj().kgv = origTime;
			}
			if (origHighlightIndex != -1)
			{
				context.HighlightEffect = timeline.ixh()[origHighlightIndex].Effect;
			}
			events.Clear();
			if (sceneEffect != null)
			{
				Scene scene = sceneEffect.Scene;
				if (scene != null)
				{
					viewModel.HighlightedScene = scene;
				}
			}
			mainView.ShowsUC?.UpdateControls();
			LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUC = viewModel.GetNewDesignTimeline(timeline);
			if (timelineUC != null)
			{
				if (jumpToEffects)
				{
					timelineUC.UpdateScrollbarByEffects();
					timelineUC.UpdatePlayerControls();
				}
				timelineUC.StopPlayer();
				timelineUC.Redraw();
			}
			mainView.RedrawPreviews();
		}
	}

	/// <summary>
	/// Records the current selection, time and highlight before Execute, so that InvExecute can
	/// restore them.
	/// </summary>
	public override void RememberOrigValue(MainViewModel viewModel)
	{
		if (viewModel.MainWindow != null)
		{
			// Reads WindowContext from MainWindow, whereas Execute writes to the one of
			// LastOpenedWindow.
			LSS.GUI.WindowContext context = viewModel.MainWindow.WindowContext;
			LSS.GUI.MainWindow.MainWindowModel model = viewModel.MainWindow.MainWindowModel;
			IAvaloniaReadOnlyList<TimelineEvent> selectedEvents = model.SelectedEvents;
			// With nothing selected it returns at once and leaves every orig field as it was; a
			// fresh action keeps origSelection Empty.
			if (selectedEvents.Count == 0)
			{
				return;
			}
			// Cleared only after the empty check, so an earlier capture survives an empty
			// selection.
			origEventIndices.Clear();
			TimelineEvent firstEvent = selectedEvents[0];
			Timeline timeline = firstEvent != null ? firstEvent.Timeline : null;
			// All selected events are indexed in the first event's timeline; any event from
			// another timeline gets -1.
			Timeline.izn(out origSelection, timeline);
			// The current time from the rendering context, which InvExecute jumps back to.
			origTime = viewModel.RenderingContext.guv().mwh();
			foreach (TimelineEvent timelineEvent in selectedEvents)
			{
				int index = timeline.ixh().IndexOf(timelineEvent);
				origEventIndices.Add(index);
			}
			// The highlight index is taken only when the effect has a parent event; otherwise it
			// is -1.
			EffectBase highlighted = context.HighlightEffect;
			if (highlighted != null && highlighted.ParentEvent != null)
			{
				origHighlightIndex = timeline.ixh().IndexOf(highlighted.ParentEvent);
				return;
			}
			origHighlightIndex = -1;
			return;
		}
		if (viewModel.NewMainWindow != null)
		{
			LSS.GUI.NewDesign.WindowContext2 context = viewModel.NewMainWindow.WindowContext;
			LSS.GUI.NewDesign.MainWindow.MainWindowModel2 model = viewModel.NewMainWindow.MainWindowModel;
			IAvaloniaReadOnlyList<TimelineEvent> selectedEvents = model.SelectedEvents;
			if (selectedEvents.Count == 0)
			{
				return;
			}
			origEventIndices.Clear();
			TimelineEvent firstEvent = selectedEvents[0];
			Timeline timeline = firstEvent != null ? firstEvent.Timeline : null;
			Timeline.izn(out origSelection, timeline);
			origTime = viewModel.RenderingContext.guv().mwh();
			foreach (TimelineEvent timelineEvent in selectedEvents)
			{
				int index = timeline.ixh().IndexOf(timelineEvent);
				origEventIndices.Add(index);
			}
			// The as cast gives null for a highlight that is not an EffectBase, which records -1.
			EffectBase highlighted = context.HighlightEffect as EffectBase;
			if (highlighted != null && highlighted.ParentEvent != null)
			{
				origHighlightIndex = timeline.ixh().IndexOf(highlighted.ParentEvent);
				return;
			}
			origHighlightIndex = -1;
		}
	}

	/// <summary>
	/// True for any other SelectEffectsAction, whatever its indices; other command types give
	/// false.
	/// </summary>
	public override bool CompareProperty(CommandBase2 command)
	{
		if (command.GetType() != GetType())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Takes over another action's before-state, meaning its selection, indices and highlight but
	/// not origTime, and always returns true.
	/// </summary>
	public override bool CopyOrigValue(CommandBase2 command)
	{
		SelectEffectsAction other = (SelectEffectsAction)command;
		origSelection = other.origSelection;
		// Cleared first so repeated calls replace the list rather than extend it.
		origEventIndices.Clear();
		foreach (int index in other.origEventIndices)
		{
			origEventIndices.Add(index);
		}
		origHighlightIndex = other.origHighlightIndex;
		return true;
	}
}
