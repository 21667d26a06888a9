/*
 * A user control that draws itself with SkiaSharp. A redraw request becomes InvalidateVisual on
 * the UI thread, Avalonia then calls Render, and Render queues a custom draw operation that leases
 * the Skia canvas and passes it to the overridable OnRender. A Bounds subscription triggers a
 * redraw on each size change. Initialization runs Init and then OnInit under the shared write
 * lock, and Dispose calls the OnDispose hook before ending the subscription.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Raw;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Threading;
using LSS.Dialogs;
using SkiaSharp;
using System;


namespace LSS.GUI;

using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using LSS;
using LSS.Annotations;

using FenbeRa.SystemUtils;

[UsedImplicitly]
public class ChildGLWidget:UserControl, IChildWidget

{   
    public string TypeName => "";

    public ActionContext AppContext =>  ApplicationController.GetInstance().Context;

    public WindowContext WindowContext => ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

    /// <summary>
    /// Kept so Dispose can end the Bounds subscription created in the constructor.
    /// </summary>
    IDisposable subscriptionOfBounds;

    public virtual LSSDialogWindow? DialogWindow => null; 
   
    public ChildGLWidget()
    {
       // A non-null background, even with an alpha of 1 out of 255, makes the whole control area
       // take part in hit testing.
       Background = new SolidColorBrush(new Color(1, 0, 0, 0));   // almost transparent.
       

       Initialized += ChildGLWidget_Initialized;
       // Bounds changes on every resize, so each size change schedules a redraw through
       // OnBoundsChanged.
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

    int drawingRequest = 0;

    

    private void OnBoundsChanged(Rect newBounds)
    {
        drawingRequest = 15;
        Redraw();
        
    }

    public void Redraw()
    {
        // InvalidateVisual must run on the UI thread; from another thread the call is posted and
        // not awaited, so Redraw can return before the repaint is queued.
        if (Dispatcher.UIThread.CheckAccess())
        {
            InvalidateVisual();
        }
        else
        {
            _ = Dispatcher.UIThread.InvokeAsync(() => InvalidateVisual());

        }

    }

    public StyledElement? FindParenByType(Type type) => FindParenByType(this, type);

    /// <summary>
    /// Starts at the element itself and climbs the logical Parent chain, returning the first
    /// element whose type is type or derives from it, or null once past the root; e.g. a widget
    /// inside a DockWidget given typeof(DockWidget) returns that DockWidget.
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


    public virtual void Init() { }
    public virtual void Deinit() { }
    public virtual void OnInit() { }
    public virtual void OnDeinit() { }

    private void ChildGLWidget_Initialized(object? sender, EventArgs e)
    {

        // The write lock is held for both Init and OnInit and released when the method returns.
        using var _ = LockManager.Instance.WriteLock();

           
            Init();
            OnInit();
        
        
    }

    #region Drawing

  
    /// <summary>
    /// Behaves like Redraw: runs directly on the UI thread and posts from other threads.
    /// </summary>
    public void Draw()
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            InvalidateVisual();
        }
        else
        {
            _ = Dispatcher.UIThread.InvokeAsync(() => InvalidateVisual());

        }
    }
    public virtual void OnRender(SKCanvas canvas)
    {

    }

    public override void Render(DrawingContext glContext)
    { 
        base.Render(glContext);
        
        if(drawingRequest < 1)
            drawingRequest = 1;

        // A new operation is created for each render pass, and Avalonia runs it later with the
        // renderer's drawing context.
        glContext.Custom(new UCDrawOp(this));
   }
    
    private class UCDrawOp : ICustomDrawOperation
    {
        private readonly ChildGLWidget _uc;

        public UCDrawOp(ChildGLWidget UC)
        {
            _uc = UC;
        }

        public Rect Bounds => new(0, 0, UC.Bounds.Width, UC.Bounds.Height); 
        public ChildGLWidget UC => _uc;

        public bool HitTest(Point p) => false; 
        /// <summary>
        /// Returning false means no new operation counts as equal to the previous one, so the
        /// content is drawn again each pass.
        /// </summary>
        public bool Equals(ICustomDrawOperation other) => false;
       
        public void Dispose() { }
        
        public void Render(ImmediateDrawingContext context)
        {
            // The lease feature is absent when the renderer is not Skia-based, and then nothing is
            // drawn.
            var lease = context.TryGetFeature<ISkiaSharpApiLeaseFeature>();
            if (lease == null) return;
              // The lease ends when Render returns, so OnRender must not keep the canvas past its
              // own call.
              using var skia = lease.Lease();
            var canvas = skia.SkCanvas;

            if (canvas == null)
                return; 
            UC.OnRender(canvas);
        }
    }


    #endregion
}
