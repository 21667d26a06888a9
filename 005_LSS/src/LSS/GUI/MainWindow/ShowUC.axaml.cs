/*
 * Hosts a timeline control as a dockable child widget, binding it to a preview's timeline and
 * detaching that timeline when the widget closes.
 */
using Avalonia.Controls;

using Avalonia.Styling;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;
/// <summary>
/// UC displaying a timeline.
/// </summary>
public partial class ShowUC : ChildWidget
{
    

    public ShowUC()
    {
        InitializeComponent();

	}

    public ShowUC(ScenePreview show)
    {
        InitializeComponent();

        this.timelineUC.Timeline = show.Timeline;
    }


    public ScenePreview? Show =>

        timelineUC?.Show;

    public TimelineUC? TimelineUC =>
        this.timelineUC;

    public MainWindow MainWindow =>
        (MainWindow)ParentWindow;
    public override void OnClosing()
    {
        // The timeline is cleared while holding the shared write lock, so the change cannot
        // overlap with other code that holds the same lock.
        using (LockManager.Instance.WriteLock())
        {
            timelineUC.Timeline = null;
        }
    }


    public override void UpdateControls()
    {
        timelineUC.Redraw();

        timelineUC.UpdateTimePos();
        timelineUC.UpdatePlayerControls();
    }
}
