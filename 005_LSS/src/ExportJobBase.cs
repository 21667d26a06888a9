/// <summary>
/// Shared state for export jobs. Subclasses implement Start, IsComplete and Stop against these
/// protected fields.
/// </summary>
internal abstract class ExportJobBase
{
	protected AnimationTimer Pipeline;

    protected FrameQueue Layout;

    protected LightEffectSettings Canvas;

    protected StripCollection Renderer;

    protected NetMapping Surface;

    protected int FrameIndex;

    protected long StartTicks;

    protected long EndTicks;

    protected long LastTicks;

    protected int Priority;

    protected RgbwOutputBuilder Timeline;

    public abstract void Start();

    public abstract bool IsComplete();

    public abstract void Stop();
}
