/*
 * Holds a single CTMS time value for render code; the type parameter adds no members.
 */
namespace FenbeRa.Threads.RenderMachine
{
    public class RenderContext<TRenderContext>
    {
        private long _ctms;
        public long CTMS { get => _ctms; set => _ctms = value; }
    }
}
