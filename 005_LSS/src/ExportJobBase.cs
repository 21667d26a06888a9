global using RenderStateBase = ExportJobBase;
/// <summary>
/// Shared state for export jobs. Subclasses implement OnStart, TryStart and OnFinish against these
/// protected fields.
/// </summary>
internal abstract class ExportJobBase
{
	protected AnimationTimer Context;

    protected FrameQueue Surface;

    protected LightEffectSettings Timeline;

    protected StripCollection Settings;

    protected NetMapping Mapper;

    protected int Index;

    protected long StartTicks;

    protected long EndTicks;

    protected long Duration;

    protected int Priority;

    protected RgbwOutputBuilder State;

    // The export's two options as the jobs read them: IsPaused applies the colour map on export,
    // IsActive the live settings (colour filter and brightness).
    protected bool IsPaused;

    protected bool IsActive;

    public abstract void OnStart();

    public abstract bool TryStart();

    public abstract void OnFinish();
}
