/*
 * Records a segment selection as an undoable command. The constructor stores the target segment
 * addresses. RememberOrigValue snapshots the current selection from the view model. Execute
 * applies the target list, and InvExecute restores the snapshot. Both directions pass their list
 * to SetSegments, raise change notifications for SelSegAddresses and SelFirstSegment, and then
 * refresh the mapping UI: the newer shell's MappingView when it is the active view, otherwise the
 * older MappingWindow with its strip editor. CopyOrigValue takes the snapshot from another action
 * of the same type, and Copy and Clone duplicate both lists element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;

public sealed class SelectStripSegmentAction : CommandBase2
{
    /// <summary>
    /// Target selection applied by Execute; when it is empty the action clears the selection, which
    /// GenerateDescription reports as "Unselect segment".
    /// </summary>
    List<BezierPointRef> m_SelAddrList = new List<BezierPointRef>();
    /// <summary>
    /// Selection saved by RememberOrigValue or CopyOrigValue and reapplied by InvExecute; it stays
    /// empty until one of those runs, so undoing before then clears the selection.
    /// </summary>
    List<BezierPointRef> m_OrigSelAddrList = new List<BezierPointRef>();

    public SelectStripSegmentAction()
    { }
    /// <summary>
    /// Passing BezierPointRef.Invalid() leaves the target list empty, making this an unselect
    /// action; the constructors taking several addresses add every argument without this check.
    /// </summary>
    public SelectStripSegmentAction(BezierPointRef a)
    {
        if (a != BezierPointRef.Invalid())
            m_SelAddrList.Add(a);
    }
    public SelectStripSegmentAction(BezierPointRef a, BezierPointRef b)
    {
        m_SelAddrList.Add(a);
        m_SelAddrList.Add(b);
    }
    public SelectStripSegmentAction(BezierPointRef a, BezierPointRef b, BezierPointRef c)
    {
        m_SelAddrList.Add(a);
        m_SelAddrList.Add(b);
        m_SelAddrList.Add(c);
    }
    public SelectStripSegmentAction(BezierPointRef a, BezierPointRef b, BezierPointRef c, BezierPointRef d)
    {
        m_SelAddrList.Add(a);
        m_SelAddrList.Add(b);
        m_SelAddrList.Add(c);
        m_SelAddrList.Add(d);
    }
    /// <summary>
    /// Addresses are added to the action's own list, so later additions to or removals from
    /// addressList do not change the stored selection.
    /// </summary>
    public SelectStripSegmentAction(List<BezierPointRef> addressList)
    {
        foreach (var a in addressList)
            m_SelAddrList.Add(a);
    }
    public override string TypeName
    { get { return "SelectStripSegment"; } }

    public override ActionKind ActionType
    { get { return ActionKind.Select; } }

    public override string GenerateDescription(MainViewModel aeDatabase)
    {
        return (m_SelAddrList.Count == 0) ? "Unselect segment" : "Select segment";
    }

    public override void Clear()
    {
        m_SelAddrList.Clear();
        m_OrigSelAddrList.Clear();
    }

    /// <summary>
    /// The cast is direct, so any other action type throws InvalidCastException; Clear runs first
    /// so the copied lists replace the current contents instead of being appended to them.
    /// </summary>
    public override void Copy(CommandBase2 aeAction)
    {
        Clear();
        SelectStripSegmentAction sa = (SelectStripSegmentAction)aeAction;
        foreach (var addr in sa.m_SelAddrList)
            m_SelAddrList.Add(addr);
        foreach (var addr in sa.m_OrigSelAddrList)
            m_OrigSelAddrList.Add(addr);
    }

    public override CommandBase2 Clone()
    {
        SelectStripSegmentAction ret = new SelectStripSegmentAction();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel aeDatabase)
    {
        var shellWindow = aeDatabase.NewShellWindow;
        if (shellWindow != null)
        {
            // New-shell path, taken only when the mapping view is the active view; in every other
            // case control falls through to the older mapping window below.
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                aeDatabase.SetSegments(m_SelAddrList);
                aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelSegAddresses));
                aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelFirstSegment));

                // The first address decides which strip row is highlighted, and only if its strip
                // is among SelStripIndexes. For example, with addresses on strips 3 and 5, the row
                // for strip 3 is selected. FirstOrDefault sets SelectedStripRow to null when no
                // row holds that strip.
                if (m_SelAddrList.Count > 0)
                {
                    var addr = m_SelAddrList[0];
                    if (aeDatabase.SelStripIndexes.Contains(addr.StripIndex))
                    {
                        mappingView.Workspace.SelectedStripRow =
                            mappingView.Workspace.StripRows.FirstOrDefault(a => a.Strip == aeDatabase.Workspace.GetStripByIndex(addr.StripIndex));
                    }
                }

                mappingView.Refresh();
                // Returning here keeps the legacy window refresh below from also running once the
                // new view has been updated.
                return;
            }
        }
        // Legacy path: the same selection update and notifications, followed by UpdateControls on
        // the window and a redraw of its strip editor.
        LSS.GUI.Mapping.MappingWindow wnd = aeDatabase.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uc = wnd.StripEditorDockWindow.UC;
        aeDatabase.SetSegments(m_SelAddrList);
        aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelSegAddresses));
        aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelFirstSegment));
        wnd.UpdateControls();
        uc.Redraw();
    }

    public override void InvExecute(MainViewModel aeDatabase)
    {
        var shellWindow = aeDatabase.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                // Mirrors Execute but applies the remembered selection instead of the target one.
                aeDatabase.SetSegments(m_OrigSelAddrList);
                aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelSegAddresses));
                aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelFirstSegment));

                if (m_OrigSelAddrList.Count > 0)
                {
                    var addr = m_OrigSelAddrList[0];
                    if (aeDatabase.SelStripIndexes.Contains(addr.StripIndex))
                    {
                        mappingView.Workspace.SelectedStripRow =
                            mappingView.Workspace.StripRows.FirstOrDefault(a => a.Strip == aeDatabase.Workspace.GetStripByIndex(addr.StripIndex));
                    }
                }

                mappingView.Refresh();
                return;
            }
        }
        LSS.GUI.Mapping.MappingWindow wnd = aeDatabase.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uc = wnd.StripEditorDockWindow.UC;
        aeDatabase.SetSegments(m_OrigSelAddrList);
        aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelSegAddresses));
        aeDatabase.RaisePropertyChanged(nameof(aeDatabase.SelFirstSegment));
        wnd.UpdateControls();
        uc.Redraw();
    }

    public override void RememberOrigValue(MainViewModel aeDatabase)
    {
        var shellWindow = aeDatabase.NewShellWindow;
        if (shellWindow == null || !(shellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView))
        {
            LSS.GUI.Mapping.MappingWindow wnd = aeDatabase.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
            LSS.GUI.Mapping.StripEditorUC uc = wnd.StripEditorDockWindow.UC;
        }
        
        // Clearing first and copying each address means later additions to or removals from
        // SelSegAddresses leave the saved snapshot unchanged.
        m_OrigSelAddrList.Clear();
        foreach (var addr in aeDatabase.SelSegAddresses)
        {
            m_OrigSelAddrList.Add(addr);
        }
    }

    public override bool CopyOrigValue(CommandBase2 action)
    {
        // When the types differ, returns false without touching the snapshot; otherwise replaces
        // this action's snapshot with the other action's.
        if (!CompareProperty(action)) return false;
        SelectStripSegmentAction sa = action as SelectStripSegmentAction;
        m_OrigSelAddrList.Clear();
        foreach (var addr in sa.m_OrigSelAddrList)
        {
            m_OrigSelAddrList.Add(addr);
        }
        return true;
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        // Only the type name is compared, so any two segment-selection actions match regardless of
        // their addresses.
        return action.TypeName == this.TypeName;
    }
}
