/*
 * Wraps a new LEDStripsSettingsUC as this dock window's content.
 */
using ReactiveUI;
using System.Reactive.Linq;

namespace LSS.GUI.Mapping
{
    public class LEDStripsSettingsDockWindow : ParentDockWindow
    {
        public LEDStripsSettingsDockWindow()
        {
            Content = new LEDStripsSettingsUC();
        }

        /// <summary>
        /// The cast fails if Content is later set to a different control type.
        /// </summary>
        public LEDStripsSettingsUC UC => (LEDStripsSettingsUC)Content;
    }
}
