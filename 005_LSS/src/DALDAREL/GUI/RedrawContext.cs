/*
 * Holds two flags, fromRun and fromInvRun, which start false and are reset together by Clear.
 */
namespace DALDAREL.GUI
{
    public class RedrawContext
    {
        public RedrawContext()
        {
            Clear();
        }
        public bool fromRun;
        public bool fromInvRun;

        public void Clear()
        {
            fromRun = false;
            fromInvRun = false;
        }
    }
}
