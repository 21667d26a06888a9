/*
 * Runs the output render loop: on start it builds a FrameTransform from the application context,
 * on each frame it renders the layout into a fresh LedStripSet and hands it to each presenter, and
 * on stop it runs static cleanup hooks and drops the context. Shared state is read under
 * LockManager's read lock and replaced under its write lock, while the frame work itself runs
 * outside the lock on snapshots taken inside it. DefaultRC must be assigned before frames run,
 * because each frame clones it, and frames do nothing while AllowRender is false.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

using FenbeRa.Performance.FrameTrackers;
using FenbeRa.SystemUtils;
using System.Collections.Concurrent;

public sealed class RenderLoop2 : RenderLoop
{
    bool m_AllowRender;
    long m_LastFrameTime;
    RenderState2 m_DefaultRC;
    FrameTransform m_Context;
    long m_PauseUntil;
    long m_LastTimingLog;
    PerformanceMonitor m_TimingLogger;
    static CodeReport s_CodeReport = new CodeReport();

    public override string Name => "Render";

    /// <summary>
    /// Frame period in milliseconds, e.g. an OutputFPS of 50 gives 20 ms.
    /// </summary>
    public override double Period => 1000d / ApplicationController.GetInstance().Context.OutputFPS;

    public bool AllowRender { get => m_AllowRender; set => m_AllowRender = value; }

    public RenderState2 DefaultRC { get => m_DefaultRC; set => m_DefaultRC = value; }

    public FrameTransform Context => m_Context;

    public PerformanceMonitor TimingLogger { get => m_TimingLogger; set => m_TimingLogger = value; }

    public void PauseRendering(int ms)
    {
        // Pausing does not stop frames; until this deadline passes, each frame is still rendered
        // and presented but with IsHidden set.
        m_PauseUntil = Environment.TickCount64 + ms;
    }

    protected override void OnStarting(long time)
    {
        using (LockManager.Instance.WriteLock())
        {
            m_Context = new FrameTransform();
            m_Context.Init(ApplicationController.GetInstance().Context);
            m_Context.SetStartTime(time);
            m_LastFrameTime = 0;
        }
    }

    protected override void OnStopped(long time)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Elapsed time is measured in milliseconds from the start time that OnStarting stored.
            CallStaticDeinit(m_Context, MiscSystemUtils.CurrentTimeMs - m_Context.GetStartTime());
            m_Context = null;
            m_DefaultRC = null;
        }
    }

    protected override void OnFrame(long time)
    {
        RenderState2 state;
        List<IPresenter> presenters = new List<IPresenter>();
        LedStripSet strips;
        LightEffectSettings settings = null;
        bool paused = false;

        using (LockManager.Instance.ReadLock())
        {
            if (!m_AllowRender)
                return;

            // Settings and presenters are copied while the read lock is held so that the render
            // and present steps below can run without it, on a presenter list that later changes
            // to the context cannot alter mid-frame.
            settings = ApplicationController.GetInstance().Context.LiveSettings.Duplicate();

            foreach (IPresenter presenter in m_Context.GetPresenters())
                presenters.Add(presenter);

            paused = IsPaused();
        }

        StaticTimeTrackers.MFTT.Trackers.ForEach(tracker => tracker.Counter++);

        state = m_DefaultRC.Clone();
        state.ColorSource = m_Context;
        state.Source = m_Context.GetSource();
        state.Brightness = 255;
        state.StartTime = time;
        state.Time = time;
        state.Times.Add(time);
        state.IsInverted = m_Context.GetInverted();
        state.Mode = RenderState2.PreviewQuality.Full;
        state.IsHidden = paused;

        // Repeat sets the interval in whole milliseconds, e.g. 25 gives 40 ms; with the last frame
        // at 1000, a frame at 1030 keeps 1000 and clears IsFrozen, while one at 1040 records 1040.
        long frameInterval = 1000 / state.Repeat;
        if (m_LastFrameTime + frameInterval <= time)
            m_LastFrameTime = time;
        else
            state.IsFrozen = false;

        strips = new LedStripSet();
        m_Context.GetLayout().Render(ref strips, state);
        strips.ApplyRenderSettings(settings);

        if (m_TimingLogger != null)
        {
            foreach (IPresenter presenter in presenters)
            {
                Stopwatch sw = Stopwatch.StartNew();
                presenter.Present(strips, m_Context.GetLayout(), state, time);
                sw.Stop();
                // Converts stopwatch ticks to microseconds: at a frequency of 10,000,000 ticks per
                // second, 25,000 ticks records 2,500.
                m_TimingLogger.RecordSeriesSample(presenter.GetType().Name, (long)(sw.ElapsedTicks * 1e6 / Stopwatch.Frequency));
            }

            m_TimingLogger.RecordProcessInterval();
            m_LastTimingLog = Environment.TickCount64;
            s_CodeReport.Tick();
            // Presenters were already called in the timed loop, so returning here keeps each
            // presenter at one Present call per frame.
            return;
        }

        foreach (IPresenter presenter in presenters)
            presenter.Present(strips, m_Context.GetLayout(), state, time);
    }

    void CallStaticDeinit(FrameTransform context, long elapsed)
    {
        // Every IEditCommand subtype in the application assembly is searched for a public method
        // named StaticDeinit, which is invoked with no instance and given the context and elapsed
        // time.
        Type[] types = InheritedFinder.FindInheritedTypes(typeof(IEditCommand), InheritedFinder.ApplicationAssembly);

        foreach (Type type in types)
        {
            System.Reflection.MethodInfo method = type.GetMethod("StaticDeinit");
            if (method != null)
                method.Invoke(null, new object[] { context, elapsed });
        }
    }

    bool IsPaused() => Environment.TickCount64 < m_PauseUntil;
}
