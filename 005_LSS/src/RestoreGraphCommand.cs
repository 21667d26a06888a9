/*
 * Undoable selection command that makes one graph the selected graph of its effect, also reachable
 * under the SelectTimeGraphAction alias. RememberOrigValue has to run before InvExecute: it builds
 * originalGraph from sourceGraph with the position replaced by the index of the graph selected at
 * that moment, and InvExecute selects through that locator. Both directions then refresh either
 * the new-design timeline control, returning early, or the old control followed by the main window
 * previews.
 */
global using SelectTimeGraphAction = RestoreGraphCommand;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

public sealed class RestoreGraphCommand : IEditCommand
{
    protected ShowLocator sourceGraph;

    protected ShowLocator originalGraph;

    protected string selectionLabel;

    public RestoreGraphCommand()
    {
    }

    public RestoreGraphCommand(ShowLocator graph)
    {
        sourceGraph = graph;
    }

    public override string TypeName => "SelectTimeGraph";

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext ctx)
    {
        TimeGraphChannel graph = Timeline.GetEffectOfClip(sourceGraph);
        string caption = "Select " + graph.Name;
        // A source position of -1 gives the unselect text; otherwise the caption is "Select "
        // followed by the graph's name.
        if (sourceGraph.position == -1)
        {
            return "Unselect time graph";
        }
        else
        {
            if (caption != "")
                return caption;
            else
                return "Select time graph";
        }
    }

    public override void Clear()
    {
        sourceGraph.Invalidate();
        originalGraph.Invalidate();
        selectionLabel = "";
    }

    public override void Copy(IEditCommand other)
    {
        Clear();
        RestoreGraphCommand tc = (RestoreGraphCommand)other;
        sourceGraph = tc.sourceGraph;
        originalGraph = tc.originalGraph;
        selectionLabel = tc.selectionLabel;
    }

    public override IEditCommand Clone()
    {
        RestoreGraphCommand result = new RestoreGraphCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        TimeGraphChannel graph = Timeline.GetEffectOfClip(sourceGraph);
        TimelineEvent ev = graph.Effect.ParentEvent;
        Timeline tmln = ev.Timeline;
        // Selection is stored on the effect itself, so the view code below only has to refresh and
        // redraw.
        graph.Effect.SelectedGraph = graph;
        MainView newMainWindow = ctx.NewMainWindow;
        if (newMainWindow != null)
        {
            TimelineUC2 tmlnUC = ctx.GetTimelineControl2(tmln);
            if (tmlnUC != null)
            {
                // The graph window's controls are refreshed only while it is open; the timeline is
                // redrawn either way.
                if (tmlnUC.GraphWindow.IsOpened)
                {
                    tmlnUC.GraphWindow.UpdateControls();
                }
                tmlnUC.Redraw();
            }
            newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
            return;
        }
        TimelineUC tmlnOldUC = ctx.GetMainTimelineControl(tmln);
        if (tmlnOldUC != null)
        {
            if (tmlnOldUC.GraphWindow.IsOpened)
            {
                tmlnOldUC.GraphWindow.UpdateControls();
            }
            tmlnOldUC.Redraw();
        }
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw != null)
            mw.RedrawPreviews();
    }

    public override void InvExecute(ActionContext ctx)
    {
        // Resolves the locator filled by RememberOrigValue, so undo selects the graph that was
        // selected before Execute.
        TimeGraphChannel graph = Timeline.GetEffectOfClip(originalGraph);
        TimelineEvent ev = graph.Effect.ParentEvent;
        Timeline tmln = ev.Timeline;
        graph.Effect.SelectedGraph = graph;
        MainView newMainWindow = ctx.NewMainWindow;
        if (newMainWindow != null)
        {
            TimelineUC2 tmlnUC = ctx.GetTimelineControl2(tmln);
            if (tmlnUC != null)
            {
                if (tmlnUC.GraphWindow.IsOpened)
                {
                    tmlnUC.GraphWindow.UpdateControls();
                }
                tmlnUC.Redraw();
            }
            newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
            return;
        }
        TimelineUC tmlnOldUC = ctx.GetMainTimelineControl(tmln);
        if (tmlnOldUC != null)
        {
            if (tmlnOldUC.GraphWindow.IsOpened)
            {
                tmlnOldUC.GraphWindow.UpdateControls();
            }
            tmlnOldUC.Redraw();
        }
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw != null)
        {
            mw.RedrawPreviews();
        }
    }

    public override void RememberOrigValue(ActionContext ctx)
    {
        TimeGraphChannel graph = Timeline.GetEffectOfClip(sourceGraph);
        Effect tmGrph = graph.Effect;
        originalGraph = sourceGraph;
        // Records the selected graph as its IndexOfGraph result, so undo reselects by index within
        // the same effect rather than by object.
        originalGraph.position = tmGrph.IndexOfGraph(tmGrph.SelectedGraph);
    }

    public override bool CompareProperty(IEditCommand otherCommand)
    {
        // Matches any other command of the same runtime type, without comparing their locators or
        // labels.
        return otherCommand.GetType() == GetType();
    }
}
