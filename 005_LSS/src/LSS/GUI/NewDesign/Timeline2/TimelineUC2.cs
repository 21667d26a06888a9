/*
 * Timeline control in which only VisibleDuration keeps state, as a plain long field with no range
 * check. IsVisible is always false and GraphWindow returns null. Each of the player, scrollbar,
 * source, activation and graph-window methods returns immediately without effect.
 */
namespace LSS.GUI.NewDesign.Timeline2;

public class TimelineUC2
{
    long visibleDuration;

    public TimelineGraphUC2? GraphWindow => null;

    public void Redraw()
    {
    }

    public void StopPlayer()
    {
    }

    public void UpdatePlayerControls()
    {
    }

    public void UpdateScrollbarByEffects()
    {
    }

    public long VisibleDuration
    {
        get => visibleDuration;
        set => visibleDuration = value;
    }

    public void UpdateHScrollbar()
    {
    }

    public bool IsVisible => false;

    public void Activate()
    {
    }

    public void Deactivate()
    {
    }

    public void SetSource(ActiveSynchronizer? source, string file)
    {
    }

    public void UpdateButtons()
    {
    }

    public void UpdateWorkingDuration()
    {
    }

    public void OpenGraphWindow(Effect? effect)
    {
    }

    public void CloseGraphWindow()
    {
    }
}
