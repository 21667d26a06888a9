/*
 * Aliased as IFrameSink; Render takes the strip set by ref, so it may replace it.
 */
global using IFrameSink = IFrameDrawer;
public interface IFrameDrawer
{
    void Render(ref LedStripSet strips, RenderState2 state);
}
