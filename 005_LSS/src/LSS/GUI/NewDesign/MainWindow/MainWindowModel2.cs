using System.Collections.Generic;
using System.Reactive.Linq;
using Avalonia.Collections;
using LSS.GUI.NewDesign.Timeline2;


namespace LSS.GUI.NewDesign.MainWindow;

// UI Model for the Main Screen of LSS where we select the show, manage the timeline and map the projectors.
public class MainWindowModel2
{
    // Gets or sets the active timeline.
    public Timeline ActiveTimeline { get; set; }

    /// <summary>
    /// Plain settable value with no change notification.
    /// </summary>
    public long PreviewTime { get; set; }

    /// <summary>
    /// Always null, as are the selected events.
    /// </summary>
    public TimelineUC2? ActiveTimelineUC2 => null;

    public IAvaloniaReadOnlyList<TimelineEvent>? SelectedEvents => null;

    public void UnselectAllEvents()
    {
    }

    /// <summary>
    /// Select and SelectOnly do nothing, so no selection is kept.
    /// </summary>
    public void Select(List<TimelineEvent> events)
    {
    }

    public void SelectOnly(List<TimelineEvent> events)
    {
    }
}
