/*
 * A reactive user control bound to an ActionContext that finds its hosting LSSWindow, finds
 * ancestors by type and cleans up when removed from the logical tree. On detach it runs the
 * OnClosing hook, disposes the view model if it is disposable, and unsubscribes its handler so the
 * cleanup runs once. Subclasses override the empty hooks for closing, disposing, redrawing and
 * updating controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Raw;
using Avalonia.LogicalTree;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using LSS.Dialogs;
using FenbeRa.SystemUtils;

namespace LSS.GUI;

using System;
using System.ComponentModel.DataAnnotations;
using LSS;
using LSS.Annotations;



[UsedImplicitly]
public class ChildWidget:ReactiveUserControl<ActionContext>, IChildWidget 
{
    public string TypeName => "";
    public WindowContext WindowContext => ParentWindow.WindowContext;

    public ActionContext AppContext => ApplicationController.GetInstance().Context;

    public virtual LSSDialogWindow? DialogWindow => null;
    
    public LSSWindow ParentWindow
    {
        get
        {
            // The visual root is an LSSWindow only once the control is shown in one; before that,
            // or under another kind of root, the last opened window is used.
            LSSWindow? lasOpenedWindow = VisualExtensions.GetVisualRoot(this) as LSSWindow;

            return 
            lasOpenedWindow ?? 
               ApplicationController.GetInstance().Context.LastOpenedWindow;
        }
    } 
   
   
    public ChildWidget() => DetachedFromLogicalTree += OnClosingEvent;
   
    
    protected virtual void OnDispose(){}

    private void OnClosingEvent(object? sender, LogicalTreeAttachmentEventArgs e)
    {
        Console.WriteLine("UserControl is closing. Performing cleanup...");
        OnClosing();
      
        if (base.ViewModel is IDisposable disposable)
        {
            disposable.Dispose();
        } 

        // Removing the handler stops a later detach from disposing the same view model again.
        DetachedFromLogicalTree -= OnClosingEvent;
    }

    public virtual void OnClosing() { }

    public void Dispose() 
    {
        OnDispose();
        GC.SuppressFinalize(this);
    }

    private void Resize(Size size)
    {

    }

    public virtual void Redraw()
    {
    }

    public virtual void UpdateControls() { }

    public void CenterDialogInParent(Window dialogWindow)
    {
        // When there is no DockWidget ancestor, the call does nothing.
        var parentDockWidget = FindParenByType(typeof(DockWidget)) as DockWidget;
        parentDockWidget?.CenterDialogInParent(dialogWindow);
    }

    public StyledElement? FindParenByType(Type type) => FindParenByType(this, type);

    /// <summary>
    /// Returns currWidget itself if it matches; otherwise it climbs Parent until an element matches
    /// or the chain ends with null.
    /// </summary>
    public static StyledElement? FindParenByType(StyledElement? currWidget, Type type)
    {
        if (currWidget == null)
            return null;
        while (currWidget != null && currWidget.GetType() != type && !currWidget.GetType().IsSubclassOf(type))
        {
            currWidget = currWidget.Parent;
        }

        return currWidget;
    }
    public LSSWindow? FindParentWindow()
    {
        StyledElement? currentWidget = this;
        
        while (currentWidget != null)
        {
            // IsSubclassOf is false for an exact LSSWindow instance, so only derived window types
            // end the walk; reaching an element with no parent returns null.
            if (currentWidget.GetType().IsSubclassOf(typeof(LSSWindow)))
                return (LSSWindow)currentWidget;
            
            currentWidget = currentWidget.Parent;
        }
        
        return null;  
    }

}
