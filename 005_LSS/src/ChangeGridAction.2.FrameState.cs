public sealed class FrameState
{
    LedStripSet ledController;

    RGBWFrame frame;

    IList<LedStrip> strips;

    bool hasChanges;

    int selectedIndex;

    public LedStripSet GetLedController()
    {
        return ledController;
    }

    public void SetLedController(LedStripSet value)
    {
        ledController = value;
    }

    public RGBWFrame GetFrame()
    {
        return frame;
    }

    public void SetFrame(RGBWFrame value)
    {
        frame = value;
    }

    public IList<LedStrip> GetStrips()
    {
        return strips;
    }

    public void SetStrips(IList<LedStrip> value)
    {
        strips = value;
    }

    public bool GetHasChanges()
    {
        return hasChanges;
    }

    public void SetHasChanges(bool value)
    {
        hasChanges = value;
    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    public void SetSelectedIndex(int value)
    {
        selectedIndex = value;
    }

    /// <summary>
    /// Returns the first strip whose Id matches, or null if none does. GetStrips must not return
    /// null, or the foreach throws.
    /// </summary>
    public LedStrip FindStripById(int id)
    {
        LedStrip strip = null;
        foreach (LedStrip item in GetStrips())
        {
            if (item.Id == id)
            {
                strip = item;
                break;
            }
        }
        return strip;
    }
}
