using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;

namespace LSS.GUI.StripEditor;

public partial class AddRectangleDialog : Window
{
//-----------------------------------------------------------------
    private SETAddRectangle? rectangleTool;

    private bool isOkPressed = false;
    
//-----------------------------------------------------------------
    public AddRectangleDialog()
    {
        ShowInTaskbar = false; 
        Tool = null;
        InitializeComponent();
        
    }

//-----------------------------------------------------------------

    public AddRectangleDialog(SETAddRectangle tool)
    {
        ShowInTaskbar = false;
        
        // Tool raises no change notification, so it must be set before InitializeComponent for the
        // Tool.* bindings to pick it up.
        Tool = tool;
        
        InitializeComponent();
    }
    
//-----------------------------------------------------------------

    public SETAddRectangle? Tool
    {
        get => rectangleTool;
        set => rectangleTool = value;
    }

//-----------------------------------------------------------------

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // Set before Close so OnClosed sees that OK was chosen and keeps the insert.
        isOkPressed = true;
        
        Close();
    }

//-----------------------------------------------------------------

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

//-----------------------------------------------------------------

    protected override void OnClosed(EventArgs e)
    {
        // Any close without OK, whether through Cancel or the window's own close, reverts the
        // pending insert.
        if (!isOkPressed)
        {
            // The undo changes shared model state, so it runs under the write lock.
            using (LockManager.Instance.WriteLock())
            {
                WindowContext winContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            
                winContext.Undo();

                // Drops the undone insert from history so it cannot be redone.
                winContext.RemoveUndoedCommands();
            }
        }
        
        base.OnClosed(e);
        
        // we need to setup a timer to give it a chance to handle all the deferred actions due to firing events
        // during closing windows - these deffered actions, for example, may return the focus to the dialog
        // that is why we need to clear the focus after the deffered actions come through 
        
        System.Timers.Timer timer = new System.Timers.Timer(1);
        // Elapsed runs on a thread-pool thread, which is why the handler posts to the UI
        // dispatcher.
        timer.Elapsed += OnClearFocusTimerElapsed;
        // Fires once only; the timer is not needed after the focus is cleared.
        timer.AutoReset = false;
        timer.Start();
    }

//-----------------------------------------------------------------------------------

    private void OnClearFocusTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        // clear focus on the main dispatcher thread 
        UiDispatcher.Post2(
            state =>
            {
                ((TopLevel)ApplicationController.GetInstance().Context.LastOpenedWindow).FocusManager.ClearFocus();
            },
            null);
    }
    
}
