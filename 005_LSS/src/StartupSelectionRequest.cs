/*
 * Selects startup commands by index in the open windows. The global alias makes
 * StartupCommandSelection another name for this class. Execute turns the stored indexes into
 * command models, then applies them to the last opened window and to the new main window.
 */
global using StartupCommandSelection = StartupSelectionRequest;
using System.Collections.Generic;

public sealed class StartupSelectionRequest : IEditCommand
{
    /// <summary>
    /// When true, Execute calls SelectOnly; when false, it calls Select. The parameterless
    /// constructor leaves it false, while the others default to true.
    /// </summary>
    private bool ctrl;
    private List<int> startupCommandIndexes = new();

    public StartupSelectionRequest()
    {
    }

    public StartupSelectionRequest(int startupCommandIndex, bool ctrl = true)
    {
        this.ctrl = ctrl;
        this.startupCommandIndexes.Add(startupCommandIndex);
    }

    /// <summary>
    /// Items are copied, so later changes to the caller's list do not alter this command.
    /// </summary>
    public StartupSelectionRequest(List<int> startupCommandIndexes, bool ctrl = true)
    {
        this.ctrl = ctrl;
        foreach (int i in startupCommandIndexes)
        {
            this.startupCommandIndexes.Add(i);
        }
    }

    public override string TypeName => "SelectStartupCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        this.ctrl = false;
        this.startupCommandIndexes.Clear();
    }

    public override void Copy(IEditCommand action1)
    {
        this.Clear();

        var action = (StartupSelectionRequest)action1;

        this.ctrl = action.ctrl;
        foreach (int item in action.startupCommandIndexes)
        {
            this.startupCommandIndexes.Add(item);
        }
    }

    public override IEditCommand Clone()
    {
        var action = new StartupSelectionRequest();

        action.Copy(this);

        return action;
    }

    public override void Execute(ActionContext context)
    {
        List<StartupCommandModel> commands = new();

        foreach (int i in this.startupCommandIndexes)
        {
            // Each index must be valid in the Commands list at the time Execute runs.
            commands.Add(context.WEStartupCommands.Commands[i]);
        }

        if (context.LastOpenedWindow is not null)
        {
            var windowContext = context.LastOpenedWindow.WindowContext;

            if (this.ctrl)
                windowContext.SelectOnly(commands);
            else
                windowContext.Select(commands);

            context.LastOpenedWindow.UpdateControls();
        }

        // The new main window is handled separately, so both windows get the same selection when
        // both exist.
        var mainView = context.NewMainWindow;

        if (mainView != null)
        {
            var windowContext = mainView.WindowContext;

            if (this.ctrl)
                windowContext.SelectOnly(commands);
            else
                windowContext.Select(commands);

            // It is necessary to refresh controls in DockWidgets
            (mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }
}
