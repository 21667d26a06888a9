/*
 * Base control for dockable panels: each instance takes the application-wide MainViewModel as its
 * view model, and when Avalonia raises Initialized it runs Init, which calls the overridable
 * OnInit. Subclasses override the virtual hooks and properties, whose base versions do nothing or
 * return empty or fixed defaults. Deinit and Dispose only forward to their hooks, so callers must
 * invoke them explicitly. The class also tracks pointer hover, marshals redraws onto the UI thread
 * and places dialogs over the widget's own area rather than the whole window.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using System;
using System.Linq;
using Avalonia;

namespace DALDAREL.GUI
{
    public class DockWidget : ReactiveUserControl<MainViewModel>, IDisposable
    {
        private ParentDockWindow? parentDockWindow = null;
        private bool isHovered = false;

        public DockWidget()
        {
            // Registration is skipped while the host is not initialized, yet the ViewModel
            // assignment below still calls ApplicationHost.GetInstance().
            if (ApplicationHost.IsInitialized())
            {
                McpCommands.RegisterComponent(this);
            }

            ViewModel = ApplicationHost.GetInstance().Context;
         
            // Init runs from the Initialized event, not from the constructor, so OnInit overrides
            // run only after Avalonia has raised Initialized for this control.
            Initialized += DockWidget_Initialized;

            

        }
        public ParentDockWindow? ParentDockWindow
        {
            get { return parentDockWindow; }
            set
            {
                // Assigning the same instance again is a no-op.
                if (this.parentDockWindow == value)
                    return;
                this.parentDockWindow = value;
            }
        }

        public   DALDARELWindow? ParentWindow
        {
            get 
            {
                // Outside a DALDARELWindow visual root this falls back to the last opened window.
                DALDARELWindow? retVal = VisualRoot as DALDARELWindow;
                if(retVal != null)
                    return retVal;
                return ApplicationHost.GetInstance().Context.LastOpenedWindow;
            }
        }
        

        public virtual string TitleName
        {
            get 
            {
                return "";
            }
        }

        public virtual string TypeName
        {
            get
            {
               
                return "";
            }
        }

        public virtual bool IsHelpVisible
        {
            get
            {
                return false;
            }
        }

        public MainViewModel AppContext
        {
            get { return ApplicationHost.GetInstance().Context; }
        }

        public WindowContext? WindowContext
        {
            get 
            {
                // Null when the visual root is not a DALDARELWindow and LastOpenedWindow is also
                // null.
                return ParentWindow?.WindowContext;
                
            }
        }
        
        
        public bool IsHovered
        {
            get { return isHovered; }
        }

        public virtual void UpdateControls()
        {

        }

        public virtual bool IsClosingEnabled()
        {
            return true;
        }

        public void Init()
        {
            OnInit();
        }

        public void Deinit()
        {
            OnDeinit();
        }

        public void Dispose()
        {
            OnDispose();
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
        /// Walks up the Parent chain starting from the given element itself and returns the first
        /// one whose runtime type equals type or derives from it, or null once the chain ends
        /// without a match. Example: for a button inside a DockWidget subclass, passing
        /// typeof(DockWidget) returns that subclass instance.
        /// </summary>
        public static StyledElement? FindParenByType(StyledElement currWidget, Type type)
        {
            while (currWidget != null)
            {
                if (currWidget.GetType() == type ||
                    currWidget.GetType().IsSubclassOf(type))
                    return currWidget;
                currWidget = currWidget.Parent;
                continue;
            }
            return null;
        }

        private void DockWidget_Initialized(object? sender, EventArgs e)
        {
            Init();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnDeinit()
        {
        }

        public virtual void OnHelp()
        {

        }

        public void Redraw()
        {
            // On the UI thread the invalidation happens immediately; from any other thread it is
            // queued and Redraw returns without waiting.
            if (Dispatcher.UIThread.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                 
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    InvalidateVisual();
                });

            }
           
        }

        public void CenterDialogInParent(Window dialogWindow)
        {
            // A visible dialog already has bounds, so centering is just posted at Render priority
            // to run after pending work of higher priority.
            if (((Control)dialogWindow).IsVisible)
            {
               Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), Avalonia.Threading.DispatcherPriority.Render);
            }
            else
            {
                // The handler removes itself on the first Opened event, so centering runs once
                // even if the dialog is shown again later.
                EventHandler? onOpened = null;
                onOpened = (sender, e) =>
                {
                    dialogWindow.Opened -= onOpened;

                    Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
                };
                dialogWindow.Opened += onOpened;
            }
        }

        private void CenterDialogOnWidget(Window dialogWindow)
        {
            // All positions are computed in physical pixels: the widget and dialog sizes are
            // multiplied by the parent's RenderScaling to match PointToScreen and the screen
            // working area.
            var parent = TopLevel.GetTopLevel(this) as Window; // более общий случай
            if (parent is null) return;
            const double taskbarReserve = 65;

            // Falls back to the primary screen when no screen can be found for the dialog.
            var screen = parent.Screens.ScreenFromWindow(dialogWindow) ?? parent.Screens.Primary;
            if (screen is null) return;

            var scale = parent.RenderScaling;
            var wa = screen.WorkingArea;

            // верхний левый угол ВИДЖЕТА в физических px
            var topLeft = this.PointToScreen(new Avalonia.Point(0, 0));

            var dlgW = dialogWindow.Bounds.Width * scale;
            var dlgH = dialogWindow.Bounds.Height * scale;
            var widgW = Bounds.Width * scale;  // ВАЖНО: ширина/высота ВИДЖЕТА, не окна
            var widgH = Bounds.Height * scale;

            double x = topLeft.X + (widgW - dlgW) / 2.0;

            // центр по вертикали, но не ближе 65px к нижнему краю рабочей области
            double y = topLeft.Y + (widgH - dlgH) / 2.0;
            // Example: working area Y 0 and height 1080 with a 400-high dialog caps y at 1080 -
            // 400 - 65 = 615. Only the bottom is limited; the top edge is not clamped, unlike x.
            y = Math.Min(y, wa.Y + wa.Height - dlgH - taskbarReserve);

            // удержать в пределах рабочей области
            x = Math.Clamp(x, wa.X, wa.X + wa.Width - dlgW);

            // Rounds to the nearest whole physical pixel.
            dialogWindow.Position = new Avalonia.PixelPoint((int)Math.Round(x), (int)Math.Round(y));
        }


        protected override void OnPointerEntered(Avalonia.Input.PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // Set after the base handler runs and cleared in OnPointerExited; IsHovered only
            // exposes this flag.
            isHovered = true;
        }

        protected override void OnPointerExited(Avalonia.Input.PointerEventArgs e)
        {
            base.OnPointerExited(e);
            isHovered = false;
        }
    }
}
