/*
 * Acts as a window for a vertical-lines tool in which the OK button only marks acceptance and
 * closes. Closing any other way undoes and discards the last command in the last opened window's
 * context. After closing, a one-shot timer posts a focus clear to that window through the UI
 * dispatcher.
 */
using System;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using EventArgs = System.EventArgs;

namespace LSS.GUI.StripEditor
{
    public partial class AddVertLinesDialog : Window
    {
        private SETAddVertLines tool;
        /// <summary>
        /// Only the OK handler sets this, and OnClosed reads it to decide whether to revert.
        /// </summary>
        private bool isOkPressed = false;
        
        
        public AddVertLinesDialog()
        {
            ShowInTaskbar = false;
            Tool = null;
            
            InitializeComponent();
        }

        public AddVertLinesDialog(SETAddVertLines tool)
        {
            ShowInTaskbar = false;
            Tool = tool;

            InitializeComponent();
        }
        
        public SETAddVertLines Tool
        {
            get => this.tool;
            set => this.tool = value;
        }

        private void okButton_OnClick(object? sender, RoutedEventArgs args)
        {
            isOkPressed = true;
            Close();
        }

        private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            Close();
        }
        
        protected override void OnClosed(EventArgs e)
        {
            if (!isOkPressed)
            {
                // The undo and purge both run while holding LockManager's write lock.
                using (LockManager.Instance.WriteLock())
                {
                    WindowContext windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

                    windowContext.Undo();
                    // Dropping the undone commands keeps a cancelled edit from being redone later.
                    windowContext.RemoveUndoedCommands();
                }
            }
            
            base.OnClosed(e);

            // AutoReset false makes this fire once, and Elapsed runs off the UI thread, hence the
            // dispatcher post.
            Timer clearFocusTimer = new Timer(1);
            clearFocusTimer.Elapsed += OnClearFocusTimerElapsed;
            clearFocusTimer.AutoReset = false;
            clearFocusTimer.Start();
        }

        private void OnClearFocusTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            UiDispatcher.Post2(state =>
            {
                ((TopLevel) ApplicationController.GetInstance().Context.LastOpenedWindow).FocusManager!.ClearFocus();
            }, null);
        }
    }
}
