/*
 * Holds the per-clip settings passed to rendering: source, crop and scale, timing and trim,
 * keyframes, looping, speed, layer and blend settings, and flags. ResetState gives every field a
 * fixed starting value and empties the collections. CopyFrom calls ResetState and then copies from
 * the source. CloneState builds a fresh instance through CopyFrom.
 */
using System.Collections.Generic;
using SkiaSharp;

public sealed partial class ClipState
{
    public SessionState sourceMedia;

    public int sourceIndex;

    public int sourceSubIndex;

    public SKRect cropRect;

    public float scaleX = 1f;

    public float scaleY = 1f;

    public int zoomLevel = 1;

    public ScenePlaybackState effect;

    public bool isLocked;

    public ILedController mask;

    public LedStrip transaction;

    public long startTimeMs;

    public long trimStartMs;

    public long trimEndMs;

    public List<double> keyframeValues = new List<double>();

    public List<long> keyframeTimes = new List<long>();

    public double fadeLevel;

    public long inPointMs;

    public long outPointMs;

    public long frameStep = 1L;

    public long loopStartMs;

    public long loopEndMs;

    public bool isReversed;

    public int speed;

    public bool isMuted;

    public Dictionary<TimeGraphEffect, double> parameterValues = new Dictionary<TimeGraphEffect, double>();

    public bool isEnabled = true;

    public byte layerOrder;

    public BlendMode blendMode;

    public bool isVisible;

    public bool isFrozen;

    public ClipState()
    {
    }

    public void ResetState()
    {
        sourceMedia = null;
        sourceIndex = 0;
        sourceSubIndex = 0;
        cropRect = default(SKRect);
        scaleX = 1f;
        scaleY = 1f;
        zoomLevel = 1;
        effect = null;
        isLocked = false;
        mask = null;
        transaction = null;
        startTimeMs = 0L;
        trimStartMs = 0L;
        trimEndMs = 0L;
        keyframeValues.Clear();
        keyframeTimes.Clear();
        fadeLevel = 0.0;
        inPointMs = 0L;
        outPointMs = 0L;
        frameStep = 1L;
        loopStartMs = 0L;
        loopEndMs = 0L;
        isReversed = false;
        speed = 0;
        isMuted = false;
        parameterValues.Clear();
        isEnabled = false;
        layerOrder = 0;
        blendMode = default(BlendMode);
        isVisible = false;
        isFrozen = false;
    }

    public ClipState CloneState()
    {
        ClipState copy = new ClipState();
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(ClipState src)
    {
        // Resetting first empties both collections, so copying into a used instance replaces their
        // contents instead of appending, and the dictionary Add calls cannot meet a duplicate key.
        ResetState();
        // Reference members such as sourceMedia, effect, mask and transaction are assigned, so the
        // copy points to the same objects as src.
        sourceMedia = src.sourceMedia;
        sourceIndex = src.sourceIndex;
        sourceSubIndex = src.sourceSubIndex;
        cropRect = src.cropRect;
        scaleX = src.scaleX;
        scaleY = src.scaleY;
        zoomLevel = src.zoomLevel;
        effect = src.effect;
        isLocked = src.isLocked;
        mask = src.mask;
        transaction = src.transaction;
        startTimeMs = src.startTimeMs;
        trimStartMs = src.trimStartMs;
        trimEndMs = src.trimEndMs;
        foreach (double value in src.keyframeValues)
        {
            keyframeValues.Add((float)value);
        }
        fadeLevel = src.fadeLevel;
        inPointMs = src.inPointMs;
        outPointMs = src.outPointMs;
        frameStep = src.frameStep;
        loopStartMs = src.loopStartMs;
        loopEndMs = src.loopEndMs;
        isReversed = src.isReversed;
        speed = src.speed;
        isMuted = src.isMuted;
        foreach (KeyValuePair<TimeGraphEffect, double> entry in src.parameterValues)
        {
            parameterValues.Add(entry.Key, entry.Value);
        }
        isEnabled = src.isEnabled;
        layerOrder = src.layerOrder;
        blendMode = src.blendMode;
        isVisible = src.isVisible;
        isFrozen = src.isFrozen;
    }
}
