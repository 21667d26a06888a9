/*
 * Two render commands that wrap a delegate: Execute passes the context to Function, and the second
 * type also passes a stored parameter. Both do nothing when Function is null. The WaitForFinish
 * and CanBeReplacedWithNew flags are only stored and exposed here.
 */
using FenbeRa.SystemUtils;
using System;

namespace FenbeRa.Threads.RenderMachine
{
    public class CustomActionCommand<TRenderContext> : IRenderCommand<TRenderContext>
    {
        private bool _waitForFinish;
        private bool _canBeReplaced;
        public Action<TRenderContext> Function;

        public bool WaitForFinish { get => _waitForFinish; set => _waitForFinish = value; }
        public bool CanBeReplacedWithNew { get => _canBeReplaced; set => _canBeReplaced = value; }

        public void Execute(TRenderContext context)
        {
            Function?.Invoke(context);
        }
    }
    public class CustomActionCommandWithParam<TRenderContext, TParam> : IRenderCommand<TRenderContext>
    {
        private bool _waitForFinish;
        private bool _canBeReplaced;
        private TParam _param;
        public Action<TRenderContext, TParam> Function;

        public bool WaitForFinish { get => _waitForFinish; set => _waitForFinish = value; }
        public bool CanBeReplacedWithNew { get => _canBeReplaced; set => _canBeReplaced = value; }
        /// <summary>
        /// Param is read when Execute runs, so the value present at that moment is the one passed,
        /// not one captured earlier.
        /// </summary>
        public TParam Param { get => _param; set => _param = value; }

        public void Execute(TRenderContext context)
        {
            Function?.Invoke(context, Param);
        }
    }
}
