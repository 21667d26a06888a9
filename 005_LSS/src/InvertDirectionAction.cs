/*
 * Keeps a list of grid cells and, on both Execute and InvExecute, inverts the direction of the
 * Segment that Workspace.hih returns for each cell. It then calls joq on the owning LedStrip once
 * per distinct segment, calls gof on the preview renderer and redraws the UI. The shell path
 * applies when the shell window's active view is a MappingView and ends by refreshing that view.
 * Otherwise the command falls back to the MappingWindow returned by hxi and redraws its strip
 * editor. Because flipping a direction twice restores it, undo runs exactly the same steps as
 * redo.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using LSS.GUI.Tools;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;

public sealed class InvertDirectionAction : IEditCommand
{
    /// <summary>
    /// The cells the command acts on, filled by the constructor or by Copy and emptied by Clear.
    /// </summary>
    private List<GridCell> cells = new List<GridCell>();


    public InvertDirectionAction() { }


    /// <summary>
    /// Enumerates Ids once and adds each element to the command's own list.
    /// </summary>
    public InvertDirectionAction(IEnumerable<GridCell> Ids)
    {
        foreach (var Id in Ids)
            cells.Add(Id);
    }


    public override string TypeName => "InvertDirection";

    public override ActionKind ActionType => ActionKind.Edit;


    public override string GenerateDescription(ActionContext sWorkspace)
    {
        return "Invert direction";
    }


    public override void Clear()
    {
        cells.Clear();
    }


    /// <summary>
    /// Clear runs first so the result mirrors source instead of appending to existing cells; the
    /// cast throws InvalidCastException when source is another command type.
    /// </summary>
    public override void Copy(IEditCommand source)
    {
        Clear();
        InvertDirectionAction AN = (InvertDirectionAction)source;
        foreach (var Id in AN.cells)
            cells.Add(Id);
    }


    /// <summary>
    /// Produces an empty instance and fills it through Copy, so clones share the same copying
    /// rules.
    /// </summary>
    public override IEditCommand Clone()
    {
        InvertDirectionAction AN = new InvertDirectionAction();
        AN.Copy(this);
        return AN;
    }

    /// <summary>
    /// Only a MappingView in the shell window takes the first branch; any other active view, or no
    /// shell window, falls through to the MappingWindow path.
    /// </summary>
    public override void Execute(ActionContext sWorkspace)
    {
        var FW = sWorkspace.NewShellWindow;
        if (FW != null)
        {
            var TW = FW.ActiveView as MappingView;
            if (TW != null)
            {
                // Maps each segment to the strip looked up from its cell's row; if two cells
                // resolve to the same segment, the first strip seen is kept and joq later runs
                // once for it.
                Dictionary<Segment, LedStrip> dictStripForItem = new Dictionary<Segment, LedStrip>();

                foreach (var Id in cells)
                {
                    var item = sWorkspace.Workspace.hih(Id);
                    var aLEDStrip = sWorkspace.Workspace.hij(Id.Row);
                    item.InvertDirection();

                    if (!dictStripForItem.ContainsKey(item))
                        dictStripForItem.Add(item, aLEDStrip);
                }

                foreach (var item in dictStripForItem.Keys)
                {
                    var aLEDStrip = dictStripForItem[item];
                    aLEDStrip.joq(item);
                }

                sWorkspace.PreviewRenderer.gof();
                TW.Refresh();

                // Returning here keeps the MappingWindow path below from running a second
                // inversion.
                return;
            }
        }

        var MW = sWorkspace.hxi(typeof(MappingWindow)) as MappingWindow;
        {
            StripEditorUC SEUC = MW.StripEditorDockWindow.UC;

            Dictionary<Segment, LedStrip> dictStripForItem = new Dictionary<Segment, LedStrip>();

            foreach (var Id in cells)
            {
                var item = sWorkspace.Workspace.hih(Id);
                var aLEDStrip = sWorkspace.Workspace.hij(Id.Row);
                item.InvertDirection();

                if (!dictStripForItem.ContainsKey(item))
                    dictStripForItem.Add(item, aLEDStrip);
            }

            // On this path the window's controls are updated after the inversions but before the
            // strips receive joq.
            MW.UpdateControls();

            foreach (var item in dictStripForItem.Keys)
            {
                var aLEDStrip = dictStripForItem[item];
                aLEDStrip.joq(item);
            }

            sWorkspace.PreviewRenderer.gof();

            SEUC.Redraw();
        }
    }


    /// <summary>
    /// Mirrors Execute step for step, since inverting a direction is its own inverse.
    /// </summary>
    public override void InvExecute(ActionContext sWorkspace)
    {
        var FW = sWorkspace.NewShellWindow;
        if (FW != null)
        {
            var TW = FW.ActiveView as MappingView;
            if (TW != null)
            {
                Dictionary<Segment, LedStrip> dictStripForItem = new Dictionary<Segment, LedStrip>();

                foreach (var Id in cells)
                {
                    var item = sWorkspace.Workspace.hih(Id);
                    var aLEDStrip = sWorkspace.Workspace.hij(Id.Row);
                    item.InvertDirection();

                    if (!dictStripForItem.ContainsKey(item))
                        dictStripForItem.Add(item, aLEDStrip);
                }

                foreach (var item in dictStripForItem.Keys)
                {
                    var aLEDStrip = dictStripForItem[item];
                    aLEDStrip.joq(item);
                }

                sWorkspace.PreviewRenderer.gof();
                TW.Refresh();

                return;
            }
        }

        var MW = sWorkspace.hxi(typeof(MappingWindow)) as MappingWindow;
        {
            StripEditorUC SEUC = MW.StripEditorDockWindow.UC;
            Dictionary<Segment, LedStrip> dictStripForItem = new Dictionary<Segment, LedStrip>();

            foreach (var Id in cells)
            {
                var item = sWorkspace.Workspace.hih(Id);
                var aLEDStrip = sWorkspace.Workspace.hij(Id.Row);
                item.InvertDirection();

                if (!dictStripForItem.ContainsKey(item))
                    dictStripForItem.Add(item, aLEDStrip);
            }

            MW.UpdateControls();

            foreach (var item in dictStripForItem.Keys)
            {
                var aLEDStrip = dictStripForItem[item];
                aLEDStrip.joq(item);
            }

            sWorkspace.PreviewRenderer.gof();

            SEUC.Redraw();
        }            
    }
}
