/*
 * Undoable command that switches the mapping editor's active tool. RememberOrigValue records the
 * current tool so that InvExecute can restore it, while Execute applies the tool given at
 * construction. All three methods first look for a mapping view as the active view of the new
 * shell window. Otherwise they use the strip editor inside the mapping dock window.
 */
global using SelectEditorTool = SelectEditorAction;
using System;

using NMI = LSS.GUI.NewDesign.Mapping.MappingView;

using LSS.GUI.StripEditor;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;

public sealed class SelectEditorAction : IEditCommand
{
    public SelectEditorAction()
    {
    }

    /// <summary>
    /// Selects the mapping editor's tool of the type; a description, when given, names the step.
    /// </summary>
    public SelectEditorAction(Type tool, string description = null)
    {
        oldPerform = tool;
        this.description = description;
    }

    public override string TypeName => "SelectEditorTool";

    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// oldPerform is the tool Execute applies. oldInvPerform is the tool InvExecute restores; it is
    /// filled in by RememberOrigValue or CopyOrigValue.
    /// </summary>
    private Type oldPerform;
    private Type oldInvPerform;

    private string description;

    /// <summary>
    /// Only a null description produces the generated text; the empty string that Clear leaves is
    /// returned as is.
    /// </summary>
    public override string GenerateDescription(ActionContext prj)
    {
        return description ?? ($"Select tool {oldPerform}");
    }

    public override void Clear()
    {
        oldPerform = typeof(object);
        oldInvPerform = typeof(object);
        description = "";
    }

    /// <summary>
    /// Casts directly, so passing a command of another type throws InvalidCastException.
    /// </summary>
    public override void Copy(IEditCommand from)
    {
        Clear();
        SelectEditorAction t = (SelectEditorAction) from;
        oldPerform = t.oldPerform;
        oldInvPerform = t.oldInvPerform;
        description = t.description;
    }

    public override IEditCommand Clone()
    {
        SelectEditorAction t = new ();
        t.Copy(this);
        return t;
    }


    public override void Execute(ActionContext prj)
    {
        ShellWindow swnd;
        swnd = prj.NewShellWindow;
        if (swnd != null)
        {
            NMI nmv = swnd.ActiveView as NMI;
            if (nmv != null)
            {
                nmv.SetTool(oldPerform);
                nmv.Refresh();
                return;
            }
        } // if have new shell window

        // This is the fallback when there is no new shell window or its active view is not a
        // mapping view. It sets the tool on the strip editor's context, then updates the controls
        // and redraws the editor.
        MappingWindow mw = prj.SwGetDockWindow(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC ue = mw.StripEditorDockWindow.UC;
        EditorContext uc = ue.EditorContext;
        uc.SetTool(oldPerform);
        mw.UpdateControls();
        ue.Redraw();
    }

    public override void InvExecute(ActionContext prj)
    {
        ShellWindow swnd;
        swnd = prj.NewShellWindow;
        if (swnd != null)
        {
            NMI nmv = swnd.ActiveView as NMI;
            if (nmv != null)
            {
                nmv.SetTool(oldInvPerform);
                nmv.Refresh();
                return;
            }
        } // if have new shell window

        MappingWindow mw = prj.SwGetDockWindow(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC ue = mw.StripEditorDockWindow.UC;
        EditorContext uc = ue.EditorContext;
        uc.SetTool(oldInvPerform);
        mw.UpdateControls();
        ue.Redraw();
    }

    public override void RememberOrigValue(ActionContext prj)
    {
        ShellWindow swnd;
        swnd = prj.NewShellWindow;
        if (swnd != null)
        {
            NMI nmv = swnd.ActiveView as NMI;
            if (nmv != null)
            {
                oldInvPerform = nmv.GetCurrentToolType();
                return;
            }
        } // if have new shell window

        MappingWindow mw = prj.SwGetDockWindow(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC ue = mw.StripEditorDockWindow.UC;
        EditorContext uc = ue.EditorContext;
        // Stores the runtime type of the current tool instance, which is the same form SetTool
        // receives.
        oldInvPerform = uc.Tool.GetType();
    }

    /// <summary>
    /// Copies only the remembered tool, not the target tool, and only from a command whose TypeName
    /// matches.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand from)
    {
        if (!CompareProperty(from))
            return false;
        SelectEditorAction t = from as SelectEditorAction;
        oldInvPerform = t.oldInvPerform;
        return true;
    }

    /// <summary>
    /// Two select commands count as equal by type name alone, whatever tools they hold.
    /// </summary>
    public override bool CompareProperty(IEditCommand to)
    {
        return to.TypeName == this.TypeName;
    }
}
