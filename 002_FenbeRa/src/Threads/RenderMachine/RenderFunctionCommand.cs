/*
 * Wraps a function, its argument and its result as a render command for a target of type TTarget.
 * The caller sets Function and the argument, and the executing side calls Execute with the target.
 * The return value is then stored for GetResult. WaitForFinish and CanBeReplacedWithNew are flags
 * that this class only stores.
 */
using System;

namespace FenbeRa.Threads.RenderMachine
{
    internal sealed class RenderFunctionCommand<TTarget, TResult, TArgument> : IRenderCommand<TTarget>
    {
        public bool WaitForFinish => _waitForFinish;

        public void SetWaitForFinish(bool value)
        {
            _waitForFinish = value;
        }
        public bool CanBeReplacedWithNew => _canBeReplacedWithNew;

        public void SetCanBeReplacedWithNew(bool value)
        {
            _canBeReplacedWithNew = value;
        }
        public TArgument GetArgument()
        {
            return _argument;
        }

        public void SetArgument(TArgument value)
        {
            _argument = value;
        }
        public TResult GetResult()
        {
            return _result;
        }

        public void SetResult(TResult value)
        {
            _result = value;
        }
        public Func<TTarget, TArgument, TResult> Function
        {
            get { return _function; }
            set { this._function = value; }
        }

        public void Execute(TTarget target)
        {
            // With no function set, the result keeps its earlier value, or default(TResult) if it
            // was never set.
            if (Function == null)
            {
                return;
            }

            SetResult(Function(target, GetArgument()));
        }

        private bool _waitForFinish;

        private bool _canBeReplacedWithNew;

        private TArgument _argument;

        private TResult _result;

        private Func<TTarget, TArgument, TResult> _function;
    }
}
