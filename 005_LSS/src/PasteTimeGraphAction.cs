/*
 * Replaces the time graph of the clip found through a ShowLocator with a pasted graph, and undoes
 * that by putting back a snapshot of the graph that was there before. RememberOrigValue takes that
 * snapshot and must run before InvExecute can restore it. After either replacement the timeline
 * view and previews are refreshed. The new main window is preferred, with the old one as a
 * fallback.
 */
global using GraphPasteAction = PasteTimeGraphAction;
using System;

/// <summary>
/// Action class for replacement of the time graph during the mix operation
/// </summary>
public sealed partial class PasteTimeGraphAction : IEditCommand
{
    private ShowLocator locator;

    /// <summary>
    /// The time graph which is pasted during the mix operation
    /// </summary>
    private TimeGraphChannel pastedGraph;

    /// <summary>
    /// Represents previous time graph of certain strip when we redo the mix operation
    /// </summary>
    private TimeGraphChannel previousGraph;

    public PasteTimeGraphAction()
    {
    }

    /// <summary>
    /// The graph is cloned so that later changes to the caller's graph do not alter what this
    /// command pastes.
    /// </summary>
    public PasteTimeGraphAction(ShowLocator render, TimeGraphChannel timeG)
    {
        locator = render;
        pastedGraph = timeG.Clone();
    }

    public override string TypeName
    {
        get
        {
            return "PasteTimeGraphCommand";
        }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    #region Overrides
    /// <inheritdoc/>
    public override string GenerateDescription(ActionContext context)
    {
        return "Paste time graph";
    }

    public override void Clear()
    {
        pastedGraph = null;
        previousGraph = null;
        locator.Invalidate();
    }

    /// <summary>
    /// Both graphs are cloned, while the locator is shared by reference. previousGraph may be null
    /// when no snapshot has been taken yet.
    /// </summary>
    public override void Copy(IEditCommand _othr)
    {
        Clear();

        PasteTimeGraphAction other = (PasteTimeGraphAction)_othr;

        pastedGraph = other.pastedGraph.Clone();

        previousGraph = (other.previousGraph != null) ? other.previousGraph.Clone() : null;


        locator = other.locator;
    }

    public override IEditCommand Clone()
    {
        PasteTimeGraphAction copy = new PasteTimeGraphAction();
        copy.Copy(this);

        return copy;
    }

    /// <summary>
    /// Stores a clone rather than the graph object itself, because Execute later calls ReplaceWith
    /// on that same object.
    /// </summary>
    public override void RememberOrigValue(ActionContext namespace_Rendering_Context)
    {
        var res = Timeline.GetEffectOfClip(locator);

        previousGraph = res.Clone();
    }

    public override void Execute(ActionContext namespace_Rendering_Context)
    {
        var res = Timeline.GetEffectOfClip(locator);

        res.ReplaceWith(pastedGraph);

        // When the new main window is open, its timeline is redrawn and its preview time is reset
        // to the playback position. The method then returns, so the old window is not touched.
        if (namespace_Rendering_Context.NewMainWindow != null)
        {
            var nmw = namespace_Rendering_Context.NewMainWindow;

            var timelineUC = nmw.MainWindowModel.ActiveTimelineUC2;

            if (timelineUC != null)
            {
                timelineUC.Redraw();
            }

            nmw.MainWindowModel.PreviewTime = namespace_Rendering_Context.RenderingContext.GetPlayback().GetTimePosition();

            return;  
        }

        // Fallback for the old main window: redraw its active timeline if there is one, then its
        // previews.
        var mw = namespace_Rendering_Context.MainOpenedWindow;

        if (mw.MainWindowModel.ActiveTimelineUC != null)
        {
            mw.MainWindowModel.ActiveTimelineUC.Redraw();
        }

        mw.RedrawPreviews();
    }

    public override void InvExecute(ActionContext namespace_Rendering_Context)
    {
        // Mirrors Execute, but uses the snapshot from RememberOrigValue in place of the pasted
        // graph.
        var res = Timeline.GetEffectOfClip(locator);

        res.ReplaceWith(previousGraph);

        if (namespace_Rendering_Context.NewMainWindow != null)
        {
            var nmw = namespace_Rendering_Context.NewMainWindow;

            var timelineUC = nmw.MainWindowModel.ActiveTimelineUC2;

            if (timelineUC != null)
            {
                timelineUC.Redraw();
            }

            nmw.MainWindowModel.PreviewTime = namespace_Rendering_Context.RenderingContext.GetPlayback().GetTimePosition();

            return;
        }

        var mw = namespace_Rendering_Context.MainOpenedWindow;

        if (mw.MainWindowModel.ActiveTimelineUC != null)
        {
            mw.MainWindowModel.ActiveTimelineUC.Redraw();
        }

        mw.RedrawPreviews();
    }
    #endregion
}
