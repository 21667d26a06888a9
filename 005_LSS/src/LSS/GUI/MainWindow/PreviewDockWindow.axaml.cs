/*
 * Dock window whose content is a newly created PreviewUC, which the PreviewUC property exposes by
 * casting Content back to that type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace LSS.GUI.MainWindow
{
    using static M;

    public class PreviewDockWindow : ParentDockWindow
    {
        public PreviewDockWindow()
        {
            var previewUC = new PreviewUC();
            Content = previewUC;
        }

        public PreviewUC PreviewUC => (PreviewUC)Content;
    }
}
