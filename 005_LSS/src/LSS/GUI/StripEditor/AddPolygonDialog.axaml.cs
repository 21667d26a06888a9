/*
 * Dialog for adding a polygon with an SETAddPolygon tool. Pressing OK closes it and keeps the
 * change. Any other close undoes the last command in the last opened window's context and drops it
 * from that context. After closing, a one-shot one-millisecond timer posts a focus clear to the UI
 * thread.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using System;
using System.Linq;
using System.Timers;

namespace LSS.GUI.StripEditor
{
    public partial class AddPolygonDialog : Window
    {
        private SETAddPolygon tool;
        /// <summary>
        /// Only the OK button sets this, and OnClosed reads it to decide whether to undo.
        /// </summary>
        private bool isOkPressed;


        public AddPolygonDialog()
        {
            ShowInTaskbar = false;
            Tool = null;
            InitializeComponent();
        }


        public AddPolygonDialog(SETAddPolygon tool)
        {
            ShowInTaskbar = false;
            Tool = tool;
            InitializeComponent();
        }

        public SETAddPolygon Tool { get => tool; set => tool = value; }


        private void okButton_OnClick(object sender, RoutedEventArgs args)
        {
            isOkPressed = true;
            this.Close();
        }

        private void cancelButton_OnClick(object sender, RoutedEventArgs args)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (!isOkPressed)
            {
                // Both steps run under one write lock, so the undone command is removed and cannot
                // be redone.
                using (LockManager.Instance.WriteLock())
                {
                    var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                    windowContext.Undo();
                    windowContext.RemoveUndoedCommands();
                }
            }

            base.OnClosed(e);

            // prevent the cell from being selected when enter is pressed
            // need this timer because without it, we get the enter
            // press AFTER the focuse is cleared and this reselects
            // the cell...
            var timer = new System.Timers.Timer(1);
            timer.Elapsed += OnClearFocusTimerElapsed;
            timer.AutoReset = false;
            timer.Start();
        }

        private void OnClearFocusTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            // Timer Elapsed runs on a thread-pool thread, so the focus clear is posted to the UI
            // dispatcher.
            UiDispatcher.Post2((state) =>
            {
                var mainWindow = (TopLevel)ApplicationController.GetInstance().Context.LastOpenedWindow;
                mainWindow.FocusManager.ClearFocus();
            }, null);
        }
    }
}
