/*
 * Base reactive user control bound to MainViewModel that finds its host window, locates ancestors
 * by type and cleans up when it leaves the logical tree. On detaching it calls the OnClosing hook,
 * disposes the view model if the view model is disposable, and then unsubscribes. Because of that
 * last step, cleanup runs only on the first detach. Dispose only calls the OnDispose hook.
 */
using System;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Avalonia.Platform;
using Avalonia;
using NP.Ava.UniDock;
using SkiaSharp;
using Avalonia.Input;
using FenbeRa.SystemUtils;


namespace LSS.GUI;

public class ChildWidget :      ReactiveUserControl<MainViewModel>,
                                IChildWidget,
                                IDisposable
{
    public         string         TypeName
    {
        get
        {

            return "";
        }
    }

    public WindowContext WindowContext
    {
        get
        {
            return ParentWindow.WindowContext;
        }
    }

    public         MainViewModel  AppContext
    {
        get
        {
            return ApplicationHost.GetInstance().Context;
        }
    }

    public virtual DALDARELDialogWindow DialogWindow
    {
        get
        {
            return null;
        }
    }

    public DALDARELWindow ParentWindow
    {
        get
        {
            // Falls back to the last opened window while the control has no visual root or its
            // root is not a DALDARELWindow.
            return VisualRoot as DALDARELWindow ?? ApplicationHost.GetInstance().Context.LastOpenedWindow ;
        }
    }

    protected virtual void OnDispose()
    {
    }

    public ChildWidget()
    {
        DetachedFromLogicalTree += OnClosingEvent;
    }

    private void OnClosingEvent(object? sender, Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        Console.WriteLine("UserControl is closing. Performing cleanup...");
        OnClosing();
        // The cast to object lets the pattern test for IDisposable on the view model's runtime
        // type.
        if ((object)ViewModel is IDisposable disposable)
            disposable.Dispose();
        // Removing the handler means that if the control is reattached and detached again,
        // OnClosing is not called and the view model is not disposed a second time.
        DetachedFromLogicalTree-= OnClosingEvent;
    }

    public virtual void OnClosing()
    {

    }
    public void Dispose()
    {
        OnDispose();

        GC.SuppressFinalize(this);
    }

    private void Resize(Size size)
    {
    }

    public          virtual   void Redraw()
    {
    }

    public virtual void UpdateControls()
    {
    }

    /// <summary>
    /// If there is no DockWidget among the ancestors, the call does nothing.
    /// </summary>
    public void CenterDialogInParent(Window dialogWindow)
    {

        (this.FindParenByType(typeof(DockWidget)) as DockWidget)?.CenterDialogInParent(dialogWindow);
    }

    public Avalonia.StyledElement FindParenByType(Type type)
    {
        return FindParenByType(this, type);
    }

    /// <summary>
    /// Starts with the given element and returns the first element on the Parent chain whose type
    /// equals or derives from the given type, or null.
    /// </summary>
    public static Avalonia.StyledElement FindParenByType(Avalonia.StyledElement currWidget, Type type)
    {
        while (currWidget != null)
        {
            if (currWidget.GetType() == type || currWidget.GetType().IsSubclassOf(type))
                return currWidget;

            currWidget = currWidget.Parent;
        }

        return null;
    }

    /// <summary>
    /// Uses IsSubclassOf, so only types derived from DALDARELWindow match and an element whose type
    /// is exactly DALDARELWindow is passed over. The do-while loop checks the control itself before
    /// its parents.
    /// </summary>
    public DALDARELWindow FindParentWindow()
    {
        var parent = (Avalonia.StyledElement) this;

        do
        {
            if (parent.GetType().IsSubclassOf(typeof(DALDARELWindow)))
                return (DALDARELWindow)parent;

            parent = parent.Parent;

        }
        while (parent != null);

        return null;
    }
}
