/*
 * Presenter that hands each rendered frame to a PreviewUC. On every call, Present stores the frame
 * while holding a read lock. It triggers a redraw only when a main window is open and its
 * IsRegularRedrawing flag is set; otherwise the stored frame is drawn on the widget's next render.
 */
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    using static M;

    class PreviewPresenter : IPresenter
    {
        PreviewUC previewUC;

        internal PreviewPresenter(PreviewUC previewUC)
        {
            this.previewUC = previewUC;
        }

        public bool IsActive => true;

        public void Present(LedStripSet frame, FrameQueue renderer, RenderState2 rc, long ctMs)
        {
            using (LockManager.Instance.ReadLock())
            {
                previewUC.SetFrame(frame);

                var window = ApplicationController.GetInstance().Context.MainOpenedWindow;
                if (window == null)
                    return;

                if (!window.IsRegularRedrawing)
                    return;

                previewUC.Redraw();
            }
        }

        public void SendBlackFrame()
        {
        }

        public void Close()
        {
        }
    }
}
