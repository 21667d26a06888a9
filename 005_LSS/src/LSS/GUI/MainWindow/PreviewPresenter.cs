/*
 * Frame output that hands each rendered frame to a preview control. Present stores the frame under
 * a read lock and redraws only while a main window is open and set to redraw regularly. IsActive
 * is always true, and SendBlackFrame and Close do nothing.
 */
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    internal class PreviewPresenter : IFrameOutput
    {
        private readonly PreviewUC previewUC;

        internal PreviewPresenter(PreviewUC previewUC)
        {
            this.previewUC = previewUC;
        }
        public bool IsActive => true;

        public void Present(RenderContext frame, LayerTransitionRenderer renderer, ClipState rc, long ctMs)
        {
            using (LockManager.Instance.ReadLock())
            {
                

                // The frame is stored before the window checks, so the latest frame is ready even
                // when no redraw follows.
                previewUC.SetFrame(frame);
                MainWindow mw = ApplicationHost.GetInstance().Context.MainOpenedWindow;
                if (mw == null) return;
                if (!mw.IsRegularRedrawing) return;
                previewUC.Redraw();
            }
        }

        public void SendBlackFrame()
        {
            //This method is not required for the preview.
        }

        public void Close()
        {
        }
    }
}
