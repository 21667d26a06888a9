using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LSS.GUI
{
    /// <summary>
    /// Base class for all dockable widgets
    /// </summary>
    public class DockWidget : ReactiveUserControl<ActionContext>,
                                       IDisposable
    {
        ParentDockWindow parentDockWindow;

        bool isHovered;
        /// <summary>
        /// Parameterless constructor for the XML Designer
        /// </summary>
        public DockWidget()
        {
            // Registration with McpBridge happens only while the application controller reports it
            // is busy.
            if (ApplicationController.IsBusy())
            {
                McpBridge.RegisterComponent(this);
            }

            // Every widget shares the one application-wide context as its view model.
            this.ViewModel = ApplicationController.GetInstance().Context;
            // Init, and so OnInit, runs from the Initialized event, not from the constructor.
            // Subclass fields set in their own constructors are therefore ready by the time OnInit
            // runs.
            this.Initialized += DockWidget_Initialized;
        }


        public ParentDockWindow ParentDockWindow
        {
            get
            {
                return this.parentDockWindow;
            }
            set
            {
                if (this.parentDockWindow == value)
                    return;

                this.parentDockWindow = value;
            }
        }

        /// <summary>
        /// parent window
        /// </summary>
        public LSSWindow ParentWindow
        {
            get
            {
                LSSWindow window = null;

                // Falls back to the last opened window when the widget is not yet attached to an
                // LSSWindow visual root. This includes before it is shown or while it is being
                // moved between windows.
                if (this.GetVisualRoot() is LSSWindow foundParentMainWindow)
                    window = foundParentMainWindow;
                else
                window = ApplicationController.GetInstance().Context.LastOpenedWindow;

                return window;
            }
        }

 
        /// <summary>
        /// title of the widget (optinal)
        /// </summary>
        public virtual string TitleName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// type name of the widget (optinal)
        /// </summary>
        public virtual string TypeName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Should the help button be shown?
        /// </summary>
        public virtual bool IsHelpVisible
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// shortcut to the application context
        /// </summary>
        public ActionContext AppContext
        {
            get
            {
                return ApplicationController.GetInstance().Context;
            }
        }

        /// <summary>
        /// Window's context (all widgets in the same top level ("main" or "document") window
        /// will have the same context
        /// </summary>
        public WindowContext WindowContext
        {
            get
            {
                // Stays null only if both the visual root lookup and the LastOpenedWindow fallback
                // give nothing.
                if (this.ParentWindow == null)
                    return null;

                return this.ParentWindow.WindowContext;
            }
        }

        public bool IsHovered
        {
            get
            {
                return this.isHovered;
            }
        }

        /// <summary>
        /// read from other controls (from the settings or from main window)
        /// </summary>
        public virtual void UpdateControls()
        {
        }



        /// <summary>
        /// is true, if it is allowed to remove/hide this widget while the app is running
        /// </summary>
        public virtual bool IsClosingEnabled()
        {
            return true;
        }


        /// <summary>
        /// called once when the dockWidget inits for the first time. Can be called multiple times, when the dockWidget is dragged around.
        /// </summary>
        public void Init()
        {
            this.OnInit();
        }

        /// <summary>
        /// called when the dockWidget is removed. Can be called multiple times, when the dockWidget is dragged around.
        /// </summary>
        public void Deinit()
        {
            this.OnDeinit();
        }

        /// <summary>
        /// called before the underlying Window of the dockWidget is closed. Will be called exactly once per dockWidget.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        public virtual void Docked()
        {

        }

        public virtual void Undocked()
        {


        }

        /// <summary>
        /// Will find the nearest element (this one or a parent) of the given type.
        /// </summary>
        /// <param name="currWidget"></param>
        /// <param name="type">type that we hav to find</param>
        /// <returns></returns>
        public static StyledElement FindParenByType(StyledElement currWidget, Type type)
        {
            while (currWidget != null)
            {
                Type foundType = currWidget.GetType();

                // Matches the exact type or a subclass of it, but not an interface the element
                // only implements. Walks logical parents, not visual ones, starting with the
                // element itself.
                if (foundType == type || foundType.IsSubclassOf(type))
                    return currWidget;
                else
                    currWidget = currWidget.Parent;
            }

            return null;
        }



        private void DockWidget_Initialized(object sender, EventArgs e)
        {
            this.Init();
        }

        /// <summary>
        /// called once when the dockWidget inits for the first time. Can be called multiple times, when the dockWidget is dragged around.
        /// </summary>
        protected virtual void OnInit()
        {
        }
        /// <summary>
        /// called when the dockWidget is removed. Can be called multiple times, when the dockWidget is dragged around.
        /// </summary>
        protected virtual void OnDeinit()
        {
        }



        public virtual void OnHelp()
        {

        }

        public void Redraw()
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                this.InvalidateVisual();
            }
            else
            {
                // InvalidateVisual must run on the UI thread. From other threads it is queued
                // without waiting, so the redraw happens after Redraw has returned.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    this.InvalidateVisual();
                });
            }
        }

        /// <summary>
        /// centers the dialog on this widget once the dialog is shown
        /// </summary>
        /// <param name="dialogWindow"></param>
        public void CenterDialogInParent(Window dialogWindow)
        {
            if (dialogWindow.IsVisible)
            {
                // Posted at Render priority so the dialog's Bounds are measured before they are
                // read. Called too early, they may still be zero.
                Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
                return;
            }

            // The handler removes itself on the first Opened event, so centering happens once per
            // call. This keeps the dialog from holding a reference to this widget afterwards.
            EventHandler onOpened = null;
            onOpened = (sender, e) =>
            {
                dialogWindow.Opened -= onOpened;

                Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
            };
            dialogWindow.Opened += onOpened;
        }

        private void CenterDialogOnWidget(Window dialogWindow)
        {
            // Find the top-level window (main window) that contains this widget
            var topLevel = TopLevel.GetTopLevel(this) as Window;
            if (topLevel == null)
                return;

            double bottomMargin = 65;

            // Determine the screen the dialog is currently on
            var screen = topLevel.Screens.ScreenFromWindow(dialogWindow) ?? topLevel.Screens.Primary;
            if (screen == null)
                return;

            var workingArea = screen.WorkingArea;

            var widgetPosition = this.PointToScreen(new Point(0, 0));

            // Bounds are in device-independent units, while PointToScreen and Window.Position are
            // in pixels. All sizes are multiplied by this factor so the centering math uses one
            // unit. At 150% scaling, a 200-unit wide widget counts as 300 px.
            double scaling = topLevel.RenderScaling; // Up-scaling factor used for screen

            // Get the dialog size in pixels
            var dialogWidth = dialogWindow.Bounds.Width * scaling;
            var dialogHeight = dialogWindow.Bounds.Height * scaling;
            var widgetWidth = this.Bounds.Width * scaling;
            var widgetHeight = this.Bounds.Height * scaling;

            // Center it on the widget
            var x = widgetPosition.X + (widgetWidth - dialogWidth) / 2;
            var y = widgetPosition.Y + (widgetHeight - dialogHeight) / 2;

            // Keep the bottom above the margin and clamp horizontally to the working area
            y = Math.Min(y, workingArea.Height - dialogHeight - bottomMargin);
            // Clamps so the dialog's right edge stays inside the working area, and its left edge
            // stays at or right of the working area's left side. If the dialog is wider than the
            // working area, the upper bound falls below the lower one. Math.Clamp then throws
            // ArgumentException.
            x = Math.Clamp(x, workingArea.X, workingArea.X + workingArea.Width - dialogWidth);

            // Apply position
            dialogWindow.Position = new PixelPoint((int)Math.Round(x), (int)Math.Round(y));
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // Set after the base handler runs, and cleared on exit. It only records the last enter
            // or exit event the control received.
            this.isHovered = true;
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            this.isHovered = false;
        }
    }
}
