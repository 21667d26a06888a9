/*
 * Timeline graph control whose IsOpened is false, whose Event and TimeGraphEditor are null, and
 * whose UpdateControls does nothing.
 */
namespace LSS.GUI.NewDesign.Timeline2;

public class TimelineGraphUC2
{
    public bool IsOpened => false;

    public TimelineEvent? Event => null;

    public TimeGraphEditor? TimeGraphEditor => null;

    public void UpdateControls()
    {
    }
}
