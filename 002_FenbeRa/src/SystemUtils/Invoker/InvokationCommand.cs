/*
 * Base for a deferred unit of work that a subclass performs in Invoke and exposes through Result,
 * with a completion flag that starts false.
 */
namespace FenbeRa.SystemUtils.Invoker
{
    public abstract class InvokationCommand
    {
        private bool invoked;

        public InvokationCommand()
        {
            WasInvoked = false;
        }

        public bool WasInvoked
        {
            get => invoked;
            set => invoked = value;
        }

        public abstract void Invoke();
        public abstract object Result { get; }
    }
}
