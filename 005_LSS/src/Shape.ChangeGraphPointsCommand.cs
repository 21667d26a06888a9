using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed class ChangeGraphPointsCommand : CommandBase2
{
    private ChannelSlot slot = ChannelSlot.Empty;

    private TimeGraph newGraph = new TimeGraph();

    private TimeGraph origGraph = new TimeGraph();

    private string description = "";

    public ChangeGraphPointsCommand()
    {
    }

    public ChangeGraphPointsCommand(string a)
    {
        description = a;
    }

    public ChangeGraphPointsCommand(ChannelSlot a, TimeGraph b)
    {
        slot = a;
        newGraph.CopyFrom(b);
    }

    public ChangeGraphPointsCommand(ChannelSlot a, TimeGraph b, string c)
    {
        slot = a;
        newGraph.CopyFrom(b);
        description = c;
    }

    public override string TypeName => "Change graph points";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        slot.Release();
        newGraph.ClearAll();
        origGraph.ClearAll();
    }

    public override void Copy(CommandBase2 a)
    {
        Clear();
        ChangeGraphPointsCommand changeGraphPoints = (ChangeGraphPointsCommand)a;
        slot = changeGraphPoints.slot;
        newGraph.CopyFrom(changeGraphPoints.newGraph);
        origGraph.CopyFrom(changeGraphPoints.origGraph);
        description = changeGraphPoints.description;
    }

    public override CommandBase2 Clone()
    {
        ChangeGraphPointsCommand changeGraphPoints = new ChangeGraphPointsCommand();
        changeGraphPoints.Copy(this);
        return changeGraphPoints;
    }

    public override void Execute(MainViewModel a)
    {
        TimeGraphEffect timelineClip = Timeline.izm(slot);
        TimeGraph lspTimeGraphDesc = timelineClip.GetGraph();
        if (description == "")
        {
            description = "Change time graph " + lspTimeGraphDesc.Title;
        }

        lspTimeGraphDesc.AfterCopy(newGraph);
        LSS.GUI.NewDesign.MainWindow.MainView newMainWindow = a.NewMainWindow;
        if (newMainWindow != null)
        {
            Timeline timeline = timelineClip.Effect.ParentEvent.Timeline;
            LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUc2 = a.GetNewDesignTimeline(timeline);
            if (timelineUc2 != null)
            {
                if (timelineUc2.GraphWindow.IsOpened)
                {
                    timelineUc2.GraphWindow.UpdateControls();
                    timelineUc2.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                timelineUc2.Redraw();
            }

            newMainWindow.MainWindowModel.PreviewTime = a.RenderingContext.guv().mwh();
        }
        else
        {
            LSS.GUI.MainWindow.MainWindow mainOpenedWindow = a.MainOpenedWindow;
            if (mainOpenedWindow != null && mainOpenedWindow.MainWindowModel.ActiveTimelineUC != null)
            {
                LSS.GUI.MainWindow.TimelineGraphUC timelineGraph2 = mainOpenedWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                if (timelineGraph2 != null && timelineGraph2.IsOpened)
                {
                    timelineGraph2.UpdateControls();
                    timelineGraph2.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }
                mainOpenedWindow.MainWindowModel.ActiveTimelineUC.Redraw();
                mainOpenedWindow.RedrawPreviews();
            }
        }
    }

    public override void InvExecute(MainViewModel a)
    {
        TimeGraphEffect timelineClip = Timeline.izm(slot);
        TimeGraph lspTimeGraphDesc = timelineClip.GetGraph();
        lspTimeGraphDesc.AfterCopy(origGraph);
        LSS.GUI.NewDesign.MainWindow.MainView newMainWindow = a.NewMainWindow;
        if (newMainWindow != null)
        {
            Timeline timeline = timelineClip.Effect.ParentEvent.Timeline;
            LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUc2 = a.GetNewDesignTimeline(timeline);
            if (timelineUc2 != null)
            {
                if (timelineUc2.GraphWindow.IsOpened)
                {
                    timelineUc2.GraphWindow.UpdateControls();
                    timelineUc2.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                timelineUc2.Redraw();
            }

            newMainWindow.MainWindowModel.PreviewTime = a.RenderingContext.guv().mwh();
        }
        else
        {
            LSS.GUI.MainWindow.MainWindow mainOpenedWindow = a.MainOpenedWindow;
            if (mainOpenedWindow != null && mainOpenedWindow.MainWindowModel.ActiveTimelineUC != null)
            {
                LSS.GUI.MainWindow.TimelineGraphUC timelineGraph2 = mainOpenedWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                if (timelineGraph2 != null && timelineGraph2.IsOpened)
                {
                    timelineGraph2.UpdateControls();
                    timelineGraph2.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }
                mainOpenedWindow.MainWindowModel.ActiveTimelineUC.Redraw();
                mainOpenedWindow.RedrawPreviews();
            }
        }
    }

    public override void RememberOrigValue(MainViewModel a)
    {
        TimeGraphEffect timelineClip = Timeline.izm(slot);
        TimeGraph lspTimeGraphDesc = timelineClip.GetGraph();
        origGraph.CopyFrom(lspTimeGraphDesc);
    }

    public override bool CopyOrigValue(CommandBase2 a)
    {
        if (!CompareProperty(a))
            return false;

        ChangeGraphPointsCommand changeGraphPoints = (ChangeGraphPointsCommand)a;
        origGraph.CopyFrom(changeGraphPoints.origGraph);
        return true;
    }

    public override bool CompareProperty(CommandBase2 a)
    {
        if (a.GetType() != GetType())
            return false;

        ChangeGraphPointsCommand changeGraphPoints = (ChangeGraphPointsCommand)a;
        return slot == changeGraphPoints.slot;
    }
}
