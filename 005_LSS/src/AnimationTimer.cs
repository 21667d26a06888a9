/*
 * Tracks a playback clock for one scene item and turns it into the item-local time used for
 * rendering. UpdatePlayback must run before Render. It advances a speed-scaled view position from
 * successive wall times, mirrors that position when the play direction changes, and stores the
 * resulting item time in mTimes. Render then passes that time, a progress fraction and this timer
 * to the item's PrepareForRender.
 */
using System.Collections.Generic;

public sealed class AnimationTimer
{
    private IEditCommand mAction;
    private SceneItem mRenderItem;
    private long mAnchorTime;
    private long mTimeOffset;
    private long mBaseTime;
    private List<LedSnapshot> mSubItems = new List<LedSnapshot>();
    private TimeSnapshot mTimes = new TimeSnapshot();

    /* Constructor */

    public AnimationTimer()
    {
        // A negative ViewStart marks a timer that has not seen a time yet; the first
        // UpdatePlayback call uses it to seed the clock.
        mTimes.ViewStart = -1;
    }

    public AnimationTimer(SceneItem renderItem)
    {
        mTimes.ViewStart = -1;
        SetRenderItem(renderItem);
    }

    /* Properties */

    public long GetBaseTime() => mBaseTime;

    public void SetBaseTime(long baseTime)
    {
        mBaseTime = baseTime;
    }

    public long GetTimeOffset() => mTimeOffset;

    public void SetTimeOffset(long timeOffset)
    {
        mTimeOffset = timeOffset;
    }

    public SceneItem GetRenderItem() => mRenderItem;

    public void SetRenderItem(SceneItem renderItem)
    {
        mRenderItem = renderItem;
    }

    public IEditCommand GetAction() => mAction;

    public void SetAction(IEditCommand action)
    {
        mAction = action;
    }

    public long GetAnchorTime() => mAnchorTime;

    /* Methods */

    public void UpdatePlayback(long time, LightEffectSettings settings)
    {
        bool backward = settings.IsBackwardPlay;

        // The first call only records the current time as both ends of the view and sets the
        // direction flags, so no jump is applied on the first frame.
        if (mTimes.ViewStart < 0)
        {
            mTimes.ViewEnd = time;
            mTimes.ViewStart = time;
            mTimes.EndTime = mTimes.StartTime;
            if (backward)
            {
                if (!mTimes.IsSelected)
                {
                    mTimes.IsSelected = true;
                    mTimes.IsExpanded = false;
                }
            }
            else if (!mTimes.IsExpanded)
            {
                mTimes.IsSelected = false;
                mTimes.IsExpanded = true;
            }
            return;
        }

        double speed = settings.AnimationSpeedPerc / 100d;
        bool playing = settings.IsPlaying;
        long baseTime = mBaseTime;
        long lastTime = mTimes.ViewEnd;
        // Elapsed wall time is scaled by the speed percentage: at 50 percent, 20 ticks since the
        // last call move ViewStart by 10. ViewEnd always follows the raw time, so time spent
        // paused does not add up into a jump when play resumes.
        long delta = (long)((time - lastTime) * speed);
        mTimes.ViewEnd = time;
        if (playing)
            mTimes.ViewStart += delta;

        // IsSelected marks backward play and IsExpanded marks forward play; when the direction
        // differs from the last frame's flags, the position is mirrored once before the flags are
        // switched.
        if (backward)
        {
            if (!mTimes.IsSelected)
                MirrorElapsed(baseTime);
            mTimes.IsSelected = true;
            mTimes.IsExpanded = false;
        }
        else
        {
            if (!mTimes.IsExpanded)
                MirrorElapsed(baseTime);
            mTimes.IsExpanded = true;
            mTimes.IsSelected = false;
        }

        long renderLength = mRenderItem.RenderingDuration - mRenderItem.StartTime;
        // The elapsed view time is reduced by PositionValue.Remainder against renderLength and
        // offset by the item's StartTime; a zero length skips that call and pins the time to
        // StartTime.
        mTimes.StartTime = renderLength == 0
            ? mRenderItem.StartTime
            : mRenderItem.StartTime + PositionValue.Remainder(mTimes.ViewStart - baseTime, renderLength);
        // Backward play reflects the time inside the item: with StartTime 10 and Duration 110, a
        // position of 40 becomes 80.
        if (backward)
            mTimes.StartTime = mRenderItem.Duration - mTimes.StartTime + mRenderItem.StartTime;
        mTimes.EndTime = mTimes.StartTime;

        // When the item cannot render at that time, StartTime is set to long.MaxValue and EndTime
        // keeps the unwrapped position, reflected the same way in backward play.
        if (!mRenderItem.CanRenderAtTime(mTimes.StartTime))
        {
            mTimes.StartTime = long.MaxValue;
            mTimes.EndTime = mRenderItem.StartTime + mTimes.ViewStart - baseTime;
            if (backward)
                mTimes.EndTime = mRenderItem.Duration - mTimes.EndTime + mRenderItem.StartTime;
        }
    }

    /// <summary>
    /// Reflects the elapsed position within one item length: with length 100 and 30 elapsed,
    /// ViewStart moves by 100 - 30 - 30 = 40, so elapsed becomes 70. A zero length returns early,
    /// before the modulo.
    /// </summary>
    private void MirrorElapsed(long baseTime)
    {
        long length = mRenderItem.Duration - mRenderItem.StartTime;
        if (length == 0)
            return;

        long elapsed = mTimes.ViewStart - baseTime;
        long offset = elapsed % length;
        mTimes.ViewStart += length - offset - offset;
    }

    public void Render(ref List<ExtensionBase> result, RenderState2 state)
    {
        long time = mTimes.StartTime;
        // In backward play (IsSelected) the item is rendered as inactive.
        state.IsActive = !mTimes.IsSelected;
        state.Time = time;
        state.Times.Add(time);
        // Progress is the time as a fraction of Duration, or 0 when Duration is 0.
        state.Progress = mRenderItem.Duration != 0 ? (double)time / mRenderItem.Duration : 0d;
        state.Duration = mRenderItem.Duration;
        // The timer is set on the state only while PrepareForRender runs, and Times is cleared
        // afterwards, so the same state object can be reused for the next timer.
        state.Timeline = this;
        mRenderItem.PrepareForRender(ref result, state);
        state.Timeline = null;
        state.Times.Clear();
    }

    /// <summary>
    /// Reuses the snapshot at index if there is one; otherwise a new one is appended at the end, so
    /// an index beyond Count gets a snapshot stored at position Count, not at index.
    /// </summary>
    public LedSnapshot GetOrCreateSubItem(int index)
    {
        LedSnapshot item;
        if (index < mSubItems.Count)
        {
            item = mSubItems[index];
        }
        else
        {
            item = new LedSnapshot();
            mSubItems.Add(item);
        }
        return item;
    }

    public long ComputeTime(long time, int percent)
    {
        // Scales the time since the base by percent and adds it to the anchor: percent 50, time
        // 1200 and base 1000 give the anchor plus 100.
        return mAnchorTime + (long)(percent / 100f * (time - GetBaseTime()));
    }

    public override string ToString()
    {
        return GetRenderItem().ToString();
    }
}
