/*
 * Hosts a new LEDStripsUC as this dock window's content.
 */
namespace LSS.GUI.Mapping
{
    public class LEDStripsDockWindow : ParentDockWindow
    {
        public LEDStripsDockWindow()
        {
            Content = new LEDStripsUC();
        }

        public LEDStripsUC UC
        {
            get
            {
                // Throws InvalidCastException if Content was replaced by another type.
                return (LEDStripsUC)Content;
            }
        }
    }
}
