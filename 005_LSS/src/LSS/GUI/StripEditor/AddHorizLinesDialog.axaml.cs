/*
 * Dialog for the horizontal-lines tool: OK closes and keeps its changes, while Cancel or any other
 * close calls Undo on the context of the last opened window and removes the undone commands. After
 * closing, a one-shot timer schedules clearing that window's focus.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.GUI.StripEditor;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using Timer = System.Timers.Timer;

namespace LSS.GUI.StripEditor;

public partial class AddHorizLinesDialog : Window
{
    private SETAddHorizLines _tool;

    public SETAddHorizLines Tool
    {
        get { return _tool; }
        set { _tool = value; }
    }

    /// <summary>
    /// Set only by the OK button; OnClosed reads it to decide whether to revert.
    /// </summary>
    private bool  isOkPressed = false;

    public AddHorizLinesDialog()
    {
        ShowInTaskbar = false;
        Tool = null;
        this.InitializeComponent();
    }

    public AddHorizLinesDialog(SETAddHorizLines tool)
    {
        ShowInTaskbar = false;
        Tool = tool;
        this.InitializeComponent();
    }    

    private void okButton_OnClick(object sender, RoutedEventArgs args)
    {
        isOkPressed = true;
        Close();

    }

    private void cancelButton_OnClick(object sender, RoutedEventArgs args)
    {
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        if(!isOkPressed)
        {
            WindowContext contextToUndo;
            // Undo and RemoveUndoedCommands both run while the same write lock is held.
            using (LockManager.Instance.WriteLock())
            {
                var topWindowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                contextToUndo = topWindowContext;

                contextToUndo.Undo();
                contextToUndo.RemoveUndoedCommands();
            }
        }
        base.OnClosed(e);

        //We need to clear Focus because of some bugs with UniDock
        Timer timer = new Timer(1);
        timer.Elapsed += OnClearFocusTimerElapsed;
        // With AutoReset false the timer fires once, about 1 ms after closing.
        timer.AutoReset = false;
        timer.Start();
    }

    private void OnClearFocusTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Elapsed runs on a thread-pool thread, so the focus clear is posted to the UI dispatcher.
        UiDispatcher.Post2(state => { ((TopLevel)ApplicationController.GetInstance().Context.LastOpenedWindow).FocusManager.ClearFocus(); }, null);
    }
}
