/*
 * Offers an UpdateControls method whose body does nothing.
 */
namespace LSS.GUI.NewDesign.MainWindow;

public class PreviewUC
{
    public void UpdateControls()
    {
    }
}
