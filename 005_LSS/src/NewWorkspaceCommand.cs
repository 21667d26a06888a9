/*
 * Resets the application to a fresh, unsaved workspace. This is an Edit-kind command shown as "New
 * workspace". Execute stops playback and sound first. It disables and clears the last window's
 * commands, reinitialises the workspace, and adds one bank, one SD card and one active grid, then
 * selects bank 0. It clears the stored workspace paths, re-enables commands, refreshes the window,
 * and finally resets the default rendering state.
 */
global using NewWorkspaceAction = NewWorkspaceCommand;
using LSS.GUI.MainWindow;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;

public sealed class NewWorkspaceCommand : CommandBase2
{
    public override string TypeName
    {
        get
        {
            return "NewWorkspace";
        }
    }

    public override string DisplayName
    {
        get
        {
            return "New workspace";
        }
    }

    public override string GenerateDescription(MainViewModel context)
    {
        return "New workspace";
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }


    public override void Execute(MainViewModel context)
    {
        context.StopAllSounds();
        context.ClearTimelinePlayers();

        if (context.LastOpenedWindow != null)
        {
            // Commands stay disabled while the workspace is rebuilt. They are turned back on only
            // in the second block, which runs under the same LastOpenedWindow check.
            context.LastOpenedWindow.WindowContext.DisableCommands();
            context.LastOpenedWindow.WindowContext.ClearCommands();
        }

        context.Workspace.Init();

        // After Init a single bank is added, which makes the SelBankIndex of 0 below valid.
        context.Workspace.WEBanks.AddBank(new SceneBank("Bank 1"));

        context.Workspace.WESDCards.AddSDCard(new ExportSettings("SD card 1"));

        context.Workspace.WEGrids.AddGrid(new DefaultGrid2()
        {
            IsActive = true
        });

        context.SelBankIndex = 0;

        context.NewMainWindow?.BanksUC?.SyncBankContent();

        context.LastSelectedScene = null;

        if (context.LastOpenedWindow != null)
        {
            // The property is read only for its side effect, and its value is discarded.
            _ = context.MainWindow;

            context.Paths.WorkspacePath = "";
            context.Paths.WorkspaceDirectoryPath = "";
            context.Paths.ImportedWorkspacePath = "";
            context.Paths.UserActivatedWorkspaceFilePath = "";

            context.LastOpenedWindow.WindowContext.UpdateTitle();

            context.LastOpenedWindow.WindowContext.EnableCommands();
            context.LastOpenedWindow.WindowContext.Reset();

            context.LastOpenedWindow.UpdateControls();
        }

        // The default state is cloned, changed and then assigned back, so the previous DefaultRC
        // object itself is never modified.
        ClipState rend_cont = context.RenderingMachine.DefaultRC.CloneState();

        rend_cont.sourceIndex = MainViewModel.DefaultTimelineLength;
        rend_cont.sourceSubIndex = MainViewModel.DefaultTimelineLength;

        rend_cont.zoomLevel = MainViewModel.DefaultPreviewRate;
        context.RenderingMachine.DefaultRC = rend_cont;
    }
}
