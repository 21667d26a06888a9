/*
 * Stores the selected graph point index; SetHighlightTimeBySelGraphPoint performs no work.
 */
namespace LSS.GUI.NewDesign.Timeline2;

public class TimeGraphEditor
{
    int selectedPoint;

    public int SelectedPoint { get => selectedPoint; set => selectedPoint = value; }

    public void SetHighlightTimeBySelGraphPoint()
    {
    }
}
