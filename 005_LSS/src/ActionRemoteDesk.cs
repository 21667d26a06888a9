/*
 * Defines three pieces of the editor. ColorFadeSettings keeps a list of RGBW colors, a duration in
 * milliseconds and a fadeout fraction clamped to 0..1, and writes them to and reads them from XML
 * elements. SelectEffectsAction is an undoable edit command that stores a clip selection as
 * indices into one timeline's clip list plus that timeline's ShowSelection. RememberOrigValue
 * captures the selection shown before the command runs, Execute applies the new one and InvExecute
 * restores the captured one, each through whichever main window the ActionContext exposes.
 * HideLibGroupAction collapses one animation library group by index, and the global alias lets
 * other files name it HideLibraryGroup.
 */
global using HideLibraryGroup = HideLibGroupAction;
using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using LSS;
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.NewDesign.VideoSceneWindow;
using System;
using System.Collections.Generic;
using Avalonia.Collections;

/// <summary>
/// Settings for a color fade: the colors to step through, how long the cycle lasts and what
/// fraction of it is spent fading. SaveXml writes child elements that LoadXml reads back by name.
/// </summary>
public sealed class ColorFadeSettings
{
    /// <summary>
    /// Colors in fade order. GetColors and SetColors hand this list out and take it in by
    /// reference, so a caller that edits the returned list edits these settings.
    /// </summary>
    List<ColorRGBW> mWheelColors = new List<ColorRGBW>();
    /// <summary>
    /// Milliseconds. Describe divides it by 1000 to print seconds.
    /// </summary>
    long mWheelDuration = 1000;
    /// <summary>
    /// Fraction of the duration used for fading, from 0 to 1. For example, 0.1 is shown as 10.0%.
    /// </summary>
    float mWheelFadeout = 0.1f;

    public ColorFadeSettings()
    {
    }

    public List<ColorRGBW> GetColors()
    {
        return mWheelColors;
    }
    public void SetColors(List<ColorRGBW> pColors)
    {
        mWheelColors = pColors;
    }
    public long GetDuration()
    {
        return mWheelDuration;
    }
    public void SetDuration(long pDuration)
    {
        mWheelDuration = pDuration;
    }
    public float GetFadeoutPerc()
    {
        return mWheelFadeout;
    }
    /// <summary>
    /// Clamps into 0..1 after storing, so SetFadeoutPerc(1.5f) leaves 1 and SetFadeoutPerc(-0.2f)
    /// leaves 0.
    /// </summary>
    public void SetFadeoutPerc(float pFadeout)
    {
        mWheelFadeout = pFadeout;
        MathUtils.PutToRange(ref mWheelFadeout, 0f, 1f);
    }
    /// <summary>
    /// Human-readable summary. With duration 3000 and fadeout 0.2 it gives "Duration: 3.0s,
    /// Fadeout: 20.0% (0.6s)", where the bracketed time is 0.2 * 3000 / 1000 computed in float.
    /// </summary>
    public string Describe()
    {
        return "Duration: " + ((mWheelDuration / 1000f)).ToString("0.0") + "s, " +
            "Fadeout: " + (mWheelFadeout * 100).ToString("0.0") + "% " +
            "(" + ((mWheelFadeout * mWheelDuration / 1000)).ToString("0.0") + "s)";
    }
    /// <summary>
    /// Builds a new list holding the same elements, so adding or removing colors on the copy leaves
    /// this instance's list unchanged. The duration and fadeout are copied directly, bypassing the
    /// setter's clamp.
    /// </summary>
    public ColorFadeSettings Duplicate()
    {
        List<ColorRGBW> lColors = new List<ColorRGBW>();
        foreach (ColorRGBW lWheelColor in mWheelColors)
        {
            lColors.Add(lWheelColor);
        }

        ColorFadeSettings lSettings = new ColorFadeSettings();
        lSettings.mWheelDuration = mWheelDuration;
        lSettings.mWheelFadeout = mWheelFadeout;
        lSettings.mWheelColors = lColors;
        return lSettings;
    }
    /// <summary>
    /// Prints the raw millisecond duration, not seconds. Settings of 3000 ms, two colors and 0.2
    /// fadeout give "3000 (Colors: 2, Fadeout:20.0%)".
    /// </summary>
    public override string ToString()
    {
        return mWheelDuration + " (Colors: " + mWheelColors.Count + ", " + "Fadeout:" + ((mWheelFadeout * 100).ToString("0.0")) + "%)";
    }
    /// <summary>
    /// Writes Duration and FadeoutPerc once each, then one "Colors" element per color in list
    /// order. LoadXml relies on that element name to rebuild the list in the same order.
    /// </summary>
    public void SaveXml(XmlSaveFile pSaveFile, System.Xml.XmlElement pNode)
    {
        XmlUtils.AppendElement(pSaveFile.XmlDoc, pNode, "Duration", mWheelDuration.ToString());
        XmlUtils.AppendElement(pSaveFile.XmlDoc, pNode, "FadeoutPerc", mWheelFadeout.ToString());
        foreach (ColorRGBW lColor in mWheelColors)
        {
            XmlUtils.SaveRGBWColor(pSaveFile.XmlDoc, pNode, "Colors", lColor);
        }
    }
    /// <summary>
    /// Walks the node's children and dispatches on each child's element name; unknown names are
    /// ignored. The color list is emptied first, so reloading replaces colors instead of appending.
    /// Duration and fadeout keep their current values when their elements are absent. The method
    /// returns true whatever was found.
    /// </summary>
    public bool LoadXml(XmlLoadFile pSaveFile, System.Xml.XmlNode pColorWheelNode)
    {
        System.Xml.XmlNode lColorNode;
        ColorRGBW lRGBWColor = new ColorRGBW();
        mWheelColors.Clear();

        System.Collections.IEnumerator lEnumerator = pColorWheelNode.ChildNodes.GetEnumerator();
        try
        {
            while (lEnumerator.MoveNext())
            {
                lColorNode = (System.Xml.XmlNode)lEnumerator.Current;

                // load configuration variables
                if (lColorNode.Name == "Colors")
                {
                    // A "Colors" element that fails to parse is skipped and the loop goes on with
                    // the next child.
                    if (!XmlUtils.TryToLoadRGBWColor(lColorNode, "Colors", ref lRGBWColor))
                        continue;
                    mWheelColors.Add(lRGBWColor);
                }
                else if (lColorNode.Name == "Duration")
                {
                    // Accepts 0 up to long.MaxValue and reads from the parent node by element
                    // name.
                    XmlUtils.TryToLoadInt64(pColorWheelNode, "Duration", 0, long.MaxValue, ref mWheelDuration);
                }
                else if (lColorNode.Name == "FadeoutPerc")
                {
                    // The accepted range here is 0 up to float.MaxValue, so a loaded fadeout does
                    // not go through SetFadeoutPerc's 0..1 clamp.
                    XmlUtils.TryToLoadFloat(pColorWheelNode, "FadeoutPerc", 0, float.MaxValue, ref mWheelFadeout);
                }
            }
        }
        finally
        {
            (lEnumerator as IDisposable)?.Dispose();
        }
        return true;
    }
}
/// <summary>
/// Undoable selection of timeline clips. Both the new and the original selection are stored as
/// positions in Timeline.GetClips() together with the ShowSelection that Timeline.GetTimelineOf
/// turns back into the timeline. Execute and InvExecute therefore assume the clip list keeps the
/// same order between capture and replay.
/// </summary>
public sealed class SelectEffectsAction : IEditCommand
{
    /// <summary>
    /// Positions in the target timeline's clip list to select when executing.
    /// </summary>
    List<int> mNewSelectedIndices = new List<int>();
    /// <summary>
    /// Positions that were selected before the command, filled by RememberOrigValue or
    /// CopyOrigValue and reselected by InvExecute.
    /// </summary>
    List<int> mOrigSelectedIndices = new List<int>();
    ShowSelection mNewTimelineInfo = ShowSelection.Empty;
    ShowSelection mOrigTimelineInfo = ShowSelection.Empty;
    /// <summary>
    /// When true, executing moves the playback position to the earliest selected clip, and undoing
    /// moves it back to mOrigTime.
    /// </summary>
    bool mJumpToBegin = false;
    /// <summary>
    /// Playback position to restore on undo. Init sets it to 0, and RememberOrigValue overwrites it
    /// with the current position when something is selected.
    /// </summary>
    long mOrigTime = -1;
    /// <summary>
    /// Clip index whose effect becomes the window's HighlightEffect. A value of -1 clears the
    /// highlight.
    /// </summary>
    int mNewHighlightedEffectIndex = -1;
    int mOrigHighlightedEffectIndex = -1;

    public SelectEffectsAction() : base()
	{
	}
	public SelectEffectsAction(Effect pEffect) : base()
	{
        // A null effect yields an empty list, so Init returns at once and the command keeps an
        // empty selection.
        List<Effect> pEffects = new List<Effect>();
        if (pEffect != null)
            pEffects.Add(pEffect);
        Init(pEffects, pEffect);
    }
    public SelectEffectsAction(TimelineEvent pEvent) : base()
    {
        List<Effect> pEffects = new List<Effect>();
        if (pEvent != null)
            pEffects.Add(pEvent.Effect);
        Init(pEffects, pEvent?.Effect);
    }
    public SelectEffectsAction(TimelineEvent pEvent, bool pJumpToBegin) : base()
    {
        List<Effect> pEffects = new List<Effect>();
        if (pEvent != null)
            pEffects.Add(pEvent.Effect);
        Init(pEffects, pEvent?.Effect);
        // Set after Init because Init itself forces jumping on whenever the list is non-empty.
        mJumpToBegin = pJumpToBegin;
        pEffects.Clear();
    }
    public SelectEffectsAction(Effect pEffect, bool pJumpToBegin) : base()
    {
        List<Effect> pEffects = new List<Effect>();
        if (pEffect != null)
            pEffects.Add(pEffect);
        Init(pEffects, pEffect);
        mJumpToBegin = pJumpToBegin;
        pEffects.Clear();
    }
    /// <summary>
    /// Index-based constructors skip Init, so mJumpToBegin stays false and mOrigTime stays -1. The
    /// given index is both selected and highlighted.
    /// </summary>
    public SelectEffectsAction(ShowSelection pTimelineInfo, int pIdx) : base()
	{
        mNewTimelineInfo = pTimelineInfo;
        mNewSelectedIndices.Add(pIdx);
        mNewHighlightedEffectIndex = pIdx;
    }
    public SelectEffectsAction(ShowSelection pTimelineInfo, List<int> pIndices) : base()
	{
        mNewTimelineInfo = pTimelineInfo;
        foreach (int lIdx in pIndices)
        {
            mNewSelectedIndices.Add(lIdx);
        }
        // The first index becomes the highlighted one, for example [4, 7] highlights clip 4. An
        // empty list highlights nothing.
        mNewHighlightedEffectIndex = pIndices.Count != 0 ? pIndices[0] : -1;
    }
    public SelectEffectsAction(IList<Effect> pEffects)
	{
        Init(pEffects, pEffects.Count != 0 ? pEffects[0] : null);
    }
    public SelectEffectsAction(IList<Effect> pEffects, Effect pHighlightedEffect)
    {
        Init(pEffects, pHighlightedEffect);
    }
    /// <summary>
    /// An IAvaloniaList of TimelineEvent cannot bind to the IList&lt;Effect&gt; overload, so this
    /// call goes to the TimelineEvent version of Init.
    /// </summary>
    public SelectEffectsAction(IAvaloniaList<TimelineEvent> pEffects)
    {
        Init(pEffects, pEffects.Count != 0 ? pEffects[0] : null);
    }
    public SelectEffectsAction(IAvaloniaReadOnlyList<TimelineEvent> pEffects, TimelineEvent pHighlightedEffect)
    {
        Init(pEffects, pHighlightedEffect);
    }

    public override string TypeName
    {
        get
        {
            return "SelectEffects";
        }
    }
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Select;
        }
    }
    /// <summary>
    /// Converts effects into clip indices through each effect's ParentEvent. The timeline and its
    /// ShowSelection are overwritten on every pass, so the last effect's timeline wins and all
    /// effects are expected to sit on that one timeline.
    /// </summary>
    private void Init(IList<Effect> pEffects, Effect pHighlightedEffect)
    {
        // Returns before jumping is switched on, so an empty list leaves the command with no
        // selection and mJumpToBegin false.
        if (pEffects.Count == 0)
            return;
        Timeline lTimeline = pEffects[0].ParentEvent.Timeline;
        foreach (Effect lEffect in pEffects)
        {
            TimelineEvent lEvent = lEffect.ParentEvent;
            lTimeline = lEvent.Timeline;
            Timeline.TryGetSelection(out mNewTimelineInfo, lTimeline);
            int lIdx = lTimeline.GetClips().IndexOf(lEvent);
            // IndexOf returns -1 for an event not in this timeline's clip list, and Execute would
            // then index the clip list with -1.
            mNewSelectedIndices.Add(lIdx);
        }
        if (pHighlightedEffect != null)
        {
            // Looked up in the last timeline seen in the loop, so a highlighted effect from
            // another timeline gives -1 and clears the highlight.
            mNewHighlightedEffectIndex = lTimeline.GetClips().IndexOf(pHighlightedEffect.ParentEvent);
        }
        else
        {
            mNewHighlightedEffectIndex = -1;
        }
        mJumpToBegin = true;
        mOrigTime = 0;
    }
    /// <summary>
    /// Same as the Effect overload but works on TimelineEvent objects directly, without going
    /// through ParentEvent.
    /// </summary>
    private void Init(IAvaloniaReadOnlyList<TimelineEvent> pEffects, TimelineEvent pHighlightedEffect)
    {
        if (pEffects.Count == 0)
            return;
        Timeline? lTimeline = pEffects[0].Timeline;
        foreach (TimelineEvent lEffectObjectView in pEffects)
        {
            lTimeline = lEffectObjectView.Timeline;
            Timeline.TryGetSelection(out mNewTimelineInfo, lTimeline);
            int lIdx = lTimeline.GetClips().IndexOf(lEffectObjectView);
            mNewSelectedIndices.Add(lIdx);
        }
        if (pHighlightedEffect != null)
        {
            mNewHighlightedEffectIndex = lTimeline.GetClips().IndexOf(pHighlightedEffect);
        }
        else
        {
            mNewHighlightedEffectIndex = -1;
        }
        mJumpToBegin = true;
        mOrigTime = 0;
    }


    /// <summary>
    /// Chooses the label from the count: none gives "", a timeline that can no longer be resolved
    /// gives "Unselect effects", one index gives "Select effect" and two or more give "Select
    /// effects".
    /// </summary>
    public override string GenerateDescription(ActionContext pTargets)
    {
        if (mNewSelectedIndices.Count == 0)
            return "";

        Timeline lTimeline = Timeline.GetTimelineOf(mNewTimelineInfo);
        if (lTimeline == null)
            return "Unselect effects";

        if (mNewSelectedIndices.Count == 1)
            return "Select effect";

        if (mNewSelectedIndices.Count > 1)
            return "Select effects";

        return "";
    }

    /// <summary>
    /// Resets both selections and the highlight indices. mOrigTime is left as it is.
    /// </summary>
    public override void Clear()
    {
        mNewTimelineInfo.Reset();
        mOrigTimelineInfo.Reset();
        mNewSelectedIndices.Clear();
        mOrigSelectedIndices.Clear();
        mJumpToBegin = false;
        mOrigHighlightedEffectIndex = -1;
        mNewHighlightedEffectIndex = -1;
    }
    /// <summary>
    /// Index lists are copied element by element so the copy owns separate lists. mOrigTime is not
    /// copied, so a clone starts with the field's initial -1.
    /// </summary>
    public override void Copy(IEditCommand pOriginal)
    {
        Clear();
        SelectEffectsAction lOriginal = (SelectEffectsAction)pOriginal;
        mNewTimelineInfo = lOriginal.mNewTimelineInfo;
        mOrigTimelineInfo = lOriginal.mOrigTimelineInfo;
        foreach (int lIdx in lOriginal.mNewSelectedIndices)
            mNewSelectedIndices.Add(lIdx);
        foreach (int lIdx in lOriginal.mOrigSelectedIndices)
            mOrigSelectedIndices.Add(lIdx);
        mJumpToBegin = lOriginal.mJumpToBegin;
        mOrigHighlightedEffectIndex = lOriginal.mOrigHighlightedEffectIndex;
        mNewHighlightedEffectIndex = lOriginal.mNewHighlightedEffectIndex;
    }
    public override IEditCommand Clone()
    {
        SelectEffectsAction lAction = new SelectEffectsAction();
        lAction.Copy(this);
        return lAction;
    }
    /// <summary>
    /// Uses MainWindow when it is set and otherwise NewMainWindow; with neither, nothing happens.
    /// If the stored ShowSelection no longer resolves to a timeline, everything is unselected.
    /// Otherwise the indexed clips become the only selection, the sound-editing services are
    /// pointed at that timeline, and the views are refreshed.
    /// </summary>
    public override void Execute(ActionContext pTargets)
    {
        var mainWindow = pTargets.MainWindow;
        var timeline = Timeline.GetTimelineOf(mNewTimelineInfo);
        if (mainWindow != null)
        {
            LSS.GUI.WindowContext lMainContext = pTargets.LastOpenedWindow.WindowContext;
            pTargets.HighlightedScene = null;

            // No timeline means an "unselect" command. The selection is cleared and the shows,
            // timeline and preview views are redrawn.
            if (timeline == null)
            {
                lMainContext.HighlightEffect = null;
                mainWindow.MainWindowModel.UnselectAllEvents();
                mainWindow.ShowsUC?.UpdateControls();
                mainWindow.MainWindowModel.ActiveTimelineUC?.Redraw();
                mainWindow.PreviewUC?.UpdateControls();
                mainWindow.RedrawPreviews();
            }
            else
            {
                // The highlight is cleared up front and only set again after the selection has
                // been applied below.
                if (mNewHighlightedEffectIndex == -1)
                    lMainContext.HighlightEffect = null;

                // Starts at long.MaxValue so the first clip's time always replaces it. Clips at
                // times 500, 200 and 900 leave 200.
                long lMinEffectTime = long.MaxValue;
                SceneEffect? lScene = null;
                List<TimelineEvent> lEvents = new List<TimelineEvent>();
                foreach (int lIdx in mNewSelectedIndices)
                {
                    TimelineEvent lEvent = timeline.GetClips()[lIdx];
                    Effect lEffect = lEvent.Effect;
                    if (lEffect.ParentEvent.Time < lMinEffectTime)
                        lMinEffectTime = lEffect.ParentEvent.Time;
                    lEvents.Add(lEvent);
                    // Exact type match, so only a plain SceneEffect counts, not a derived type. If
                    // several are selected, the last one in index order supplies the highlighted
                    // scene.
                    if (lEffect.GetType() == typeof(SceneEffect))
                        lScene = (SceneEffect)lEffect;
                }
                // Replaces the whole selection with these events.
                mainWindow.MainWindowModel.SelectOnly(lEvents);

                // The edit-sound selection is reset to exactly the target timeline.
                pTargets.RenderingContext.GetEditSoundServices().ClearSelections();
                pTargets.RenderingContext.GetEditSoundServices().AddSelectedTimeline(timeline);
                if (mJumpToBegin == true)
                {
                    // The jump goes to the earliest selected clip's time in both the sound
                    // services and the timeline state, after the visible range is reset to start
                    // at 0.
                    pTargets.RenderingContext.GetEditSoundServices().SetPosition(lMinEffectTime);
                    timeline.SetRangeStart(0);
                    timeline.GetState().Position = lMinEffectTime;
                }
                if (mNewHighlightedEffectIndex != -1)
                    lMainContext.HighlightEffect = timeline.GetClips()[mNewHighlightedEffectIndex].Effect;
                lEvents.Clear();
                if (lScene != null)
                {
                    SceneItem? lSceneC = lScene.Scene;
                    if (lSceneC != null)
                        pTargets.HighlightedScene = lSceneC;
                }

                pTargets.LastOpenedWindow.ShowsUC?.UpdateControls();
                TimelineUC? lUC = pTargets.GetTimelineUC(timeline);
                if (lUC != null)
                {
                    if (mJumpToBegin == true)
                    {
                        // Scrollbar and player controls are only realigned when the position
                        // actually moved.
                        lUC.UpdateScrollbarByEffects();
                        lUC.UpdatePlayerControls();
                    }
                    // The timeline's player is stopped and the timeline redrawn on every execute,
                    // jump or not.
                    lUC.StopPlayer();
                    lUC.Redraw();
                }
                mainWindow.RedrawPreviews();
            }
        }
        else if (pTargets.NewMainWindow is { } newMainWindow)
        {
            var mainView = pTargets.NewMainWindow;
            var lMainContext = newMainWindow.WindowContext;
            pTargets.HighlightedScene = null;

            var lTimeline = Timeline.GetTimelineOf(mNewTimelineInfo);
            if (lTimeline == null)
            {
                lMainContext.HighlightEffect = null;
                mainView.MainWindowModel.UnselectAllEvents();
                mainView.ShowsUC?.UpdateControls();
                mainView.PreviewUC?.UpdateControls();
                mainView.RedrawPreviews();
            }
            else
            {
                if (mNewHighlightedEffectIndex == -1)
                    lMainContext.HighlightEffect = null;

                long lMinEffectTime = long.MaxValue;
                SceneEffect? lScene = null;
                List<TimelineEvent> lEvents = new List<TimelineEvent>();
                foreach (int lIdx in mNewSelectedIndices)
                {
                    TimelineEvent lEvent = lTimeline.GetClips()[lIdx];
                    Effect lEffect = lEvent.Effect;
                    if (lEffect.ParentEvent.Time < lMinEffectTime)
                        lMinEffectTime = lEffect.ParentEvent.Time;
                    lEvents.Add(lEvent);
                    if (lEffect.GetType() == typeof(SceneEffect))
                        lScene = (SceneEffect)lEffect;
                }
                mainView.MainWindowModel.SelectOnly(lEvents);

                pTargets.RenderingContext.GetEditSoundServices().ClearSelections();
                pTargets.RenderingContext.GetEditSoundServices().AddSelectedTimeline(lTimeline);
                if (mJumpToBegin == true)
                {
                    pTargets.RenderingContext.GetEditSoundServices().SetPosition(lMinEffectTime);
                    lTimeline.SetRangeStart(0);
                    lTimeline.GetState().Position = lMinEffectTime;
                }
                if (mNewHighlightedEffectIndex != -1)
                    lMainContext.HighlightEffect = lTimeline.GetClips()[mNewHighlightedEffectIndex].Effect;
                lEvents.Clear();
                if (lScene != null)
                {
                    SceneItem? lSceneC = lScene.Scene;
                    if (lSceneC != null)
                        pTargets.HighlightedScene = lSceneC;
                }

                mainView.ShowsUC?.UpdateControls();
                if (pTargets.GetTimelineUC2(lTimeline) is { } timelineUC)
                {
                    if (mJumpToBegin == true)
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
    }
    /// <summary>
    /// Reverses Execute using the captured selection. The timeline is resolved from
    /// mOrigTimelineInfo, the mOrig indices are reselected, and the position returns to mOrigTime
    /// instead of to a clip's time.
    /// </summary>
    public override void InvExecute(ActionContext pTargets)
    {
        var mainWindow = pTargets.MainWindow;
        var timeline = Timeline.GetTimelineOf(mOrigTimelineInfo);
        if (mainWindow != null)
        {
            LSS.GUI.WindowContext lMainContext = pTargets.LastOpenedWindow.WindowContext;
            pTargets.HighlightedScene = null;

            if (timeline == null)
            {
                lMainContext.HighlightEffect = null;
                mainWindow.MainWindowModel.UnselectAllEvents();
                mainWindow.ShowsUC?.UpdateControls();
                mainWindow.MainWindowModel.ActiveTimelineUC?.Redraw();
                mainWindow.PreviewUC?.UpdateControls();
                mainWindow.RedrawPreviews();
            }
            else
            {
                if (mOrigHighlightedEffectIndex == -1)
                    lMainContext.HighlightEffect = null;

                SceneEffect? lScene = null;
                List<TimelineEvent> lEvents = new List<TimelineEvent>();
                foreach (int lIdx in mOrigSelectedIndices)
                {
                    TimelineEvent lEvent = timeline.GetClips()[lIdx];
                    Effect lEffect = lEvent.Effect;
                    lEvents.Add(lEvent);
                    if (lEffect.GetType() == typeof(SceneEffect))
                        lScene = (SceneEffect)lEffect;
                }
                // Clears everything first and then adds the original events, which gives the same
                // end state as the SelectOnly call used in Execute.
                mainWindow.MainWindowModel.UnselectAllEvents();

                mainWindow.MainWindowModel.Select(lEvents);

                pTargets.RenderingContext.GetEditSoundServices().ClearSelections();
                pTargets.RenderingContext.GetEditSoundServices().AddSelectedTimeline(timeline);
                if (mJumpToBegin == true)
                {
                    // Uses the jump flag of the forward action, so undo moves the position only if
                    // Execute moved it.
                    pTargets.RenderingContext.GetEditSoundServices().SetPosition(mOrigTime);
                    timeline.SetRangeStart(0);
                    timeline.GetState().Position = mOrigTime;
                }
                if (mOrigHighlightedEffectIndex != -1)
                    lMainContext.HighlightEffect = timeline.GetClips()[mOrigHighlightedEffectIndex].Effect;
                lEvents.Clear();
                if (lScene != null)
                {
                    SceneItem? lSceneC = lScene.Scene;
                    if (lSceneC != null)
                        pTargets.HighlightedScene = lSceneC;
                }

                pTargets.LastOpenedWindow.ShowsUC?.UpdateControls();
                TimelineUC? lUC = pTargets.GetTimelineUC(timeline);
                if (lUC != null)
                {
                    if (mJumpToBegin == true)
                    {
                        lUC.UpdateScrollbarByEffects();
                        lUC.UpdatePlayerControls();
                    }
                    lUC.StopPlayer();
                    lUC.Redraw();
                }
                mainWindow.RedrawPreviews();
            }
        }
        else if (pTargets.NewMainWindow is { } newMainWindow)
        {
            var mainView = newMainWindow;
            var windowContext = mainView.WindowContext;
            pTargets.HighlightedScene = null;

            var lTimeline = Timeline.GetTimelineOf(mOrigTimelineInfo);
            if (lTimeline == null)
            {
                windowContext.HighlightEffect = null;
                mainView.MainWindowModel.UnselectAllEvents();
                mainView.ShowsUC?.UpdateControls();
                mainView.PreviewUC?.UpdateControls();
                mainView.RedrawPreviews();
            }
            else
            {
                if (mOrigHighlightedEffectIndex == -1)
                    windowContext.HighlightEffect = null;

                SceneEffect? lScene = null;
                List<TimelineEvent> lEvents = new List<TimelineEvent>();
                foreach (int lIdx in mOrigSelectedIndices)
                {
                    TimelineEvent lEvent = lTimeline.GetClips()[lIdx];
                    Effect lEffect = lEvent.Effect;
                    lEvents.Add(lEvent);
                    if (lEffect.GetType() == typeof(SceneEffect))
                        lScene = (SceneEffect)lEffect;
                }
                mainView.MainWindowModel.UnselectAllEvents();

                mainView.MainWindowModel.Select(lEvents);

                pTargets.RenderingContext.GetEditSoundServices().ClearSelections();
                pTargets.RenderingContext.GetEditSoundServices().AddSelectedTimeline(lTimeline);
                if (mJumpToBegin == true)
                {
                    pTargets.RenderingContext.GetEditSoundServices().SetPosition(mOrigTime);
                    lTimeline.SetRangeStart(0);
                    lTimeline.GetState().Position = mOrigTime;
                }
                if (mOrigHighlightedEffectIndex != -1)
                    windowContext.HighlightEffect = lTimeline.GetClips()[mOrigHighlightedEffectIndex].Effect;
                lEvents.Clear();
                if (lScene != null)
                {
                    SceneItem? lSceneC = lScene.Scene;
                    if (lSceneC != null)
                        pTargets.HighlightedScene = lSceneC;
                }

                mainView.ShowsUC?.UpdateControls();
                var lUC = pTargets.GetTimelineUC2(lTimeline);
                if (lUC != null)
                {
                    if (mJumpToBegin == true)
                    {
                        lUC.UpdateScrollbarByEffects();
                        lUC.UpdatePlayerControls();
                    }
                    lUC.StopPlayer();
                    lUC.Redraw();
                }
                mainView.RedrawPreviews();
            }
        }
    }

    /// <summary>
    /// Snapshots the current selection before Execute runs. With nothing selected it returns early,
    /// so the original fields keep whatever they held, including mOrigTime. The timeline comes from
    /// the first selected event, and every selected event is looked up in it.
    /// </summary>
    public override void RememberOrigValue(ActionContext pTargets)
    {
        Timeline? lTimeline;
        if (pTargets.MainWindow != null)
        {
            LSS.GUI.WindowContext lMainContext = pTargets.MainWindow.WindowContext;
            var selectedEvents = pTargets.MainWindow.MainWindowModel.SelectedEvents;
            if (selectedEvents.Count == 0)
                return;
            mOrigSelectedIndices.Clear();
            var ev = selectedEvents[0];
            lTimeline = ev?.Timeline;
            Timeline.TryGetSelection(out mOrigTimelineInfo, lTimeline);
            // The current playback position becomes the one undo returns to, replacing the 0 that
            // Init put there.
            mOrigTime = pTargets.RenderingContext.GetEditSoundServices().GetPosition();
            foreach (TimelineEvent lEvent in selectedEvents)
            {
                // An event from another timeline gives -1 here.
                int lIdx = lTimeline.GetClips().IndexOf(lEvent);
                mOrigSelectedIndices.Add(lIdx);
            }
            Effect? lHightlightedEffect = lMainContext.HighlightEffect;
            // The highlight is recorded only when the effect still has a parent event. Otherwise
            // undo clears the highlight.
            if ((lHightlightedEffect != null) && (lHightlightedEffect.ParentEvent != null))
            {
                mOrigHighlightedEffectIndex = lTimeline.GetClips().IndexOf(lHightlightedEffect.ParentEvent);
            }
            else
            {
                mOrigHighlightedEffectIndex = -1;
            }
        }
        else if (pTargets.NewMainWindow is { } newMainWindow)
        {
            var mainView = newMainWindow;
            var mainContext = mainView.WindowContext;
            var mainViewModel = mainView.MainWindowModel;
            IAvaloniaReadOnlyList<TimelineEvent> selectedEvents2 = mainViewModel.SelectedEvents;
            if (selectedEvents2.Count == 0)
                return;
            mOrigSelectedIndices.Clear();
            var ev2 = selectedEvents2[0];
            lTimeline = ev2?.Timeline;
            Timeline.TryGetSelection(out mOrigTimelineInfo, lTimeline);
            mOrigTime = pTargets.RenderingContext.GetEditSoundServices().GetPosition();
            foreach (TimelineEvent lEvent in selectedEvents2)
            {
                int lIdx = lTimeline.GetClips().IndexOf(lEvent);
                mOrigSelectedIndices.Add(lIdx);
            }
            // Pattern match equivalent to the null and ParentEvent test in the MainWindow branch
            // above. Anything that is not an Effect with a parent event records -1.
            object lHArgs = mainContext.HighlightEffect;
            switch (lHArgs)
            {
                case Effect lHightlightedEffect2 when (lHightlightedEffect2.ParentEvent != null):
                    mOrigHighlightedEffectIndex = lTimeline.GetClips().IndexOf(lHightlightedEffect2.ParentEvent);
                    break;
                default:
                    mOrigHighlightedEffectIndex = -1;
                    break;
            }
        }
    }
    /// <summary>
    /// Any two SelectEffectsAction instances match, since only the runtime type is compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand pOriginal)
    {
        return pOriginal.GetType() == GetType();
    }

    /// <summary>
    /// Takes over another selection action's "before" state: its timeline, indices and highlight,
    /// but not its mOrigTime. It always reports success.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand pOriginal)
    {
        SelectEffectsAction lOriginal = (SelectEffectsAction)pOriginal;
        mOrigTimelineInfo = lOriginal.mOrigTimelineInfo;
        mOrigSelectedIndices.Clear();
        foreach (int lIdx in lOriginal.mOrigSelectedIndices)
            mOrigSelectedIndices.Add(lIdx);
        mOrigHighlightedEffectIndex = lOriginal.mOrigHighlightedEffectIndex;
        return true;
    }
}
/// <summary>
/// Edit command that collapses one library group in the UI by clearing its IsExpandedControl flag.
/// </summary>
public sealed class HideLibGroupAction : IEditCommand
{
    /// <summary>
    /// Index into AnimationLibrary2.Groups. It must be set to a valid group through the int
    /// constructor or Copy before Execute, because -1 is used directly as an index.
    /// </summary>
    int mHiddenGroup = -1;
    public HideLibGroupAction()
	{
	}
	public HideLibGroupAction(int pGroup)
	{
		mHiddenGroup = pGroup;
	}
    public override string TypeName
    {
        get
        {
            return "HideLibGroup";
        }
    }
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.EditLibrary;
        }
    }

    public override void Clear()
    {
        mHiddenGroup = -1;
    }
    /// <summary>
    /// Only the group index is carried over, so a clone collapses the same group.
    /// </summary>
    public override void Copy(IEditCommand pOriginal)
    {
        Clear();
        HideLibGroupAction lOriginal = (HideLibGroupAction)pOriginal;
        mHiddenGroup = lOriginal.mHiddenGroup;
    }
    public override IEditCommand Clone()
    {
        HideLibGroupAction lAction = new HideLibGroupAction();
        lAction.Copy(this);
        return lAction;
    }
    /// <summary>
    /// Collapses the group and then refreshes the new shell's active view if that shell exists,
    /// otherwise the last opened window's controls.
    /// </summary>
    public override void Execute(ActionContext pTargets)
    {
        AnimationLibrary2 lLib = pTargets.Library;
        lLib.Groups[mHiddenGroup].IsExpandedControl = false;
        if (pTargets.NewShellWindow is { } newShellWindow)
        {
            newShellWindow.ActiveView?.Refresh();
        }
        else
        {
            var win = pTargets.LastOpenedWindow;
            win?.UpdateControls();
        }
    }
}
