/// <summary>
/// 
///  REMARKS:
///     Otvorí workspace s jednou bankou.
///
/// </summary>
public sealed class NewWorkspaceAction : IEditCommand
{
    public override string TypeName => "NewWorkspace";
    public override string DisplayName => "New workspace";

    public override string GenerateDescription(ActionContext context) => "New workspace";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Execute(ActionContext context) {
        // The order matters: running operations are stopped and windows closed before the
        // workspace is cleared, and commands are disabled and cleared so none can run against the
        // half-built workspace.
        context.StopUnsafeOperation();

        context.CloseAllWindows();

        if (context.LastOpenedWindow != null) {
            context.LastOpenedWindow.WindowContext.DisableCommands();

            context.LastOpenedWindow.WindowContext.ClearCommands();
        }

        context.Workspace.ClearWorkspace();

        // The new workspace gets one bank, one SD card and one grid marked active. Bank 0 is then
        // selected and no scene is left selected.
        context.Workspace.WEBanks.add(new SceneBank("Bank 1"));
        context.Workspace.WESDCards.add(new SdCard("SD card 1"));
        context.Workspace.WEGrids.add(new FixedGrid() { IsActive = true });

        context.SelBankIndex = 0;
        context.LastSelectedScene = null;

        if (context.LastOpenedWindow != null) {
            var mainWindow = context.MainWindow;

            // Clearing every stored path before UpdateTitle means the title no longer shows the
            // old workspace's file.
            context.Paths.WorkspacePath = "";
            context.Paths.WorkspaceDirectoryPath = "";
            context.Paths.ImportedWorkspacePath = "";
            context.Paths.UserActivatedWorkspaceFilePath = "";

            context.LastOpenedWindow.WindowContext.UpdateTitle();

            // Commands are enabled again only after the workspace and paths are set up, and then
            // the window state and controls are refreshed.
            context.LastOpenedWindow.WindowContext.EnableCommands();

            context.LastOpenedWindow.WindowContext.Reset();
            context.LastOpenedWindow.UpdateControls();
        }


        // A clone of the default render state receives the default pixel range and repeat and then
        // replaces the shared default, so the previous render state object is not changed.
        RenderState2 newchn = context.RenderingMachine.DefaultRC.Clone();
        newchn.FirstPixel = ActionContext.DEFAULT_NO_USER_MAPPING;
        newchn.LastPixel = ActionContext.DEFAULT_NO_USER_MAPPING;
        newchn.Repeat = ActionContext.DEFAULT_NO_USER_REPEAT;

        context.RenderingMachine.DefaultRC = newchn;
    }
}
