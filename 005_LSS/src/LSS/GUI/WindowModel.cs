/*
 * ReactiveUI-based window model whose Clone and Reset subclasses can override; here both are
 * empty.
 */
using ReactiveUI;
using System.Collections.Concurrent;


namespace LSS.GUI
{
    public class WindowModel : ReactiveObject
    {
        public virtual WindowModel Clone()
        {
            return new WindowModel();
        }

        public virtual void Reset()
        {
        }
    }
}
