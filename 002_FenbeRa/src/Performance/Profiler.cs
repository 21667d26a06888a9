/*
 * Profiler.CallRecord nests a record of one method invocation: the caller, the reflected method
 * and the argument array. All three are set once in the constructor and then only read back
 * through getters.
 */
using System.Reflection;

namespace FenbeRa.Performance;

public sealed class Profiler
{
    public struct CallRecord
    {
        /// <summary>
        /// The setters are private, so these three values can change only inside the constructor.
        /// </summary>
        internal sealed class MethodCall
        {
            public MethodCall(ICaller caller, MethodInfo method, object[] parameters)
            {
                SetCaller(caller);
                SetMethod(method);
                SetInvokedParameters(parameters);
            }

            #region Caller

            private ICaller _caller;

            public ICaller GetCaller()
            {
                return _caller;
            }

            private void SetCaller(ICaller value)
            {
                _caller = value;
            }

            #endregion

            #region MethodInfo

            private MethodInfo _method;

            public MethodInfo GetMethod()
            {
                return _method;
            }

            private void SetMethod(MethodInfo value)
            {
                _method = value;
            }

            #endregion

            #region InvokedParameters

            /// <summary>
            /// The getter hands back this same array object, so edits made to it by a reader show
            /// up in the record.
            /// </summary>
            private object[] _invokedParameters;

            public object[] GetInvokedParameters()
            {
                return _invokedParameters;
            }
            
            private void SetInvokedParameters(object[] value)
            {
                _invokedParameters = value;
            }

            #endregion
        }
    }
}
