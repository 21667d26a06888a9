/*
 * Dock window that creates its own preview control as content; PreviewUC casts Content back to
 * that type.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow
{
    public class PreviewDockWindow : ParentDockWindow
    {
        public PreviewDockWindow()
        {
            var previewUC = new PreviewUC();
            this.Content = previewUC;
        }

        public PreviewUC PreviewUC => (PreviewUC)this.Content;
    }
}
