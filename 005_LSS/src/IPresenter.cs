/*
 * Aliased as IFrameOutput: presents strips with a queue, state and timestamp, sends a black frame,
 * and closes.
 */
global using IFrameOutput = IPresenter;
public interface IPresenter
{
    bool IsActive { get; }

    void Present(LedStripSet strips, FrameQueue queue, RenderState2 state, long timestamp);

    void SendBlackFrame();

    void Close();
}
