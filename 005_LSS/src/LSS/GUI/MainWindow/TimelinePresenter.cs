/*
 * Presenter whose Present posts work to the UI thread: it copies the renderer's current time into
 * the main window's PreviewTime and, while the player is playing, refreshes the shows controls.
 * The frame and render state are not used, and SendBlackFrame and Close do nothing.
 */
namespace LSS.GUI.MainWindow
{
    class TimelinePresenter : IPresenter
    {
        public bool IsActive => true;

        public void Present(LedStripSet frame, FrameQueue renderer,
            RenderState2 rc, long ctMs)
        {
            UiDispatcher.Post2(state =>
            {
                var last = ApplicationController.GetInstance().Context.LastOpenedWindow;

                // Skipped unless the main window is the last opened window, and also when it or
                // its shows control is missing.
                if (last is not MainWindow) return;

                var wnd = ApplicationController.GetInstance().Context.MainOpenedWindow;

                if (wnd == null) return;

                wnd.MainWindowModel.PreviewTime = renderer.GetCurrentTime();

                var showsUC = wnd.ShowsUC;

                if (showsUC == null) return;

                if (ApplicationController.GetInstance().Context.Player != null && ApplicationController.GetInstance().Context.Player.IsPlaying)
                {
                    showsUC.UpdateControls();
                }
            }, null);
        }

        public void SendBlackFrame()
        {
        }

        public void Close()
        {
        }
    }
}
