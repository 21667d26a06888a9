/*
 * Hosts a new LEDStripsSettingsUC as this dock window's content.
 */
namespace LSS.GUI.Mapping
{
    public class LEDStripsSettingsDockWindow : ParentDockWindow
    {
        public LEDStripsSettingsDockWindow()
        {
            Content = new LEDStripsSettingsUC();
        }

        public LEDStripsSettingsUC UC
        {
            get
            {
                // Returns null if Content was cleared, and throws InvalidCastException if another
                // type was set.
                return (LEDStripsSettingsUC)Content;
            }
        }
    }
}
