/*
 * Undoable edit commands for the mapping and timeline editors, plus two small model types. Each
 * command's Execute applies a change and InvExecute reverses it, using a snapshot taken by
 * RememberOrigValue or carried over by Copy or CopyOrigValue. ChangeGridAction replaces one grid.
 * DecreaseSceneIndexesAction shifts scene indexes of timeline clips. ChangePointPropertyAction
 * merges two strip segments at their end points. DeviceSlot ties an SD card entry to a network
 * mapping by index and persists to XML, and SlotKey pairs a selection kind with an index and is
 * aliased everywhere as ShowHandle.
 */
global using ShowHandle = SlotKey;
using FenbeRa.Bezier;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

/// <summary>
/// Replaces the grid at one index with a stored grid, and on undo puts back the snapshot taken by
/// RememberOrigValue.
/// </summary>
public sealed class ChangeGridAction : IEditCommand
{
    /// <summary>
    /// Position in context.WEGrids.Grids that both Execute and InvExecute overwrite in place with
    /// CopyFrom.
    /// </summary>
    int gridIndex;
    PlotElement newGrid;
    /// <summary>
    /// Snapshot of the grid before the change. It stays null until RememberOrigValue, CopyOrigValue
    /// or Copy fills it, and InvExecute reads it.
    /// </summary>
    PlotElement origGrid;
    string description;

    public ChangeGridAction() { }

    public ChangeGridAction(int gridIndex, PlotElement newGrid)
    {
        this.gridIndex = gridIndex;
        this.newGrid = newGrid;
        description = "";
    }

    public override string TypeName => "ChangeGrid";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Returns the stored description unless it equals the empty string set by the two-argument
    /// constructor, in which case the fixed text is used.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        if (description != "")
            return (description);
        return "Change grid";
    }

    public override void Clear()
    {
        newGrid = null;
        origGrid = null;
    }

    /// <summary>
    /// Clones both grids so this command and its source never share PlotElement instances; later
    /// edits to one do not leak into the other's undo state.
    /// </summary>
    public override void Copy(IEditCommand action)
    {
        Clear();
        ChangeGridAction other = (ChangeGridAction)action;
        newGrid = other.newGrid.Clone();
        origGrid = other.origGrid.Clone();
        description = other.description;
    }

    public override IEditCommand Clone()
    {
        ChangeGridAction changeGridAction = new ChangeGridAction();
        changeGridAction.Copy(this);
        return changeGridAction;
    }

    /// <summary>
    /// The grid is written before any UI check, so the model changes even when no mapping UI is
    /// open. Only the redraw depends on which view is found.
    /// </summary>
    public override void Execute(ActionContext context)
    {
        context.WEGrids.Grids[gridIndex].CopyFrom(newGrid);
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        LSS.GUI.NewDesign.Mapping.MappingView mappingView; LSS.GUI.Mapping.MappingWindow mappingWindow;
        if (shellWindow != null)
        {
            // The new-design MappingView takes precedence: when it is the active view it is
            // refreshed and the older MappingWindow is never looked up.
            if ((mappingView = (shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView)) != null)
            {
                mappingView.Refresh();
                return;
            }
        }
        // Fallback for the older UI: the mapping window's controls are updated and its strip
        // editor is redrawn.
        if ((mappingWindow = (context.hxi(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow)) != null)
        {
            LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
            mappingWindow.UpdateControls();
            uC.Redraw();
        }
    }

    /// <summary>
    /// Unlike Execute, the original grid is copied back only inside the branch that found a mapping
    /// UI. With neither the new view nor the old window present, this call changes nothing.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        LSS.GUI.NewDesign.Mapping.MappingView mappingView; LSS.GUI.Mapping.MappingWindow mappingWindow;
        if (shellWindow != null)
        {
            if ((mappingView = (shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView)) != null)
            {
                context.WEGrids.Grids[gridIndex].CopyFrom(origGrid);
                mappingView.Refresh();
                return;
            }
        }
        if ((mappingWindow = (context.hxi(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow)) != null)
        {
            LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
            context.WEGrids.Grids[gridIndex].CopyFrom(origGrid);
            mappingWindow.UpdateControls();
            uC.Redraw();
        }
    }

    /// <summary>
    /// Must run before Execute, because Execute overwrites the grid at gridIndex in place. The
    /// clone keeps the snapshot independent of later edits.
    /// </summary>
    public override void RememberOrigValue(ActionContext context)
    {
        origGrid = context.WEGrids.Grids[gridIndex].Clone();
    }

    /// <summary>
    /// Takes the other command's snapshot by reference rather than cloning it, so both commands
    /// then hold the same PlotElement.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand action)
    {
        ChangeGridAction other = (ChangeGridAction)action;
        origGrid = other.origGrid;
        return true;
    }

    /// <summary>
    /// Compares only TypeName, so any two ChangeGridAction instances match whatever their grid
    /// index or contents.
    /// </summary>
    public override bool CompareProperty(IEditCommand action)
    {
        IEditCommand iAction = action;
        ChangeGridAction changeGridAction = this;
        return iAction.TypeName == changeGridAction.TypeName;
    }
}
/// <summary>
/// Shifts the first scene-address component of selected timeline clips down by per-clip amounts,
/// and shifts them back up on undo.
/// </summary>
public sealed class DecreaseSceneIndexesAction : IEditCommand
{
    ShowSelection selection = ShowSelection.Empty;

    /// <summary>
    /// Maps a clip index in the timeline to the amount subtracted from that clip's scene index. Own
    /// copy, filled from the caller's dictionary.
    /// </summary>
    Dictionary<int, int> indexOffsets = new Dictionary<int, int>();

    public DecreaseSceneIndexesAction()
    {
    }

    /// <summary>
    /// Entries are copied one by one, so later changes to the caller's dictionary do not affect
    /// this command.
    /// </summary>
    public DecreaseSceneIndexesAction(ShowSelection showSelection, IDictionary<int, int> offsets)
    {
        selection = showSelection;
        foreach (int item in offsets.Keys)
        {
            indexOffsets.Add(item, offsets[item]);
        }
    }

    public override string TypeName => "DecreaseSceneIndexes";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context)
    {
        return "Decrease scene indexes";
    }

    public override void Clear()
    {
        selection.Reset();
        indexOffsets.Clear();
    }

    public override void Copy(IEditCommand action)
    {
        Clear();
        DecreaseSceneIndexesAction decreaseSceneIndexesAction = (DecreaseSceneIndexesAction)action;
        selection = decreaseSceneIndexesAction.selection;
        foreach (int item in decreaseSceneIndexesAction.indexOffsets.Keys)
        {
            indexOffsets.Add(item, decreaseSceneIndexesAction.indexOffsets[item]);
        }
    }

    public override IEditCommand Clone()
    {
        DecreaseSceneIndexesAction decreaseSceneIndexesAction = new DecreaseSceneIndexesAction();
        decreaseSceneIndexesAction.Copy(this);
        return decreaseSceneIndexesAction;
    }

    /// <summary>
    /// For each clip, the first SceneAddress component is reduced by its offset while the second is
    /// kept. Example: offset 2 on a clip whose address starts at 5 gives 3. A new SceneAddress is
    /// built each time rather than the old one being modified.
    /// </summary>
    public override void Execute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        foreach (int key in indexOffsets.Keys)
        {
            int num = indexOffsets[key];
            TimelineEvent timelineEvent = Timeline.GetClipOf(timeline, key);
            SceneEffect sceneEffect = timelineEvent.Effect as SceneEffect;
            sceneEffect.SceneAddress = new SceneAddress(sceneEffect.SceneAddress.ibo - num, sceneEffect.SceneAddress.ibp);
        }
    }

    /// <summary>
    /// Exact inverse of Execute: the same offsets are added back, so the clip from the Execute
    /// example goes from 3 to 5 again.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        foreach (int key in indexOffsets.Keys)
        {
            int num = indexOffsets[key];
            TimelineEvent timelineEvent = Timeline.GetClipOf(timeline, key);
            SceneEffect sceneEffect = timelineEvent.Effect as SceneEffect;
            sceneEffect.SceneAddress = new SceneAddress(sceneEffect.SceneAddress.ibo + num, sceneEffect.SceneAddress.ibp);
        }
    }
}
/// <summary>
/// Joins an end point of one strip segment to an end point of another, merging both into the
/// lower-indexed segment and removing the other. Undo rebuilds both segments from clones taken
/// before the merge.
/// </summary>
public sealed class ChangePointPropertyAction : IEditCommand
{
    Segment firstSegmentBackup;

    Segment secondSegmentBackup;

    /// <summary>
    /// True when the source point lies in the lower-indexed segment. It decides which point's data
    /// survives at the join.
    /// </summary>
    bool sourceIsFirst;

    PointAddress firstPoint = PointAddress.egj();

    PointAddress secondPoint = PointAddress.egj();

    public ChangePointPropertyAction()
    {
    }

    /// <summary>
    /// Orders the two points by their egc value, which indexes Segments, so firstPoint is always
    /// the point in the lower-indexed segment. When both egc values are equal, sourceIsFirst is
    /// false and the target becomes firstPoint.
    /// </summary>
    public ChangePointPropertyAction(PointAddress source, PointAddress target)
    {
        sourceIsFirst = source.egc < target.egc;
        firstPoint = (sourceIsFirst ? source : target);
        secondPoint = (sourceIsFirst ? target : source);
    }

    public override string TypeName => "ChangePointProperty";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        sourceIsFirst = false;
        firstSegmentBackup = null;
        secondSegmentBackup = null;
        // egk is called on the stored PointAddress values to reset them, matching the
        // egj-initialized defaults in the field declarations.
        firstPoint.egk();
        secondPoint.egk();
    }

    public override void Copy(IEditCommand action)
    {
        Clear();
        ChangePointPropertyAction changePointAction = (ChangePointPropertyAction)action;
        firstPoint = changePointAction.firstPoint;
        secondPoint = changePointAction.secondPoint;
        firstSegmentBackup = ((changePointAction.firstSegmentBackup != null) ? changePointAction.firstSegmentBackup.Clone() : null);
        secondSegmentBackup = ((changePointAction.secondSegmentBackup != null) ? changePointAction.secondSegmentBackup.Clone() : null);
        sourceIsFirst = changePointAction.sourceIsFirst;
    }

    public override IEditCommand Clone()
    {
        ChangePointPropertyAction changePointAction = new ChangePointPropertyAction();
        changePointAction.Copy(this);
        return changePointAction;
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Join points";
    }

    /// <summary>
    /// Only joins at segment ends are handled: egd is compared with 0 (start) and Points.Count - 1
    /// (end) of each segment. If firstPoint is at neither end of its segment, no points move, but
    /// the strip and preview are still refreshed.
    /// </summary>
    public override void Execute(ActionContext context)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        LSS.GUI.NewDesign.Mapping.MappingView mappingView; LSS.GUI.Mapping.MappingWindow mappingWindow;
        if (shellWindow != null)
        {
            if ((mappingView = (shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView)) != null)
            {
                LedStrip selectedStrip = context.SelectedStrip;
                Segment stripSegment = selectedStrip.Segments[firstPoint.egc];
                Segment stripSegment2 = selectedStrip.Segments[secondPoint.egc];
                // Start-to-start join. The second segment is reversed so its start becomes its
                // last point, then its points are placed in front of the first segment's.
                if (firstPoint.egd == 0)
                {
                    if (secondPoint.egd == 0)
                    {
                        stripSegment2.InvertDirection();
                        BezierPt bezierPt = stripSegment.Points.First();
                        BezierPt bezierPt2 = stripSegment2.Points.Last();
                        // One of the two coinciding points is dropped. If the source is first, the
                        // second segment's end point goes and the first segment's start point is
                        // kept.
                        if (sourceIsFirst)
                        {
                            stripSegment2.Points.RemoveAt(stripSegment2.Points.Count - 1);
                        } else
                        {
                            // Otherwise the second segment's end takes all properties of the first
                            // segment's start but keeps its own Main position, and that start
                            // point is removed.
                            PointF main = bezierPt2.Main;
                            bezierPt2.Copy(bezierPt);
                            bezierPt2.Main = main;
                            stripSegment.Points.RemoveAt(0);
                        }

                        // Walking backwards while inserting at 0 keeps the original order.
                        // Example: first [A,B], second [C,D] reversed to [D,C], with sourceIsFirst
                        // true gives [D] then [D,A,B].
                        for (int num = stripSegment2.Points.Count - 1; num >= 0; num--)
                        {
                            BezierPt item = stripSegment2.Points[num];
                            stripSegment.Points.Insert(0, item);
                        }
                    } else if (secondPoint.egd == stripSegment2.Points.Count - 1)
                    {
                        BezierPt bezierPt3 = stripSegment.Points.First();
                        BezierPt bezierPt4 = stripSegment2.Points.Last();
                        if (sourceIsFirst)
                        {
                            stripSegment2.Points.RemoveAt(stripSegment2.Points.Count - 1);
                        } else
                        {
                            PointF main2 = bezierPt4.Main;
                            bezierPt4.Copy(bezierPt3);
                            bezierPt4.Main = main2;
                            stripSegment.Points.RemoveAt(0);
                        }

                        for (int i = stripSegment2.Points.Count - 1; i >= 0; i--)
                        {
                            BezierPt item2 = stripSegment2.Points[i];
                            stripSegment.Points.Insert(0, item2);
                        }
                    }

                    // The second segment is removed after its points are moved. Its index is
                    // higher than firstPoint's segment unless both indexes are equal, so the
                    // merged segment keeps its position.
                    selectedStrip.Segments.RemoveAt(secondPoint.egc);
                } else if (firstPoint.egd == stripSegment.Points.Count - 1)
                {
                    if (secondPoint.egd == 0)
                    {
                        BezierPt bezierPt5 = stripSegment.Points.Last();
                        BezierPt bezierPt6 = stripSegment2.Points.First();
                        if (sourceIsFirst)
                        {
                            // With the source in the first segment, the surviving point (the
                            // second segment's start) is moved to the source's position before the
                            // first segment's end point is removed.
                            bezierPt6.Main = bezierPt5.Main;
                        }

                        stripSegment.Points.RemoveAt(stripSegment.Points.Count - 1);
                        foreach (BezierPt item3 in stripSegment2.Points)
                        {
                            // Inserting at Count appends, so with first [A,B] and second [C,D] the
                            // result is [A,C,D].
                            stripSegment.Points.Insert(stripSegment.Points.Count, item3);
                        }
                    } else if (secondPoint.egd == stripSegment2.Points.Count - 1)
                    {
                        // End-to-end join. The second segment is reversed so its old end leads.
                        // Example: first [A,B], second [C,D] becomes [D,C], and the merged result
                        // is [A,D,C].
                        stripSegment2.InvertDirection();
                        if (sourceIsFirst)
                        {
                            stripSegment2.Points.First().Main = stripSegment.Points.Last().Main;
                        }

                        stripSegment.Points.RemoveAt(stripSegment.Points.Count - 1);
                        foreach (BezierPt item4 in stripSegment2.Points)
                        {
                            stripSegment.Points.Insert(stripSegment.Points.Count, item4);
                        }
                    }

                    selectedStrip.Segments.RemoveAt(secondPoint.egc);
                }

                // After the merge, jop is called on the strip and gof on the preview renderer
                // before the active view is refreshed. The same order is kept in every branch and
                // in InvExecute.
                selectedStrip.jop();
                context.PreviewRenderer.gof();
                mappingView.Refresh();
                return;
            }
        }
        // Same merge logic, run against the older MappingWindow only when no new-design
        // MappingView is active. With neither UI present, the strip is left untouched.
        if ((mappingWindow = (context.hxi(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow)) != null)
        {
            LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
            LedStrip selectedStrip2 = context.SelectedStrip;
            Segment stripSegment3 = selectedStrip2.Segments[firstPoint.egc];
            Segment stripSegment4 = selectedStrip2.Segments[secondPoint.egc];
            if (firstPoint.egd == 0)
            {
                if (secondPoint.egd == 0)
                {
                    stripSegment4.InvertDirection();
                    BezierPt bezierPt7 = stripSegment3.Points.First();
                    BezierPt bezierPt8 = stripSegment4.Points.Last();
                    if (sourceIsFirst)
                    {
                        stripSegment4.Points.RemoveAt(stripSegment4.Points.Count - 1);
                    } else
                    {
                        PointF main3 = bezierPt8.Main;
                        bezierPt8.Copy(bezierPt7);
                        bezierPt8.Main = main3;
                        stripSegment3.Points.RemoveAt(0);
                    }

                    for (int j = stripSegment4.Points.Count - 1; j >= 0; j--)
                    {
                        BezierPt item5 = stripSegment4.Points[j];
                        stripSegment3.Points.Insert(0, item5);
                    }
                } else if (secondPoint.egd == stripSegment4.Points.Count - 1)
                {
                    BezierPt bezierPt9 = stripSegment3.Points.First();
                    BezierPt bezierPt10 = stripSegment4.Points.Last();
                    if (sourceIsFirst)
                    {
                        stripSegment4.Points.RemoveAt(stripSegment4.Points.Count - 1);
                    } else
                    {
                        PointF main4 = bezierPt10.Main;
                        bezierPt10.Copy(bezierPt9);
                        bezierPt10.Main = main4;
                        stripSegment3.Points.RemoveAt(0);
                    }

                    for (int k = stripSegment4.Points.Count - 1; k >= 0; k--)
                    {
                        BezierPt item6 = stripSegment4.Points[k];
                        stripSegment3.Points.Insert(0, item6);
                    }
                }

                selectedStrip2.Segments.RemoveAt(secondPoint.egc);
            } else if (firstPoint.egd == stripSegment3.Points.Count - 1)
            {
                if (secondPoint.egd == 0)
                {
                    BezierPt bezierPt11 = stripSegment3.Points.Last();
                    BezierPt bezierPt12 = stripSegment4.Points.First();
                    if (sourceIsFirst)
                    {
                        bezierPt12.Main = bezierPt11.Main;
                    }

                    stripSegment3.Points.RemoveAt(stripSegment3.Points.Count - 1);
                    foreach (BezierPt item7 in stripSegment4.Points)
                    {
                        stripSegment3.Points.Insert(stripSegment3.Points.Count, item7);
                    }
                } else if (secondPoint.egd == stripSegment4.Points.Count - 1)
                {
                    stripSegment4.InvertDirection();
                    if (sourceIsFirst)
                    {
                        stripSegment4.Points.First().Main = stripSegment3.Points.Last().Main;
                    }

                    stripSegment3.Points.RemoveAt(stripSegment3.Points.Count - 1);
                    foreach (BezierPt item8 in stripSegment4.Points)
                    {
                        stripSegment3.Points.Insert(stripSegment3.Points.Count, item8);
                    }
                }

                selectedStrip2.Segments.RemoveAt(secondPoint.egc);
            }

            selectedStrip2.jop();
            context.PreviewRenderer.gof();
            uC.Redraw();
        }
    }

    /// <summary>
    /// Restores the pre-merge state from the backups taken by RememberOrigValue. Running it without
    /// those backups dereferences null fields.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        LSS.GUI.NewDesign.Mapping.MappingView mappingView; LSS.GUI.Mapping.MappingWindow mappingWindow;
        if (shellWindow != null)
        {
            if ((mappingView = (shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView)) != null)
            {
                LedStrip selectedStrip = context.SelectedStrip;
                Segment stripSegment = selectedStrip.Segments[firstPoint.egc];
                // A fresh empty segment is inserted at the removed segment's index so later
                // segments return to their original positions.
                Segment item = new Segment();
                selectedStrip.Segments.Insert(secondPoint.egc, item);
                // The merged segment is emptied, then both segments are refilled from cloned
                // backup points. Iterating from the end and inserting at 0 keeps the order, and
                // cloning leaves the backups unshared so undo can be repeated.
                stripSegment.Points.Clear();
                for (int num = firstSegmentBackup.Points.Count - 1; num >= 0; num--)
                {
                    BezierPt bezierPt = firstSegmentBackup.Points.ElementAt(num);
                    stripSegment.Points.Insert(0, bezierPt.Clone());
                }

                for (int num2 = secondSegmentBackup.Points.Count - 1; num2 >= 0; num2--)
                {
                    BezierPt bezierPt2 = secondSegmentBackup.Points.ElementAt(num2);
                    item.Points.Insert(0, bezierPt2.Clone());
                }

                selectedStrip.jop();
                context.PreviewRenderer.gof();
                mappingView.Refresh();
                return;
            }
        }
        if ((mappingWindow = (context.hxi(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow)) != null)
        {
            LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
            LedStrip selectedStrip2 = context.SelectedStrip;
            Segment stripSegment2 = selectedStrip2.Segments[firstPoint.egc];
            Segment item2 = new Segment();
            selectedStrip2.Segments.Insert(secondPoint.egc, item2);
            stripSegment2.Points.Clear();
            for (int i = firstSegmentBackup.Points.Count - 1; i >= 0; i--)
            {
                BezierPt bezierPt3 = firstSegmentBackup.Points.ElementAt(i);
                stripSegment2.Points.Insert(0, bezierPt3.Clone());
            }

            for (int j = secondSegmentBackup.Points.Count - 1; j >= 0; j--)
            {
                BezierPt bezierPt4 = secondSegmentBackup.Points.ElementAt(j);
                item2.Points.Insert(0, bezierPt4.Clone());
            }

            selectedStrip2.jop();
            context.PreviewRenderer.gof();
            uC.Redraw();
        }
    }

    /// <summary>
    /// Must be called before Execute: the merge changes the first segment and removes the second,
    /// so both are cloned while still intact.
    /// </summary>
    public override void RememberOrigValue(ActionContext context)
    {
        LedStrip selectedStrip = context.SelectedStrip;
        Segment stripSegment = selectedStrip.Segments[firstPoint.egc];
        Segment stripSegment2 = selectedStrip.Segments[secondPoint.egc];
        firstSegmentBackup = stripSegment.Clone();
        secondSegmentBackup = stripSegment2.Clone();
    }
}
/// <summary>
/// One device entry of an SD card, referencing a network mapping by its position in
/// WEMapping.NetMappings. It raises ReactiveUI change notifications for its active flag.
/// </summary>
public sealed class DeviceSlot : ReactiveObject
{
    bool isActive;

    /// <summary>
    /// Position in NetMappings. The value -1 marks an unassigned slot, set by the parameterless
    /// constructor and by Reset.
    /// </summary>
    int deviceIndex = -1;

    /// <summary>
    /// Finds the SD card export job whose SDCardDevice is this very slot, searching running tasks
    /// before closed ones. Returns null when no job refers to this slot.
    /// </summary>
    public SdCardExportJob Task
    {
        get
        {
            TaskMachine taskMachine = ApplicationController.GetInstance().TaskMachine;
            foreach (RunnableTask item in taskMachine.Tasks)
            {
                if (item is SdCardExportJob job && job.SDCardDevice == this)
                {
                    return job;
                }
            }

            foreach (RunnableTask closedTask in taskMachine.ClosedTasks)
            {
                if (closedTask is SdCardExportJob closedJob && closedJob.SDCardDevice == this)
                {
                    return closedJob;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Raises notifications for both IsActive and IsActiveReadonly, because the read-only property
    /// mirrors the same field and bound views need both. Setting an equal value raises nothing.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            if (isActive != value)
            {
                isActive = value;
                this.RaisePropertyChanged("IsActive");
                this.RaisePropertyChanged("IsActiveReadonly");
            }
        }
    }

    public bool IsActiveReadonly => isActive;

    /// <summary>
    /// Reads through Device, so it needs deviceIndex to point at an existing mapping.
    /// </summary>
    public string Title => Device.DeviceTitle;

    public int DeviceIndex => deviceIndex;

    public NetMapping Device
    {
        get
        {
            return ApplicationController.GetInstance().Context.WEMapping.NetMappings[deviceIndex];
        }
    }

    /// <summary>
    /// Linear search over all SD cards for the one whose Devices list contains this slot. Returns
    /// null when the slot belongs to no card.
    /// </summary>
    public SdCard ParentSDCard
    {
        get
        {
            foreach (SdCard sDCard in ApplicationController.GetInstance().Context.WESDCards.SDCards)
            {
                if (sDCard.Devices.Contains(this))
                {
                    return sDCard;
                }
            }

            return null;
        }
    }

    public DeviceSlot()
    {
    }

    public DeviceSlot(int deviceIndex, bool isActive)
    {
        this.deviceIndex = deviceIndex;
        this.isActive = isActive;
    }

    public void Reset()
    {
        isActive = false;
        deviceIndex = -1;
    }

    public DeviceSlot Clone()
    {
        DeviceSlot deviceSlot = new DeviceSlot();
        deviceSlot.CopyFrom(this);
        return deviceSlot;
    }

    public void CopyFrom(DeviceSlot other)
    {
        isActive = other.isActive;
        deviceIndex = other.deviceIndex;
    }

    // The names the SD card (ExportSettings) saves and loads its devices by.
    public void SaveState(XmlSaveFile file, XmlElement element) => SaveToXml(file, element);

    public bool LoadState(XmlLoadFile file, XmlNode node) => LoadFromXml(file, node);

    /// <summary>
    /// Writes IsActive and DeviceIndex as child elements with those names. LoadFromXml reads the
    /// same names back.
    /// </summary>
    public void SaveToXml(XmlSaveFile file, XmlElement element)
    {
        XmlUtils.AppendElement(file.XmlDoc, element, "IsActive", IsActive.ToString());
        XmlUtils.AppendElement(file.XmlDoc, element, "DeviceIndex", deviceIndex.ToString());
    }

    /// <summary>
    /// Reset runs first so fields absent from the XML fall back to inactive and -1. DeviceIndex is
    /// accepted only within -1 to int.MaxValue.
    /// </summary>
    public bool LoadFromXml(XmlLoadFile file, XmlNode node)
    {
        Reset();
        int num = 0;
        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadBool(childNode, "IsActive", ref isActive))
            {
                num++;
            } else if (XmlUtils.TryToLoadInt(childNode, "DeviceIndex", -1, int.MaxValue, ref deviceIndex))
            {
                num++;
            }
        }
        // Reports success when at least two child elements matched. The count is of matched
        // elements, not of distinct names.
        return num >= 2;
    }
}
/// <summary>
/// Identifies an item by a selection kind plus an index. It is globally aliased as ShowHandle, so
/// both names refer to this struct.
/// </summary>
public struct SlotKey
{
    public int Index = -1;

    public ShowSelection Kind = ShowSelection.Empty;

    public SlotKey()
    {
        Index = -1;
    }

    public SlotKey(ShowSelection kind, int index)
    {
        Kind = kind;
        Index = index;
    }

    // The name the time-graph open/close actions start their key from (no event).
    public static SlotKey Unknown => Default;

    /// <summary>
    /// Built with the parameterless constructor, so it holds Index -1 and ShowSelection.Empty.
    /// Unknown and Empty both return this value.
    /// </summary>
    public static SlotKey Default = new SlotKey();

    // The name the ShowHandle callers use (joined from src/ShowHandle.cs).
    public static SlotKey Empty => Default;

    public void Reset()
    {
        ClearValue();
    }

    public void ClearValue()
    {
        Index = -1;
        Kind.Reset();
    }

    /// <summary>
    /// Two keys are equal only when both Index and Kind match; Index is compared first.
    /// </summary>
    public static bool operator ==(SlotKey a, SlotKey b)
    {
        if (a.Index == b.Index)
        {
            return a.Kind == b.Kind;
        }
        return false;
    }

    public static bool operator !=(SlotKey a, SlotKey b)
    {
        return !(a == b);
    }
}
