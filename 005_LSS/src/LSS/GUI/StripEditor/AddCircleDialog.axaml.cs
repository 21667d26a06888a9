/*
 * Dialog window that keeps or reverts a pending edit when it closes. Closing by any path other
 * than the OK button undoes the most recent command in the last opened window's context and
 * discards the undone commands, while holding the global write lock. After closing, a one-shot
 * timer schedules clearing focus on that window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Timers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using Avalonia;
using Avalonia.Input;
using Avalonia.Threading;
using NP.Ava.UniDock;
using Color = Avalonia.Media.Color;
using Avalonia.Platform;

namespace LSS.GUI.StripEditor
{
    public partial class AddCircleDialog : Window
    {
        SETAddCircle mpw;

        public AddCircleDialog()
        {
            ShowInTaskbar = false;

            Tool = null;

            this.InitializeComponent();
        }


        public AddCircleDialog(SETAddCircle tool)
        {
            ShowInTaskbar = false;

            Tool = tool;

            this.InitializeComponent();
        }

        public SETAddCircle Tool
        {
            get => mpw;
            set => mpw = value;
        }

        /// <summary>
        /// Set only by the OK button; OnClosed reads it, so closing via Cancel or the window frame
        /// leaves it false and triggers the revert.
        /// </summary>
        bool isOkPressed;

        private void okButton_OnClick(object? sender, RoutedEventArgs args)
        {
            isOkPressed = true;

            this.Close();
        }

        private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (!isOkPressed)
            {
                // The write lock is held until the end of this if block, covering both the undo
                // and the removal.
                using var _ = LockManager.Instance.WriteLock();

                var anyContextWindow =
                    ApplicationController.GetInstance().Context.LastOpenedWindow;

                var lastWindowContext = anyContextWindow.WindowContext;

                lastWindowContext.Undo();

                // Removing the undone commands afterward keeps the reverted step from being
                // redone.
                lastWindowContext.RemoveUndoedCommands();
            }

            base.OnClosed(e);

            // Interval is 1 millisecond and AutoReset is false, so the handler runs once, after
            // closing has finished.
            var focusTimer = new System.Timers.Timer(1f);

            focusTimer.Elapsed += OnClearFocusTimerElapsed;
            
            focusTimer.AutoReset = false;

            focusTimer.Start();
        }

        void OnClearFocusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, so the focus clearing is posted through
            // UiDispatcher.
            UiDispatcher.Post2(state =>
                                {
                                    ((TopLevel) ApplicationController.GetInstance().Context.LastOpenedWindow).FocusManager.ClearFocus();
                                }, null);
        }
    }
}
