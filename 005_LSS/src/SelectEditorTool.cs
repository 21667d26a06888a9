using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;
using LSS.GUI.StripEditor;
using System;

/// <summary>
/// Switches the active tool of the mapping editor as an undoable command. Execute selects newTool,
/// and InvExecute restores originalTool, which RememberOrigValue captures from the current editor
/// beforehand. All three methods first look for a MappingView as the active view of the new shell
/// window. They fall back to an opened MappingWindow's strip editor only when there is no shell
/// window or its active view is something else.
/// </summary>
public sealed class SelectEditorTool : CommandBase2
{
    private Type newTool;
    private Type originalTool;
    private string description;

    public override string TypeName => "SelectEditorTool";

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel viewModel)
    {
        // The "Select tool" text is used only when description is null. After Clear, description
        // is an empty string, so an empty description is returned.
        if (description == null)
            return $"Select tool {newTool}";
        else
            return description;
    }

    public override void Clear()
    {
        // Both tool fields are reset to typeof(object) instead of null.
        originalTool = typeof(object);
        newTool = typeof(object);
        description = "";
    }

    public override void Copy(CommandBase2 c)
    {
        Clear();
        SelectEditorTool sc = (SelectEditorTool)c;
        this.originalTool = sc.originalTool;
        this.newTool = sc.newTool;
        this.description = sc.description;
    }

    public override CommandBase2 Clone()
    {
        SelectEditorTool sc = new SelectEditorTool();
        sc.Copy(this);
        return sc;
    }

    public override void Execute(MainViewModel viewModel)
    {
        ShellWindow shellWindow = viewModel.NewShellWindow;
        if (shellWindow != null)
        {
            MappingView mappingWnd = shellWindow.ActiveView as MappingView;
            if (mappingWnd != null)
            {
                // The tool is set first and the view refreshed afterwards, so the refresh shows
                // the new tool.
                mappingWnd.SetTool(newTool);
                mappingWnd.Refresh();
                return;
            }
        }

        // The fallback path sets the tool through the strip editor's context. It then updates the
        // window's controls and redraws the editor.
        MappingWindow mw = viewModel.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC sed = mw.StripEditorDockWindow.UC;
        sed.EditorContext.SetTool(newTool);
        mw.UpdateControls();
        sed.Redraw();
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        ShellWindow shellWindow = viewModel.NewShellWindow;
        if (shellWindow != null)
        {
            MappingView mappingWnd = shellWindow.ActiveView as MappingView;
            if (mappingWnd != null)
            {
                mappingWnd.SetTool(originalTool);
                mappingWnd.Refresh();
                return;
            }
        }

        MappingWindow mw = viewModel.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC sed = mw.StripEditorDockWindow.UC;
        sed.EditorContext.SetTool(originalTool);
        mw.UpdateControls();
        sed.Redraw();
    }

    public override void RememberOrigValue(MainViewModel viewModel)
    {
        ShellWindow shellWindow = viewModel.NewShellWindow;
        if (shellWindow != null)
        {
            MappingView mappingWnd = shellWindow.ActiveView as MappingView;
            if (mappingWnd != null)
            {
                originalTool = mappingWnd.GetCurrentToolType();
                return;
            }
        }

        MappingWindow mw = viewModel.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC sed = mw.StripEditorDockWindow.UC;
        // In the fallback path, the type is read from the tool instance currently held by the
        // editor context.
        originalTool = sed.EditorContext.Tool.GetType();
    }

    public override bool CopyOrigValue(CommandBase2 c)
    {
        // Only commands of the same kind are accepted. From such a command, only its originalTool
        // is taken, and this command's newTool and description are kept.
        if (!CompareProperty(c))
            return false;

        SelectEditorTool sec = c as SelectEditorTool;
        this.originalTool = sec.originalTool;
        return true;
    }

    public override bool CompareProperty(CommandBase2 c)
    {
        // Matches any SelectEditorTool, whatever tools it holds.
        return c.TypeName == TypeName;
    }
}
