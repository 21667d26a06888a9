namespace FenbeRa.Threads.RenderMachine
{
    /// <summary>
    /// A command run on the render context. WaitForFinish makes the sender wait until it ran;
    /// CanBeReplacedWithNew lets a newer command of the same kind take its place in the queue.
    /// </summary>
    public interface IRenderCommand<TContext>
    {
        bool WaitForFinish { get; }

        bool CanBeReplacedWithNew { get; }

        void Execute(TContext context);
    }
}
