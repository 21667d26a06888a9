/*
 * Mutable state shared between a worker loop and its callbacks: the stop flag, elapsed loop time
 * and caller data.
 */
namespace FenbeRa.Threads
{
    public class EasyTaskContext
    {
        private bool _shouldFinish;
        private long _ctms;
        private object _data;

        public bool ShouldFinish { get => _shouldFinish; set => _shouldFinish = value; }
        public long CTMS { get => _ctms; set => _ctms = value; }
        public object Data { get => _data; set => _data = value; }
    }
}
