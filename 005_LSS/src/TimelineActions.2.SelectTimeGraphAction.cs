using System;
using System.Runtime.InteropServices;
using System.Xml;
using ReactiveUI;
using FenbeRa.Xml;

public sealed class SelectTimeGraphAction : CommandBase2
{
    protected ChannelSlot selectedGraphRef;
    protected ChannelSlot previousGraphRef;

    protected string filterText;

    public override string TypeName
    { get { return "SelectTimeGraph"; } }


    public override ActionKind ActionType
    { get { return ActionKind.Select; } }

    public override string GenerateDescription(MainViewModel aeDatabase)
    {
        var graph = Timeline.GetGraph(selectedGraphRef);
        string des = "Select " + graph.Name;

        // Index -1 marks a cleared selection.
        if (selectedGraphRef.Index == -1) return "Unselect time graph";
        if (des == "") return "Select time graph";
        return des;
    }

    public override void Clear()
    {
        selectedGraphRef.Release();
        previousGraphRef.Release();
        filterText = "";
    }

    public override void Copy(CommandBase2 aeAction)
    {
        Clear();
        SelectTimeGraphAction sa = (SelectTimeGraphAction)aeAction;
        selectedGraphRef = sa.selectedGraphRef;
        previousGraphRef = sa.previousGraphRef;
        filterText = sa.filterText;
    }

    public override CommandBase2 Clone()
    {
        SelectTimeGraphAction ret = new SelectTimeGraphAction();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(selectedGraphRef);
        // The timeline comes through the effect's parent event, so it is null when that event has
        // no line.
        Timeline tl = graph.Effect.ParentEvent.Timeline;
        // The selection is stored on the graph's own effect, not in the action.
        graph.Effect.SelectedGraph = graph;
        var mainView = aeDatabase.NewMainWindow;
        if (mainView != null)
        {
            var timelineView = aeDatabase.GetNewDesignTimeline(tl);
            if (timelineView != null)
            {
                if (timelineView.GraphWindow.IsOpened)
                    timelineView.GraphWindow.UpdateControls();
                timelineView.Redraw();
            }

            //update time visualisation
            mainView.MainWindowModel.PreviewTime = aeDatabase.RenderingContext.GetClock().GetTime();
        }
        else
        {
            var timeline = aeDatabase.GetMainWindowTimeline(tl);

            if (timeline != null)
            {
                if (timeline.GraphWindow.IsOpened)
                    timeline.GraphWindow.UpdateControls();
                timeline.Redraw();
            }

            var wnd = aeDatabase.MainOpenedWindow;
            if (wnd != null)
                wnd.RedrawPreviews();
        }

    }

    public override void InvExecute(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(previousGraphRef);
        Timeline tl = graph.Effect.ParentEvent.Timeline;
        graph.Effect.SelectedGraph = graph;
        
        var mainView = aeDatabase.NewMainWindow;
        if (mainView != null)
        {
            var timelineView = aeDatabase.GetNewDesignTimeline(tl);
            if (timelineView != null)
            {
                if (timelineView.GraphWindow.IsOpened)
                    timelineView.GraphWindow.UpdateControls();
                timelineView.Redraw();
            }
            
            //update time visualisation
            mainView.MainWindowModel.PreviewTime = aeDatabase.RenderingContext.GetClock().GetTime();
        }
        else
        {
            var timeline = aeDatabase.GetMainWindowTimeline(tl);

            if (timeline != null)
            {
                if (timeline.GraphWindow.IsOpened)
                    timeline.GraphWindow.UpdateControls();
                timeline.Redraw();
            }

            var wnd = aeDatabase.MainOpenedWindow;
            if (wnd != null)
                wnd.RedrawPreviews();
        }
    }

    public override void RememberOrigValue(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(selectedGraphRef);
        EffectBase eff = graph.Effect;
        previousGraphRef = selectedGraphRef;
        // The previous reference keeps the selected reference's other fields but takes the index
        // of the graph currently selected on the same effect, so undo reselects it.
        previousGraphRef.Index = eff.IndexOfGraph(eff.SelectedGraph);
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        // Any two time graph selection actions match, whatever graph they name.
        return (action.GetType() == this.GetType());
    }
}
