/*
 * User control that draws its content with Skia through a custom draw operation. Any change to its
 * bounds invalidates the visual. Render then queues a UCDrawOp, which leases the Skia canvas and
 * hands it to the virtual OnRender. Subclasses extend the virtual hooks, and Init followed by
 * OnInit runs once the control is initialized, while LockManager's write lock is held. Context
 * accessors read from the ApplicationHost singleton.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace LSS.GUI;

public class ChildGLWidget :      UserControl       ,
                                  IChildWidget      ,
                                  IDisposable
{
    IDisposable subscriptionOfBounds;

    int drawingRequest = 0;
    public string     TypeName
    {
        get
        {

            return "";
        }
    }

    public MainViewModel  AppContext
    {
        get
        {
            return ApplicationHost.GetInstance().Context;
        }
    }

    public WindowContext WindowContext
    {
        get
        {
            // Resolves through the most recently opened window, which is not necessarily the
            // window that hosts this control.
            return ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;
        }
    }

    public virtual DALDARELDialogWindow DialogWindow
    {
        get
        {
            return null;
        }
    }

    public ChildGLWidget()
    {
        // Alpha 1 of 255 gives a black background that is practically invisible.
        Background = new SolidColorBrush(new Color(1, 0, 0, 0), 1);
        Initialized += ChildGLWidget_Initialized;
        // The subscription is held so that Dispose can end it; without that, bounds changes would
        // keep calling into a disposed control.
        subscriptionOfBounds = this.GetObservable(BoundsProperty).Subscribe(OnBoundsChanged);
    }

    public void Dispose()
    {
        OnDispose();

        subscriptionOfBounds?.Dispose();

        GC.SuppressFinalize(this);
    }

    protected virtual void OnDispose()
    {
    }

    public virtual void UpdateControls()
    {
    }

    private void OnBoundsChanged(Rect newBounds)
    {
        double width = newBounds.Width;
        double height = newBounds.Height;

        drawingRequest = 15;
        Redraw();
    }

    /// <summary>
    /// InvalidateVisual has to run on the UI thread. Calls from other threads are posted through
    /// the dispatcher and return before the invalidation happens.
    /// </summary>
    public void Redraw()
    {
        if (Dispatcher.UIThread.CheckAccess())
            InvalidateVisual();
        else
        {
            Dispatcher.UIThread.InvokeAsync(() => InvalidateVisual());
        }
    }

    public Avalonia.StyledElement FindParenByType(Type type)
    {
        return FindParenByType(this, type);
    }


    /// <summary>
    /// Checks the starting element first and then walks up the logical Parent chain, returning the
    /// first element of the exact type or a subclass of it, or null at the root. An interface type
    /// never matches, because IsSubclassOf does not test for implemented interfaces.
    /// </summary>
    public static Avalonia.StyledElement FindParenByType(Avalonia.StyledElement currWidget,  Type type)
    {
        while (currWidget != null)
        {
            if (currWidget.GetType() == type || currWidget.GetType().IsSubclassOf(type))
                return currWidget;

            currWidget = currWidget.Parent;
        }

        return null;
    }


    public virtual void Init()
    {
    }

    public virtual void Deinit()
    {
    }

    public virtual void OnInit()
    {
    }

    public virtual void OnDeinit()
    {
    }

    void ChildGLWidget_Initialized(object sender, EventArgs e)
    {
        // Init and OnInit run under the write lock, so any code that takes the same lock cannot
        // run while the control sets itself up.
        using (LockManager.Instance.WriteLock())
        {
            Init();
            OnInit();
        }
    }

    public void Draw()
    {
        if (Dispatcher.UIThread.CheckAccess())
            InvalidateVisual();
        else
        {
            Dispatcher.UIThread.InvokeAsync(() => InvalidateVisual());
        }
    }

    public virtual void OnRender(SKCanvas canvas)
    {
    }

    public override void Render(DrawingContext glContext)
    {
        base.Render(glContext);
        if (drawingRequest < 1)
            drawingRequest = 1;
        // The base rendering is done first, so the custom Skia drawing is queued after it.
        glContext.Custom(new UCDrawOp(this));
    }

    class UCDrawOp : ICustomDrawOperation
    {
        public Rect Bounds => new Rect(0, 0, UC.Bounds.Width, UC.Bounds.Height);

        public ChildGLWidget UC { get; }

        public UCDrawOp(ChildGLWidget UC)
        {
            this.UC = UC;
        }

        /// <summary>
        /// Returning false keeps the draw operation out of input hit testing. Equals returning
        /// false makes each frame's operation count as changed, so it is never skipped as identical
        /// to the previous one.
        /// </summary>
        public bool HitTest(Point p) => false;
        public bool Equals(ICustomDrawOperation other) => false;
        public void Dispose() { }
        public void Render(ImmediateDrawingContext context)
        {
            // If the rendering backend does not expose a Skia lease, nothing is drawn for that
            // frame.
            var leaseFeature = (context).TryGetFeature<ISkiaSharpApiLeaseFeature>();

            if (leaseFeature == null)
                return;

            // The lease ends when Render returns, so OnRender may use the canvas only while the
            // call lasts and must not keep it.
            using var lease = leaseFeature.Lease();
            var canvas = lease.SkCanvas;

            if (canvas == null)
                return;

            UC.OnRender(canvas);
        }
    }
}
