/*
 * Lets the user pick one .wav file and, if it differs from the command's current sound path, asks
 * the application controller to set the SoundFilePath slot. Window mouse events stay off from when
 * the dialog opens until the request finishes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Commands.Controls;
using FenbeRa;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands
{
    public partial class PlaySoundUC : CommandUC
    {
        public PlaySoundUC(
            IEditCommand command,
            ActionKind cmdActionType) :
            base(command, cmdActionType)
        {
            InitializeComponent();
        }

        private async void browseButton_OnClick(object? sender, RoutedEventArgs args)
        {
            // The finally block turns them back on whether the dialog is cancelled, the path is
            // unchanged, or execution throws.
            this.WindowContext.DisableMouseEvent();

            try
            {
                var openWinDlg = new OpenFileDialog();
                openWinDlg.Title = "Open sound file";
                openWinDlg.Filters.Add(new FileDialogFilter() { Name = "Sound file", Extensions = { "wav" } });

                var paths = await openWinDlg.ShowAsync(ParentWindow);
                // A null result means the dialog was cancelled, and any selection other than
                // exactly one file is ignored.
                if (paths != null && paths.Length == 1)
                {
                    // The lock is held to the end of this if block, so the path comparison and the
                    // execution run under one lock, and the early return releases it.
                    using var _ = LockManager.Instance.WriteLock();
                    var filePath = paths[0];
                    if (filePath == PlaySoundCmd.SoundFilePath)
                    {
                        return;
                    }

                    // The request uses the context's entity for Command, not Command itself.
                    var cmd = ApplicationController.GetInstance().Context.GetEntity(Command);

                    var actionParams = new CommandRequest(
                        cmd,
                        CmdActionDataSlot.SoundFilePath,
                        filePath);

                    ApplicationController.GetInstance().ExecuteCommand(
                        actionParams, ActionType, true, false);
                }
            }
            finally
            {
                this.WindowContext.EnableMouseEvent();
            }
        }

        /// <summary>
        /// The as cast gives null instead of throwing when Command is not a PlaySound.
        /// </summary>
        private PlaySound PlaySoundCmd =>
            this.Command as PlaySound;
    }
}
