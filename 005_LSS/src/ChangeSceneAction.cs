/*
 * An undoable edit that swaps a scene between two snapshots: the state before and the state after.
 * It keeps its own Duplicate results of both items. Execute loads the after snapshot into the
 * project found at the stored address, recompiles it and refreshes any open windows. InvExecute
 * does the same with the before snapshot.
 */
using System.Linq;
using LSS.GUI;

public sealed class ChangeSceneAction : IEditCommand
{
    private SceneItem from;
    private SceneItem to;
    private bool replaceOnly;
    private SceneAddress project = new SceneAddress();

    public ChangeSceneAction()
        : base()
    { }

    /// <summary>
    /// p locates the scene, o is its state before the edit, n its state after, ro is kept as
    /// replaceOnly and inm becomes the command's name.
    /// </summary>
    public ChangeSceneAction(SceneAddress p, SceneItem o, SceneItem n, bool ro, string inm)
    {
        project = p;
        to = n.Duplicate();
        from = o.Duplicate();
        replaceOnly = ro;
        name = inm;
    }

    public override string TypeName
    {
        get { return "ChangeScene"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext wp)
    {
        return "Change " + to.Name;
    }

    public override void Clear()
    {
        from = null;
        to = null;
        replaceOnly = false;
    }

    public override void Copy(IEditCommand cs)
    {
        Clear();

        var ch = (ChangeSceneAction)cs;

        from = ch.from.Duplicate();
        to = ch.to.Duplicate();
        replaceOnly = ch.replaceOnly;
        // The address is assigned directly, while both snapshots go through Duplicate.
        project = ch.project;
    }

    public override IEditCommand Clone()
    {
        // Cloning builds an empty command and lets Copy fill it.
        ChangeSceneAction res = new ChangeSceneAction();

        res.Copy(this);

        return res;
    }

    public SceneItem To()
    {
        return to;
    }

    public SceneItem From()
    {
        return from;
    }
    
    public override void Execute(ActionContext wp)
    {
        SceneItem p = wp.Workspace.GetProject(project);

        // Overwrites the live project with the after snapshot; Compile runs before the redraw and
        // before the preview time is read.
        p.CopyFrom(to);

        p.Compile();
        if (wp.MainOpenedWindow != null)
        {
            LSS.GUI.MainWindow.MainWindow mvp = (LSS.GUI.MainWindow.MainWindow)wp.MainOpenedWindow;
            mvp.Redraw();
        }

        if (wp.NewMainWindow != null)
        {
            // Sets the preview time to the total time reported by the rendering context.
            wp.NewMainWindow.MainWindowModel.PreviewTime = wp.RenderingContext.GetLSD().GetTotalTime();
        }
    }

    public override void InvExecute(ActionContext wp)
    {
        SceneItem p = wp.Workspace.GetProject(project);

        // Mirrors Execute, restoring the before snapshot.
        p.CopyFrom(from);

        p.Compile();
        if (wp.MainOpenedWindow != null)
        {
            LSS.GUI.MainWindow.MainWindow mvp = (LSS.GUI.MainWindow.MainWindow)wp.MainOpenedWindow;
            mvp.Redraw();
        }

        if (wp.NewMainWindow != null)
        {
            wp.NewMainWindow.MainWindowModel.PreviewTime = wp.RenderingContext.GetLSD().GetTotalTime();
        }
    }

    public override void Redo(ActionContext wp)
    {
        // Redo calls no CopyFrom; it only refreshes controls and previews the scene at the stored
        // address.
        if(wp.MainOpenedWindow != null)
        {
            wp.MainOpenedWindow.UpdateControls();
            wp.MainOpenedWindow.OnScenePreview(project);
        }

        if (wp.NewMainWindow != null)
        {
            wp.NewMainWindow.MainWindowModel.PreviewTime = wp.RenderingContext.GetLSD().GetTotalTime();
        }
    }
}
