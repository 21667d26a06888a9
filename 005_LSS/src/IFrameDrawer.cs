public interface IFrameDrawer
{
    /// <summary>
    /// Strips pass by ref, so a drawer may replace the caller's set.
    /// </summary>
    void DrawFrame(ref LedStripSet strips, RenderState2 state);
}
