/*
 * Drives output rendering as a periodic loop that ticks at the workspace's output frame rate.
 * Starting the loop builds a new session under the write lock and attaches a mapping presenter to
 * it. Each frame reads the live settings and the presenter list under the read lock, then builds a
 * clip state and a render context and passes them to every presenter outside the lock. A pause
 * requested through PostponeRender does not skip frames; it marks them frozen until its deadline
 * passes. Stopping the loop calls each command type's static teardown and drops the session and
 * the default clip state.
 */
global using RenderLoop2 = RenderTask;
global using RenderingMachine = RenderTask;
using FenbeRa.Performance.FrameTrackers;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Reflection;

public sealed class RenderTask : PeriodicLoop
{
    // Rendering runs from the start; only an SD-card export holds it off while it renders the files itself.
    private bool _AllowRender = true;

    public override string Name
    {
        get
        {
            return "Render";
        }
    }

    public override double Period
    {
        get
        {
            // Frame length in milliseconds: at 50 output frames per second this is 1000.0 / 50 =
            // 20 ms. The division is done in double, so a rate of zero gives infinity rather than
            // throwing.
            return 1000.0 / ApplicationHost.GetInstance().Context.OutputFPS;
        }
    }

    private long _LastRenderTime;

    public bool AllowRender
    {
        get
        {
            return _AllowRender;
        }
        set
        {
            _AllowRender = value;
        }
    }

    private ClipState? _DefaultRC = new ClipState();

    public ClipState? DefaultRC
    {
        get
        {
            return _DefaultRC;
        }
        set
        {
            _DefaultRC = value;
        }
    }

    private SessionState? _Context;

    public SessionState? Context
    {
        get
        {
            return _Context;
        }
    }

    private PerformanceProfiler? _TimingLogger;

    public PerformanceProfiler? TimingLogger
    {
        get
        {
            return _TimingLogger;
        }
        set
        {
            _TimingLogger = value;
        }
    }

    private static ElapsedTimer2 _FrameTimer = new ElapsedTimer2();

    /// <summary>
    /// Replaces any earlier deadline with now plus the given span. A shorter later call therefore
    /// shortens a pending pause, and a zero or negative span ends it at once.
    /// </summary>
    public void PostponeRender(int Milliseconds)
    {
        long Now = Environment.TickCount64 + Milliseconds;

        _StopRenderingTillTime = Now;
    }

    // The names the strip and mapping commands pause rendering by after a change (450 ms, as
    // RemoveStripCommand's PauseRendering).
    public void kap(int ms) => PostponeRender(ms);

    public void WaitMiliseconds(int ms) => PostponeRender(ms);

    public void WaitForRenderingToComplete(int ms) => PostponeRender(ms);

    protected override void OnLoopStarted(long Timestamp)
    {
        using (LockManager.Instance.WriteLock())
        {
            _Context = new();

            _Context.Handle(ApplicationHost.GetInstance().Context);

            // Each frame goes on to the workspace's controllers through their mappings.
            _Context.GetViewWindows().Add(new MappingPresenter(ApplicationHost.GetInstance().Context.WEMapping, ApplicationHost.GetInstance().Context.WEStrips));

            _Context.SetPosition(Timestamp);

            _LastRenderTime = 0;
        }
    }

    protected override void OnLoopStopped(long Timestamp)
    {
        using (LockManager.Instance.WriteLock())
        {
            SessionState CurrentContext = _Context!;

            // Release all rendering related information
            DeinitStaticsOverride(CurrentContext, MiscSystemUtils.CurrentTimeMs - _Context!.GetPosition());

            // After this, DefaultRC must be set again before any frame runs, because OnFrame
            // clones it and OnLoopStarted recreates only the session.
            _Context = null;

            _DefaultRC = null;
        }
    }

    protected override void OnFrame(long Timestamp)
    {
        List<IFrameOutput> VideoScenesToShow = new();

        LightAnimationState? LiveSettings = null;

        bool StopOperationsRunning = false;

        // Only the shared inputs are gathered under the read lock: a clone of the live settings
        // and a copy of the presenter list. Presenting then runs without holding the lock, and
        // presenters added or removed meanwhile do not affect this frame.
        using (LockManager.Instance.ReadLock())
        {
            if (!_AllowRender)
            {
                return;
            }

            LiveSettings = ApplicationHost.GetInstance().Context.LiveSettings.Clone();

            foreach (IFrameOutput VideoSceneControl in _Context!.GetViewWindows())
            {
                VideoScenesToShow.Add(VideoSceneControl);
            }

            StopOperationsRunning = StopOperationsInProgress();
        }

        StaticTimeTrackers.MFTT.Trackers.ForEach(p => p.Counter++);

        ClipState NewRC = DefaultRC!.CloneState();

        NewRC.sourceMedia = _Context;

        NewRC.mask = _Context!.GetStrips();

        NewRC.layerOrder = 255;

        NewRC.startTimeMs = Timestamp;

        NewRC.inPointMs = Timestamp;

        NewRC.keyframeTimes.Add(Timestamp);

        NewRC.isLocked = _Context.IsBusy();

        NewRC.blendMode = ClipState.BlendMode.VideoScene;

        // True while a PostponeRender deadline is pending, so the frame is still presented but
        // marked frozen.
        NewRC.isFrozen = StopOperationsRunning;

        // Visibility throttle. zoomLevel is integral here, so this is integer division and
        // zoomLevel must not be zero. With zoomLevel 4, Intervals is 250: if the last visible
        // frame was at 1000, frames before 1250 are presented with isVisible false, and the first
        // at 1250 or later becomes visible and moves _LastRenderTime.
        long Intervals = 1_000 / NewRC.zoomLevel;

        if (_LastRenderTime + Intervals <= Timestamp)
        {
            _LastRenderTime = Timestamp;
        }
        else
        {
            NewRC.isVisible = false;
        }

        var PRTC = new RenderContext();

        _Context.GetPlayer().DefPRTC(ref PRTC, NewRC);

        PRTC.SetLiveSettings(LiveSettings);

        if (_TimingLogger != null)
        {
            foreach (IFrameOutput Presentation in VideoScenesToShow)
            {
                System.Diagnostics.Stopwatch stopwatch2 = System.Diagnostics.Stopwatch.StartNew();

                Presentation.Present(PRTC, _Context.GetPlayer(), NewRC, Timestamp);

                stopwatch2.Stop();

                // Stopwatch ticks are converted to microseconds: 12,345 ticks at a frequency of
                // 10,000,000 give 12,345 × 1e6 / 1e7 = 1234.5, which is truncated to 1234.
                _TimingLogger.RecordPresenterExecution(Presentation.GetType().Name, (long)(stopwatch2.ElapsedTicks * 1e6 / System.Diagnostics.Stopwatch.Frequency));
            }

            _TimingLogger.RecordFrame();

            _LastProfiledFrameTime = Environment.TickCount64;

            _FrameTimer.Reset();
        }
        else
        {
            foreach (IFrameOutput Presentation in VideoScenesToShow)
            {
                Presentation.Present(PRTC, _Context.GetPlayer(), NewRC, Timestamp);
            }
        }
    }

    /// <summary>
    /// Uses reflection to find every type derived from CommandBase2 in the application assembly and
    /// calls each one's public StaticDeinit with the session and the elapsed value. Invoking with a
    /// null target works only for static methods. More than one public overload of that name makes
    /// GetMethod throw an ambiguous-match exception.
    /// </summary>
    private void DeinitStaticsOverride(SessionState PC, long Timestamp)
    {
        Type[]? DerivedTypes = InheritedFinder.FindInheritedTypes(typeof(CommandBase2), InheritedFinder.ApplicationAssembly);

        foreach (Type? T in DerivedTypes)
        {
            MethodInfo? M = T.GetMethod("StaticDeinit");

            if (M != null)
            {
                M.Invoke(null, [PC, Timestamp]);
            }
        }
    }

    long _LastProfiledFrameTime = 0;

    /// <summary>
    /// Tick-count deadline set by PostponeRender. It starts at 0, so no pause is pending until the
    /// first call.
    /// </summary>
    long _StopRenderingTillTime;

    private bool StopOperationsInProgress()
    {
        long Now = Environment.TickCount64;

        return Now < _StopRenderingTillTime;
    }

    // The name the RenderLoop2 callers use (joined from src/RenderLoop2.cs).
    public void PauseRendering(int ms) => PostponeRender(ms);
}
