/*
 * Undoable command that removes Bezier points from LED strip curves and puts them back. Each
 * SortKey names a point by strip group, curve and point index. The list constructor sorts these in
 * ascending order, so Execute can delete from the end and InvExecute can reinsert from the start
 * without indices shifting. RememberOrigValue must run before Execute, since it reads the points
 * at those indices and keeps clones in m_origPts, matched by position to m_datas, for InvExecute
 * to insert. Each operation works on holder.Workspace, rebuilds each touched strip once and
 * refreshes either the active MappingView or the older MappingWindow's strip editor. The global
 * alias lets the class also be referred to as RemoveStripPointsAction.
 */
global using RemoveStripPointsAction = RemoveStripPointsCommand;
#region NameSpace and Using Directives

using System;
using System.Collections.Generic;


using System.Runtime;
using FenbeRa.Bezier;

using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;


#endregion

#region Visible Class (inherits from type CommandBase2)

/// <summary>
/// The class defines the parameters, functions and methods of the RemoveStripPoints operation.
/// </summary>
public sealed class RemoveStripPointsCommand : CommandBase2
{
    #region Private Data Members

    /// <summary>
    /// Point keys, in ascending SortKey order when built from a list; entry i pairs with
    /// m_origPts[i].
    /// </summary>
    private List<SortKey> m_datas =
        new List<SortKey>();

    
    //store the original values
    private List<BezierPt> m_origPts = new List<BezierPt>();

    #endregion

    #region Constructors

    public RemoveStripPointsCommand()
    {
    }

    public RemoveStripPointsCommand(SortKey data)
    {
        m_datas.Add(data);
    }

    /// <summary>
    /// Selection sort: each pass picks the entry that compares lowest under SortKey's &lt; operator
    /// and appends it, so keys (0,0,5), (0,0,2) end up as (0,0,2), (0,0,5). The input is copied
    /// first and left unchanged.
    /// </summary>
    public RemoveStripPointsCommand(List<SortKey> datas)
    {
        List<SortKey> unsortedDatas =
            new List<SortKey>();

        foreach (SortKey data in datas)
        {
            unsortedDatas.Add(data);
        }


        while (unsortedDatas.Count != 0)
        {
            // Sentinel upper bound for each pass; an entry that does not compare below it leaves
            // maxDataIdx at -1, and RemoveAt then throws.
            SortKey maxData =
                new SortKey
                {
                    groupIndex = int.MaxValue - 1,
                    animIndex = int.MaxValue - 1,
                    keyIndex = int.MaxValue - 1
                };

            
            int maxDataIdx = -1;

            for (int i = 0; i < unsortedDatas.Count; i++)
            {
                SortKey data = unsortedDatas[i];
                if (data < maxData)
                {
                    maxData = data;
                    maxDataIdx = i;
                }
            }

            unsortedDatas.RemoveAt(maxDataIdx);

            m_datas.Add(maxData);
        }
    }

    #endregion

    #region Properties

    public override string TypeName
    {
        get
        {
            return ("RemoveStripPoints");
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return (ActionKind.Edit);
        }
    }

    public override string GenerateDescription(MainViewModel holder)
    {
        // Singular wording only for exactly one point; zero points also read as plural.
        if(m_datas.Count == 1)
            return "Remove point";

        return "Remove points";
    }
    #endregion



    #region Public Functions

    /// <summary>
    /// resets the datamembers of the instance to their default values.
    /// </summary>
    public override void Clear()
    {
        m_origPts.Clear();
        m_datas.Clear();
        
    }

    /// <summary>
    /// copies the info from given object to this instance
    /// </summary>
    public override void Copy(CommandBase2 changeObj)
    {
        SortKey data;
        // Cleared first so copying into a used instance does not append to its old keys and
        // points.
        Clear();

        // The direct cast throws InvalidCastException if changeObj is another command type.
        RemoveStripPointsCommand obj = 
            (RemoveStripPointsCommand)changeObj;

        foreach (SortKey datum in
            obj.m_datas)
        {
            data = datum;
            m_datas.Add(data);
        }


        // Points are added as results of Clone rather than as the source's own references.
        foreach (BezierPt pt in obj.m_origPts)
        {
            m_origPts.Add(pt.Clone());
        }
    }

    /// <summary>
    /// Clone function. returns an object that is identical to this instance.
    /// </summary>
    public override CommandBase2 Clone()
    {
        RemoveStripPointsCommand result = new RemoveStripPointsCommand();
        result.Copy(this);

        return (result);
    }





    /// <summary>
    /// the Execute function. Removes the stored points from their curves.
    /// </summary>
    public override void Execute(MainViewModel holder)
    {
        MappingView mappingView = holder.NewShellWindow?.ActiveView as MappingView;

        if (mappingView != null)
        {
            List<LedStrip> perInvalidationVixenStrips = new List<LedStrip>();
            
            // Walks keys from last to first, so with keys in ascending order, removing a higher
            // index on a curve does not shift the lower ones still to come. Keys 2 and 5 on one
            // curve remove 5 and then 2, while forward order would remove 2 and then hit the point
            // that was at 6.
            for (int i = m_datas.Count - 1; i >= 0; --i)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                curve.Points.RemoveAt(datum.keyIndex);

                // Strips are collected once each, so RebuildRepresentations runs once per strip no
                // matter how many points it lost.
                if (!perInvalidationVixenStrips.Contains(vixenStrip))
                {
                    perInvalidationVixenStrips.Add(vixenStrip);
                }
            }


            foreach (var vixenStrip in perInvalidationVixenStrips)
            {
                vixenStrip.RebuildRepresentations();
            }

            // After rebuilding, the preview is invalidated and the active editor refreshed so the
            // removal shows.
            holder.PreviewRenderer.InvalidateAllStrips();

            mappingView.Refresh();
        }
        else //old design
        {
            // Same removal as above; only the final redraw goes to the strip editor of the open
            // MappingWindow.
            MappingWindow mappingWindow = holder.FindOpenedWindowOfType(
                typeof(MappingWindow)) as MappingWindow;

            StripEditorUC stripEditor = mappingWindow
            .StripEditorDockWindow.UC;

            List<LedStrip> perInvalidationVixenStrips = new List<LedStrip>();

            for (int i = m_datas.Count - 1; i >= 0; --i)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                curve.Points.RemoveAt(datum.keyIndex);

                if (!perInvalidationVixenStrips.Contains(vixenStrip))
                {
                    perInvalidationVixenStrips.Add(vixenStrip);
                }
            }
            
            foreach (var vixenStrip in perInvalidationVixenStrips)
            {
                vixenStrip.RebuildRepresentations();
            }

            holder.PreviewRenderer.InvalidateAllStrips();

            stripEditor.Redraw();
        }
    }

    public override void InvExecute(MainViewModel holder)
    {
        MappingView mappingView = holder.NewShellWindow?.ActiveView as MappingView;

        if (mappingView != null)
        {
            List<LedStrip> perInvalidationVixenStrips = new List<LedStrip>();

            // Reinserts in ascending order, the reverse of Execute, so each point lands at its
            // original index. For keys 2 and 5, inserting at 2 first makes index 5 correct again
            // for the second.
            for (int i = 0; i < m_datas.Count; i++)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                // m_origPts must hold one point per key in the same order, as filled by
                // RememberOrigValue; the curve receives the result of Clone, not the stored
                // instance, so m_origPts stays usable for a repeated undo.
                BezierPt pt = this.m_origPts[i];

                curve.Points.Insert(datum.keyIndex, pt.Clone());

                if (!perInvalidationVixenStrips.Contains(vixenStrip))
                {
                    perInvalidationVixenStrips.Add(vixenStrip);
                }
            }

            foreach (var vixenStrip in perInvalidationVixenStrips)
            {
                vixenStrip.RebuildRepresentations();
            }

            holder.PreviewRenderer.InvalidateAllStrips();

            mappingView.Refresh();
        }
        else //old design
        {
            MappingWindow mappingWindow = holder.FindOpenedWindowOfType(
                typeof(MappingWindow)) as MappingWindow;

            StripEditorUC stripEditor = mappingWindow
                .StripEditorDockWindow.UC;

            List<LedStrip> perInvalidationVixenStrips = new List<LedStrip>();

            // Same reinsertion as the MappingView branch; only the final redraw differs.
            for (int i = 0; i < m_datas.Count; i++)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                BezierPt pt = this.m_origPts[i];

                curve.Points.Insert(datum.keyIndex, pt.Clone());

                if (!perInvalidationVixenStrips.Contains(vixenStrip))
                {
                    perInvalidationVixenStrips.Add(vixenStrip);
                }
            }

            foreach (var vixenStrip in perInvalidationVixenStrips)
            {
                vixenStrip.RebuildRepresentations();
            }

            holder.PreviewRenderer.InvalidateAllStrips();

            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// the RememberOrigValue function. Stores the "reverse-executable" info from the target object to be edited.
    /// </summary>
    public override void RememberOrigValue(MainViewModel holder)
    {
        MappingView mappingView = holder.NewShellWindow?.ActiveView as MappingView;

        if (mappingView != null)
        {
            // Cleared so a repeated call replaces the saved points instead of appending. It reads
            // at the current indices, so it must run while the points still exist, before Execute.
            m_origPts.Clear();

            for (int i = 0; i < m_datas.Count; i++)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                BezierPt pt =
                    curve.Points[datum.keyIndex];

                m_origPts.Add(pt.Clone());
            }
        }
        else //old design
        {
            MappingWindow mappingWindow = holder.FindOpenedWindowOfType(
               typeof(MappingWindow)) as MappingWindow;

            StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;

            // Saves the same points as the MappingView branch; it differs only in first locating
            // the MappingWindow.
            m_origPts.Clear();

            for (int i = 0; i < m_datas.Count; i++)
            {
                SortKey datum =
                    m_datas[i];

                var vixenStrip =
                    holder.Workspace.GetVixenStrip(datum.groupIndex);

                LedBezierCurve curve = holder.Workspace.GetBezierCurve(
                    new BezierPointRef(datum.groupIndex,
                    datum.animIndex));

                BezierPt pt =
                    curve.Points[datum.keyIndex];

                m_origPts.Add(pt.Clone());
            }
        }
    }


    #endregion
}

#endregion
