/*
 * Holds the per-output state for a frame: owner collection, queue, mapping presenter, Ethernet
 * output, start time, active and visible flags, a render item, and lists of presenters and blend
 * samples.
 */
using System.Collections.Generic;

public sealed class FrameTransform : IFrameVisitor
{
    private StripCollection mOwner;
    private FrameQueue mContext;
    private NetMappingPresenter mOptions;
    private EthernetOutput mEthernetOutput;
    private long mStartTime;
    private bool mIsActive;
    /// <summary>
    /// Visible by default, while active starts false.
    /// </summary>
    private bool mIsVisible = true;
    /// <summary>
    /// Starts with a new LedStripScene, so a fresh instance already has a render item.
    /// </summary>
    private SceneItem mRenderItem = new LedStripScene();
    private List<IPresenter> mHandles = new List<IPresenter>();
    private List<BlendSample> mMarkers = new List<BlendSample>();

    /* Constructor */

    public FrameTransform()
    {
    }

    /* Methods */

    internal FrameQueue GetContext() => mContext;

    public long GetStartTime() => mStartTime;

    public void SetStartTime(long startTime)
    {
        mStartTime = startTime;
    }

    public List<IPresenter> GetHandles() => mHandles;

    public List<BlendSample> GetMarkers() => mMarkers;

    internal NetMappingPresenter GetOptions() => mOptions;

    public StripCollection GetOwner() => mOwner;

    public bool IsActive() => mIsActive;

    public void SetActive(bool active)
    {
        mIsActive = active;
    }

    public bool IsVisible() => mIsVisible;

    public void SetVisible(bool visible)
    {
        mIsVisible = visible;
    }

    public SceneItem GetRenderItem() => mRenderItem;

    /// <summary>
    /// Closes each presenter but leaves it in the list.
    /// </summary>
    public void CloseHandles()
    {
        foreach (IPresenter handle in mHandles)
        {
            handle.Close();
        }
    }
}
