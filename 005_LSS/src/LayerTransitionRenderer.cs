/*
 * Produces each output frame for a player session, either from a timeline or, when there is none,
 * from a queue of scenes that crossfade into one another, optionally with an overlay scene faded
 * in, held and faded out on top. Render is the entry point: it reads shared context under
 * LockManager's read lock, advances the background, foreground, overlay and queued scene states to
 * the clip time, and collects render rules in drawing order. It then processes those rules into
 * the target and applies selection highlighting and per-strip brightness. QueueItem,
 * StartTransition, Hold and ChangeSource set the state Render consumes, and currentTime, the start
 * of the last rendered clip, links them. The many one-line members at the end forward to these
 * under other names.
 */
global using FrameQueue = LayerTransitionRenderer;
using System.Collections.Generic;
using System.Diagnostics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class LayerTransitionRenderer : IFrameSink
{
    /// <summary>
    /// Crossfade between the two queued scenes; QueueItem creates it with the live FadeDuration and
    /// starts it at currentTime, and Render uses its end to drop the older scene.
    /// </summary>
    private TimedSegment transitionSegment;
    /// <summary>
    /// Overlay fade-in, started by StartTransition at currentTime.
    /// </summary>
    private TimedSegment fadeInSegment;
    /// <summary>
    /// Overlay fade-out, created with start -1 and only started on the first frame of the fade-out
    /// phase.
    /// </summary>
    private TimedSegment fadeOutSegment;
    /// <summary>
    /// Timeline to play; QueueItem clears it when a real scene is queued.
    /// </summary>
    private Timeline currentSource;
    private DemoSequence currentTarget;
    /// <summary>
    /// Background and foreground states are created from the context's WELayers on the first Render
    /// and reused after that; both are always created together.
    /// </summary>
    private ScenePlaybackState backgroundState;
    private ScenePlaybackState foregroundState;
    /// <summary>
    /// Scene set by StartTransition; while it is non-null it is drawn instead of the normal queue.
    /// </summary>
    private ScenePlaybackState overlayState;
    private FadeTimingSettings fadeTiming;
    private bool isHeld;
    private bool isLooping;
    /// <summary>
    /// Start time of the last rendered clip, -1 before the first Render; new fades, queued scene
    /// reference times and Hold's offset are all based on it.
    /// </summary>
    private long currentTime = -1;
    private long seekPosition = -1;
    /// <summary>
    /// QueueItem keeps this at two entries at most: index 0 is the outgoing scene and the last
    /// entry is the newest.
    /// </summary>
    private EnhancedList<ScenePlaybackState> itemQueue = new EnhancedList<ScenePlaybackState>();
    /// <summary>
    /// Fallback scene: the fade source for the first queued scene, the target when null is queued,
    /// and what Render draws when no rules are produced.
    /// </summary>
    private Scene defaultScene = new StripScene2();
    /// <summary>
    /// Overlay phases are timed by this stopwatch in wall-clock time, not by clip time.
    /// </summary>
    private Stopwatch transitionStopwatch = new Stopwatch();
    /// <summary>
    /// Clip time minus play position while held, so the play position is clip time minus this
    /// value.
    /// </summary>
    private long pausedOffset = -1;

    public LayerTransitionRenderer()
    {
    }

    public EnhancedList<ScenePlaybackState> GetItemQueue() => itemQueue;

    public long GetCurrentTime() => currentTime;

    public long GetSeekPosition() => seekPosition;

    public void SetSeekPosition(long newValue)
    {
        if (seekPosition == newValue)
            return;

        seekPosition = newValue;
    }

    public bool IsHeld() => isHeld;

    public bool IsLooping() => isLooping;

    public long GetPausedOffset() => pausedOffset;

    public void SetPausedOffset(long newValue)
    {
        pausedOffset = newValue;
    }

    public Timeline GetCurrentSource() => currentSource;

    public void SetCurrentSource(Timeline source)
    {
        currentSource = source;
    }

    public DemoSequence GetCurrentTarget() => currentTarget;

    public void SetCurrentTarget(DemoSequence target)
    {
        currentTarget = target;
    }

    /// <summary>
    /// Setting the same source again does nothing and keeps any hold; any other source, null
    /// included, releases the hold, and null also drops the seek position.
    /// </summary>
    public void ChangeSource(Timeline source)
    {
        if (ReferenceEquals(currentSource, source))
            return;

        currentSource = source;
        if (source == null)
            seekPosition = -1;

        isHeld = false;
    }

    /// <summary>
    /// Stores the offset that makes the play position start at tickCount and then advance with clip
    /// time. Example: currentTime 10000 and tickCount 2000 give offset 8000, so a clip at 10500
    /// plays position 2500 in TryGetPlayPosition.
    /// </summary>
    public void Hold(long tickCount, bool loop)
    {
        isHeld = true;
        pausedOffset = currentTime - tickCount;
        isLooping = loop;
    }

    public void Release()
    {
        isHeld = false;
    }

    // AppStartup's name (GetLiveData().Goto) for queueing the next scene, null fading out (written by area start).
    public void Goto(Scene scene, bool force) => QueueItem(scene, force);

    /// <summary>
    /// Re-queuing the scene that is already last is ignored unless force is set. A real scene
    /// clears the seek position and the source; null is replaced by defaultScene, so the output
    /// fades out to it.
    /// </summary>
    public void QueueItem(Scene scene, bool force)
    {
        if (!force && itemQueue.Count != 0 && ReferenceEquals(itemQueue[itemQueue.Count - 1].GetScene(), scene))
            return;

        if (scene != null)
        {
            seekPosition = -1;
            currentSource = null;
        }
        else
        {
            scene = defaultScene;
        }

        // Every queued item restarts the crossfade from currentTime, even when it replaces a
        // crossfade that is still running.
        transitionSegment = new RefadeEffect(0L, ApplicationHost.GetInstance().Context.LiveSettings.FadeDuration);

        switch (itemQueue.Count)
        {
            // An empty queue gets defaultScene first, so the new scene fades in from it.
            case 0:
                itemQueue.Add(new ScenePlaybackState(defaultScene));
                itemQueue.Add(CreatePlaybackState(scene));
                transitionSegment.SetStart(currentTime);
                break;
            case 1:
                itemQueue.Add(CreatePlaybackState(scene));
                transitionSegment.SetStart(currentTime);
                break;
            // With two entries the oldest is dropped, so the crossfade runs from the previously
            // newest scene to the new one.
            case 2:
                itemQueue.RemoveAt(0);
                itemQueue.Add(CreatePlaybackState(scene));
                transitionSegment.SetStart(currentTime);
                break;
        }
    }

    /// <summary>
    /// The overlay runs in three phases on the stopwatch: a fade-in from the queue head, a hold of
    /// DurationMs, then a fade-out back (see RenderTransition). A new call replaces a running
    /// overlay and restarts the timing.
    /// </summary>
    public void StartTransition(Scene scene, FadeTimingSettings timing)
    {
        overlayState = CreatePlaybackState(scene);
        fadeInSegment = new RefadeEffect(0L, timing.FadeInDurationMs);
        fadeOutSegment = new RefadeEffect(-1L, timing.FadeOutDurationMs);
        fadeTiming = timing;
        fadeInSegment.SetStart(currentTime);
        transitionStopwatch = new Stopwatch();
        transitionStopwatch.Start();
    }

    public void ClearQueue()
    {
        itemQueue.Clear();
    }

    // The name RenderTask calls Render by (RenderLoop2, the same loop in the other name set, calls Render).
    public void DefPRTC(ref RenderContext target, ClipState clip) => Render(ref target, clip);

    /// <summary>
    /// Rules are collected in drawing order: background, then the timeline or the queue and
    /// overlay, then foreground, and they are processed in that order.
    /// </summary>
    public void Render(ref RenderContext target, ClipState clip)
    {
        var rules = new List<RuleBase>();
        var selSegAddresses = new List<BezierPointRef>();
        var highlightColor = new ColorRGBW(0, 0, 0, 0, 255);
        var stripBrightness = new List<float>();

        // Taken first so that QueueItem, StartTransition and Hold, called between frames, use the
        // time of the last rendered frame.
        currentTime = clip.startTimeMs;
        var timeline = clip.sourceMedia.GetPlayer().GetCurrentSource();

        if (timeline != null)
        {
            long playPosition = 0;
            // Without a play position (no source, or no player in the context) the method returns
            // before touching the target, so not even the default scene is drawn.
            if (!TryGetPlayPosition(clip.startTimeMs, ref playPosition, clip.sourceMedia))
                return;

            LightAnimationState settings;
            // Only context reads happen under the read lock; the settings are cloned so that
            // advancing and rendering after the lock work on a fixed copy.
            using (LockManager.Instance.ReadLock())
            {
                var context = ApplicationHost.GetInstance().Context;
                settings = context.LiveSettings.Clone();
                timeline = timeline.GetEffective();
                CollectStripBrightness(context, stripBrightness);

                if (backgroundState == null)
                {
                    var layers = context.WELayers;
                    backgroundState = new ScenePlaybackState(layers.Background);
                    foregroundState = new ScenePlaybackState(layers.Foreground);
                }

                highlightColor = context.HighlightOutputColorRGBW;
                foreach (BezierPointRef segAddress in context.SelSegAddresses)
                    selSegAddresses.Add(segAddress);
            }

            backgroundState.Advance(clip.startTimeMs, settings);
            foregroundState.Advance(clip.startTimeMs, settings);

            // The play position is written to both the clip and the player before each render that
            // reads it; only the timeline render also records it as a keyframe time.
            clip.inPointMs = playPosition;
            clip.sourceMedia.GetPlayer().SetSeekPosition(playPosition);
            backgroundState.Render(ref rules, clip);

            clip.inPointMs = playPosition;
            clip.keyframeTimes.Add(playPosition);
            clip.sourceMedia.GetPlayer().SetSeekPosition(playPosition);
            timeline.Render(ref rules, clip);

            // Foreground rules are produced with layer order 255.
            clip.layerOrder = 255;
            foregroundState.Render(ref rules, clip);

            // Falls back to the default scene when no rules came out, or only one rule that
            // reports IsApplicable (for a CrossfadeGroup, one with both sides empty).
            if (rules.Count == 0 || (rules.Count == 1 && rules[0].IsApplicable()))
                defaultScene.PrepareForRender(ref rules, clip);
        }
        else
        {
            // Without a timeline the whole frame is built under the read lock.
            using (LockManager.Instance.ReadLock())
            {
                var player = clip.sourceMedia.GetPlayer();
                // A seek position overrides the clip time; with a queue it counts from the newest
                // scene's reference time. Example: reference 20000 and seek 3000 give a clip start
                // of 23000.
                if (player.GetSeekPosition() != -1)
                {
                    if (itemQueue.Count != 0)
                    {
                        var lastInQueue = itemQueue[itemQueue.Count - 1];
                        clip.startTimeMs = lastInQueue.GetReferenceTime() + player.GetSeekPosition();
                    }
                    else
                    {
                        clip.startTimeMs = player.GetSeekPosition();
                    }

                    clip.inPointMs = clip.startTimeMs;
                    clip.keyframeTimes.Add(clip.startTimeMs);
                }

                var context = ApplicationHost.GetInstance().Context;
                var settings = context.LiveSettings.Clone();
                var layers = context.WELayers;
                if (backgroundState == null)
                {
                    backgroundState = new ScenePlaybackState(layers.Background);
                    foregroundState = new ScenePlaybackState(layers.Foreground);
                }

                CollectStripBrightness(context, stripBrightness);

                // Empty layer sets are not advanced, but they are still rendered below.
                if (layers.Background.Layers.Count != 0)
                    backgroundState.Advance(clip.startTimeMs, settings);
                if (layers.Foreground.Layers.Count != 0)
                    foregroundState.Advance(clip.startTimeMs, settings);
                if (overlayState != null)
                    overlayState.Advance(clip.startTimeMs, settings);
                // Every queued state advances each frame, including the outgoing one during a
                // crossfade.
                foreach (var state in itemQueue)
                    state.Advance(clip.startTimeMs, settings);

                // The crossfade between the two queued scenes is over: drop the old one
                if (transitionSegment != null && transitionSegment.GetStart() + transitionSegment.GetLength() < currentTime && itemQueue.Count == 2)
                    itemQueue.RemoveAt(0);

                backgroundState.Render(ref rules, clip);

                // RenderTransition may clear overlayState on its last phase, in which case the
                // queue check below draws the queue in that same frame.
                if (overlayState != null)
                    RenderTransition(ref rules, clip);

                // One queued scene renders directly; two are mixed by the crossfade segment.
                if (overlayState == null && itemQueue.Count != 0)
                {
                    if (itemQueue.Count == 1)
                        itemQueue[0].Render(ref rules, clip);
                    else if (itemQueue.Count == 2)
                        transitionSegment.Apply(ref rules, itemQueue, clip);
                }

                foregroundState.Render(ref rules, clip);

                if (rules.Count == 0 || (rules.Count == 1 && rules[0].IsApplicable()))
                    defaultScene.PrepareForRender(ref rules, clip);

                highlightColor = context.HighlightOutputColorRGBW;
                foreach (BezierPointRef segAddress in context.SelSegAddresses)
                    selSegAddresses.Add(segAddress);
            }
        }

        // Only visible clips publish their thumbnails, replacing the player's playback items under
        // the write lock; hidden clips pass a null thumbnail list.
        if (clip.isVisible)
        {
            var thumbnails = new List<ThumbnailPair>();
            foreach (var rule in rules)
                rule.Process(ref target, ref thumbnails);

            using (LockManager.Instance.WriteLock())
            {
                var playbackItems = clip.sourceMedia.GetPlaybackItems();
                playbackItems.Clear();
                foreach (var thumbnail in thumbnails)
                    playbackItems.Add(thumbnail);
            }
        }
        else
        {
            List<ThumbnailPair> thumbnails = null;
            foreach (var rule in rules)
                rule.Process(ref target, ref thumbnails);
        }

        // Selection highlighting is skipped when the highlight color is black.
        if (highlightColor != ColorRGBWs.Black)
            target.Highlight(selSegAddresses, highlightColor);

        // Brightness factors match the target's frames by index, and a factor of exactly 1 is
        // skipped. Example: MaxBrightness 40 gives 0.4.
        for (int index = 0; index < stripBrightness.Count; index++)
        {
            float brightness = stripBrightness[index];
            if (brightness != 1f)
            {
                var frame = target.GetFrames()[index];
                frame.ScaleBrightness(brightness);
            }
        }
    }

    /// <summary>
    /// Phase example with fade-in 500, duration 2000 and fade-out 500: from 0 to 499 ms it fades
    /// from the queue head to the overlay, from 500 to 2499 only the overlay shows, and from 2500
    /// to 2999 it fades back. From 3000 on, all overlay state is cleared and nothing is drawn here.
    /// </summary>
    private void RenderTransition(ref List<RuleBase> rules, ClipState clip)
    {
        // The fades need a scene at index 0, so an empty queue gets defaultScene.
        if (itemQueue.Count == 0)
            itemQueue.Add(new ScenePlaybackState(defaultScene));

        long elapsedMs = (long)transitionStopwatch.Elapsed.TotalMilliseconds;
        long fadeInEnd = fadeTiming.FadeInDurationMs;
        long holdEnd = fadeInEnd + fadeTiming.DurationMs;
        long fadeOutEnd = holdEnd + fadeTiming.FadeOutDurationMs;

        if (elapsedMs < fadeInEnd)
        {
            var states = new List<ScenePlaybackState>();
            states.Add(itemQueue[0]);
            states.Add(overlayState);
            fadeInSegment.Apply(ref rules, states, clip);
        }
        else if (elapsedMs < holdEnd)
        {
            overlayState.Render(ref rules, clip);
        }
        else if (elapsedMs < fadeOutEnd)
        {
            // The fade-out start is only known once this phase is reached, so it is set on the
            // phase's first frame and kept afterwards.
            if (fadeOutSegment.GetStart() == -1)
                fadeOutSegment.SetStart(currentTime);

            var states = new List<ScenePlaybackState>();
            states.Add(overlayState);
            states.Add(itemQueue[0]);
            fadeOutSegment.Apply(ref rules, states, clip);
        }
        else
        {
            transitionStopwatch.Stop();
            transitionStopwatch = null;
            fadeTiming = null;
            fadeInSegment = null;
            fadeOutSegment = null;
            overlayState = null;
        }
    }

    /// <summary>
    /// Appends one factor per strip in strip order: MaxBrightness divided by 100.
    /// </summary>
    private static void CollectStripBrightness(MainViewModel context, List<float> stripBrightness)
    {
        foreach (LedStrip strip in context.WEStrips.LEDStrips)
            stripBrightness.Add(strip.MaxBrightness / 100f);
    }

    /// <summary>
    /// The reference time is currentTime, which Render's seek adds to; the play position starts at
    /// the scene's Duration.
    /// </summary>
    private ScenePlaybackState CreatePlaybackState(Scene scene)
    {
        var state = new ScenePlaybackState(scene);
        state.SetReferenceTime(currentTime);
        state.SetPlayPosition(scene.Duration);
        return state;
    }

    /// <summary>
    /// Chooses the play position in this order: the rendering context's seek position when playing
    /// is not allowed; the player's seek position when it is not held; otherwise clip time minus
    /// the paused offset, wrapped when looping. Returns false only when there is no source or no
    /// context player.
    /// </summary>
    private bool TryGetPlayPosition(long tickCount, ref long position, SessionState session)
    {
        var context = ApplicationHost.GetInstance().Context;
        position = -1;

        var source = session.GetPlayer().GetCurrentSource();
        if (source == null)
            return false;

        if (context.Player == null)
            return false;

        if (!context.Player.IsAllowedPlaying)
        {
            position = context.RenderingContext.GetPlayer().GetSeekPosition();
            return true;
        }

        var player = session.GetPlayer();
        if (!player.IsHeld())
        {
            position = player.GetSeekPosition();
            return true;
        }

        // Loop example: start 1000 and duration 5000 give a loop length of 4000. Position 5500
        // wraps to 1000 + 4500 % 4000 = 1500, and the offset is reset so the clock continues from
        // 1500.
        position = tickCount - player.GetPausedOffset();
        if (player.IsLooping())
        {
            var preview = source.GetPreview();
            long loopLength = preview == null ? source.GetDuration() : preview.Duration;
            loopLength -= player.GetCurrentSource().GetStartTime();

            // A loop length of zero or less pins the position to the start time.
            if (loopLength <= 0)
            {
                position = source.GetStartTime();
            }
            else if (source.GetStartTime() + loopLength <= position)
            {
                position = source.GetStartTime() + Wrap(position - source.GetStartTime(), loopLength);
                player.SetPausedOffset(tickCount - position);
                preview?.ReplayTimeline();
            }
        }

        return true;
    }

    private long Wrap(long value, long length)
    {
        return value % length;
    }

    // Names the timeline commands use for the seek position and the source (through
    // SessionState.GetPlayback and guv).
    public long GetPosition() => GetSeekPosition();
    public long GetTimePosition() => GetSeekPosition();
    public long mwh() => GetSeekPosition();
    public void SetPosition(long position) => SetSeekPosition(position);
    public void mwi(long position) => SetSeekPosition(position);
    // The timeline's preview time, -1 for none (through SessionState.GetPreviewController; written by area start;
    // GetPreviewTime stands below).
    public void SetPreviewTime(long time) => SetSeekPosition(time);
    public void SetTimeline(Timeline source) => ChangeSource(source);
    public void mwo(Timeline source) => ChangeSource(source);
    // Names the FrameQueue callers use (the play position, the hold that runs the clock, the queue).
    public long GetTimelinePosition() => GetSeekPosition();
    public long GetRefTime() => GetSeekPosition();
    // The names the timeline editors call to hand the edited timeline and time to the player; the
    // player reads the timeline object itself, so nothing comes back from it to the editor.
    public void UpdateTimelines(Timeline timeline) => ChangeSource(timeline);
    public void SynchCoreParamsFromUi(Timeline timeline) => ChangeSource(timeline);
    public void SynchUiParamsFromCore(Timeline timeline) { }
    public void SetTimeMarkerTime(long time) => SetSeekPosition(time);
    public void SetCorePlayBackTime(long time) => SetSeekPosition(time);
    public long GetElapsedTime() => GetSeekPosition();
    /// <summary>
    /// IsRunning, IsPlaying, IsSelected and WasActivated all report the hold flag.
    /// </summary>
    public bool IsRunning() => IsHeld();
    // The workspace loaders stop the show playing before a load (WorkspaceLoader: IsPlaying, Stop,
    // SetTimeline; the .ls2 importer: IsSelected, Unselect, Select).
    public bool IsPlaying() => IsHeld();
    // Stop hands back the timeline it played (PlayShowAction redraws it).
    public Timeline Stop()
    {
        // Releases the hold but leaves the source set, so it can be returned.
        Release();
        return currentSource;
    }
    public bool IsSelected() => IsHeld();
    public void Unselect() => Release();
    public void Select(Timeline source) => ChangeSource(source);
    public EnhancedList<ScenePlaybackState> GetAnimations() => GetItemQueue();
    public long GetTime() => GetSeekPosition();
    public long GetIntTime() => GetSeekPosition();
    public void SetIntTime(long position) => SetSeekPosition(position);
    public long GetCurrentTimestamp() => GetCurrentTime();
    public long GetPauseTimestamp() => GetPausedOffset();
    public Timeline GetShowPresentation() => GetCurrentSource();
    public Timeline GetActiveTimeline() => GetCurrentSource();
    public void SetActiveTimeline(Timeline source) => ChangeSource(source);
    public Timeline GetPreviewInfo() => GetCurrentSource();
    public long GetPreviewTime() => GetSeekPosition();
    public void SetRenderedTimeline(Timeline source) => ChangeSource(source);
    public void SetTime(long position) => SetSeekPosition(position);
    public long getPreviewTime() => GetSeekPosition();
    public void setPreviewTime(long position) => SetSeekPosition(position);
    public void Reset(Timeline source) => ChangeSource(source);
    public void AddSelectedTimeline(Timeline source) => ChangeSource(source);
    public void ChangeTime(long position) => SetSeekPosition(position);
    // Names the timeline and show commands use for the steps before they hand on a timeline: the
    // queued scenes are dropped (ClearQueue), the source is set (ChangeSource), the stop time is
    // the seek position, and a held playback is released.
    public void ClearCache() => ClearQueue();
    public void mwt() => ClearQueue();
    public void ResetRendering() => ClearQueue();
    // The show stop's first step, where its other copies stop the playback (StopPlayback, Stop).
    public void ResetPreview() => Release();
    public void ResetTransition() => ClearQueue();
    public void ClearSelections() => ClearQueue();
    public void AddPreviewInfo(Timeline source) => ChangeSource(source);
    public void AddShowPresentation(Timeline source) => ChangeSource(source);
    public void SetPreviewStopTime(long position) => SetSeekPosition(position);
    public bool WasActivated() => IsHeld();
    public void UpdateWasActivated() => Release();
    // Names the show, MTC and timeline commands use: the played timeline (the second show), playing
    // from a time (Hold), pausing (Release) and the play position.
    public Timeline GetSecondShow() => GetCurrentSource();
    public void SetSecondShow(Timeline source) => SetCurrentSource(source);
    /// <summary>
    /// Play and Start both hold, so playback runs from tickCount along with clip time.
    /// </summary>
    public void Play(long tickCount, bool loop) => Hold(tickCount, loop);
    public void Start(long tickCount, bool loop) => Hold(tickCount, loop);
    public void StopPlayingShowFromTime(long position) => SetSeekPosition(position);
    public void PauseToSelecte() => Release();
    public void Redraw(Timeline source) => ChangeSource(source);
    public void SetCurrentTime(long position) => SetSeekPosition(position);
    public void ResetHighlightedIndexes(Timeline source) => ChangeSource(source);
    public void SetMouseTime(long position) => SetSeekPosition(position);
    // ActivateDemo's name for the running demo (the demo player's target; DemoControl2 clears it).
    public void SetActiveDemo(DemoSequence demo) => SetCurrentTarget(demo);
    // The preview time the file and interrupt commands read back (through SessionState's
    // GetContext and GetTimer).
    public long getTime() => GetSeekPosition();
    public long GetCurrentSceneTime() => GetSeekPosition();
    public long klc() => GetSeekPosition();
}
