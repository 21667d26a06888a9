/*
 * Hands the video scene editor a copy of the current playback items on each presented frame, then
 * redraws the editor. Both steps run under the shared read lock. The redraw happens only when a
 * main window is open and redrawing regularly. SendBlackFrame and Close do nothing.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.ReactiveUI;
using LSS.Data;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes
{
    public class VideoScenePreviewPresenter : IPresenter
    {
        public struct RequestForRender
        {
            public List<BlendSample> previews;

            public RequestForRender()
            {
                previews = new List<BlendSample>();
            }

            /// <summary>
            /// Copies each input sample's buffer and pixel count into a new BlendSample in a new
            /// list, so later adds or removals on the caller's list do not affect this request.
            /// </summary>
            public RequestForRender(List<BlendSample> previews)
            {
                this.previews = new List<BlendSample>();
                foreach (var preview in previews)
                {
                    this.previews.Add(new BlendSample(preview.DrawingImageBuffer, preview.NumPixels));
                }
            }

            /// <summary>
            /// Linear scan comparing each buffer with == against the given item; the first match
            /// wins, and null comes back when nothing matches or the list is empty.
            /// </summary>
            public BlendSample? FindRenderingPreview(ITimelineItem drawingImage)
            {
                foreach (var preview in previews)
                {
                    if (preview.DrawingImageBuffer == drawingImage)
                    {
                        return preview;
                    }
                }

                return null;
            }
        }

        private VideoSceneEditorUC sceneEditorUC;

        internal VideoScenePreviewPresenter(VideoSceneEditorUC sceneEditorUC)
        {
            this.sceneEditorUC = sceneEditorUC;
        }

        public bool IsActive
        {
            // Always active, so Present runs for every frame the caller offers.
            get { return true; }
        }

        public void Present(
            LedStripSet frame,
            FrameQueue renderer, RenderState2 rc, long ctMs)
        {
            using (LockManager.Instance.ReadLock())
            {
                // The request is handed over on every call, even when the redraw below is skipped.
                sceneEditorUC.RequestForRender(new RequestForRender(rc.ColorSource.GetPlaybackItems()));

                var windowContext = ApplicationController.GetInstance().Context.MainOpenedWindow;
                if (windowContext == null || !windowContext.IsRegularRedrawing)
                {
                    return;
                }

                sceneEditorUC.Redraw();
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
