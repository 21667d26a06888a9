/*
 * Wraps a new LEDStripsUC as this dock window's content.
 */
using ReactiveUI;
using System.Reactive.Linq;

namespace LSS.GUI.Mapping
{
    public class LEDStripsDockWindow : ParentDockWindow
    {
        public LEDStripsDockWindow()
        {
            Content = new LEDStripsUC();
        }

        /// <summary>
        /// The cast fails if Content is later set to a different control type.
        /// </summary>
        public LEDStripsUC UC => (LEDStripsUC)Content;
    }
}
