/*
 * Offers an UpdateControls method whose body performs no work.
 */
namespace LSS.GUI.NewDesign.MainWindow;

public class ShowsUC
{
    public void UpdateControls()
    {
    }
}
