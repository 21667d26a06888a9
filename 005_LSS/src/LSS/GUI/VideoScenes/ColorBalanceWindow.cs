/*
 * A color balance editing window whose closing logic decides whether the edits made in it are
 * kept. Each constructor builds the window model, either empty or for a color balance set tied to
 * a video element or an output strip. The OK and Cancel buttons, or the answer to an
 * unsaved-changes prompt, set the two flags. OnClosing uses these flags to skip or show that
 * prompt. OnClosed then bundles all edits into one command, reverts them, and raises Saved with
 * that command only when OK was chosen.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using NP.Ava.UniDock;
using FenbeRa.SystemUtils;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia;

// ReSharper disable InconsistentNaming

namespace LSS.GUI.VideoScenes
{
    public partial class ColorBalanceWindow : LSSWindow
    {
        public delegate void SavedEventHandler(IEditCommand cmd);
        /// <summary>
        /// With no handler attached, closing neither prompts nor builds a command; the window just
        /// closes.
        /// </summary>
        public event SavedEventHandler? Saved;

        /// <summary>
        /// Once either flag is set, OnClosing lets the window close without asking. okClickPressed
        /// alone decides whether Saved is raised.
        /// </summary>
        private bool okClickPressed;
        private bool cancelClickPressed;

        public ColorBalanceWindow()
        {
            model = new ColorBalanceWindowModel();

            Init();

            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent(loadXaml: true);
        }

        public ColorBalanceWindow(ColorBalanceSet colorBalances, VideoElementRef videoAdjustmentsAddr)
        {
            model = new ColorBalanceWindowModel(colorBalances, videoAdjustmentsAddr);

            Init();

            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent(loadXaml: true);
        }

        public ColorBalanceWindow(ColorBalanceSet colorBalances, ElementKey outputStripAddr)
        {
            model = new ColorBalanceWindowModel(colorBalances, outputStripAddr);

            Init();

            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent(loadXaml: true);
        }

        public override RootDockGroup? RootDockGroup => null;

        public ColorBalanceWindowModel? ColorBalanceWindowModel => WindowModel as ColorBalanceWindowModel;

        /// <summary>
        /// Refreshes each of the six docked panels from the current model state.
        /// </summary>
        public override void UpdateControls()
        {
            cbConfigurationDockWindow.UC.UpdateControls();
            cbSettingsDockWindow.UC.UpdateControls();
            cbRedDockWindow.UC.UpdateControls();
            cbGreenDockWindow.UC.UpdateControls();
            cbBlueDockWindow.UC.UpdateControls();
            cbWhiteDockWindow.UC.UpdateControls();
        }

        /// <summary>
        /// Returning true lets the close go ahead; returning false keeps the window open.
        /// </summary>
        protected override async Task<bool> OnClosing()
        {
            if (Saved == null)
                return true;

            if (okClickPressed || cancelClickPressed)
                return true;

            bool somethingChanged;

            using (LockManager.Instance.WriteLock())
            {
                // The change state is read under the shared write lock, the same lock the answer
                // handling below takes.
                somethingChanged = WindowContext.ChangesDetected;
            }
            if (somethingChanged)
                return await ShowMsgBoxOfSomethingHasBeenChanged();

            return true;
        }

        private async Task<bool> ShowMsgBoxOfSomethingHasBeenChanged()
        {
            var msBox = MessageBoxManager
                .GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = "Something has been changed.\nDo you really want to save it?",
                    ButtonDefinitions = ButtonEnum.YesNoCancel,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
                });

            // An answer of Yes, No or Cancel is matched below. Any other result, such as
            // dismissing the dialog, sets no flag and still returns true. The window then closes,
            // its edits are reverted, and Saved is not raised.
            var res = await msBox.ShowWindowDialogAsync(this);

            using (LockManager.Instance.WriteLock())
            {
                var p = AppContext.SceneForEdit;

                if (res == ButtonResult.Yes) // "Yes"
                {
                    okClickPressed = true;
                }
                else if (res == ButtonResult.No) // "No"
                {
                    cancelClickPressed = true;
                }
                else if (res == ButtonResult.Cancel) // "Cancel"
                {
                    // Cancel aborts the close and leaves both flags unset, so a later close
                    // prompts again.
                    return false;
                }
            }

            return true;
        }

        protected override void OnClosed()
        {
            if (Saved == null)
            {
                base.OnClosed();
                return;
            }

            // The command has to be built before UndoAll, while the edits are still recorded in
            // the context.
            var cmd = WindowContext.GenerateAllCommandsToOneMultiCommand();

            // The live edits are reverted on every outcome. On OK they survive only as the command
            // handed to Saved.
            WindowContext.UndoAll();

            if (okClickPressed)
            {
                // If nothing was edited, no empty command is raised even after OK.
                if (cmd.Commands.Count > 0)
                    Saved(cmd);
            }

            base.OnClosed();
        }
        
        private void okButton_OnClick(object? sender, RoutedEventArgs args)
        {
            // Setting the flag before Close makes OnClosing return true without showing the
            // prompt.
            okClickPressed = true;
            Close();
        }

        private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            cancelClickPressed = true;
            Close();
        }
    }
}
