/*
 * Rate-limits calls to an action: Call runs ActionToCall with Param only when at least PeriodMs
 * has passed since the last completed call, and otherwise returns at once.
 */
using FenbeRa.SystemUtils;
using System;

namespace FenbeRa.Threads
{
    public class PeriodicCaller<T>
    {
        private long _periodMs = 1000;
        private Action<T> _actionToCall;
        private T _param;
        private long lastCalledTime;

        public PeriodicCaller()
        {
        }

        public long PeriodMs { get => _periodMs; set => _periodMs = value; }
        public Action<T> ActionToCall { get => _actionToCall; set => _actionToCall = value; }
        public T Param { get => _param; set => _param = value; }

        /// <summary>
        /// Keeps calling the given function periodically
        /// </summary>
        public void Call(T param)
        {
            Param = param;
            Call();
        }

        /// <summary>
        /// Keeps calling the given function periodically
        /// </summary>
        public void Call()
        {
            // With PeriodMs 1000 and a last call stamped at 5000, a call at 5600 returns here and
            // one at 6000 runs.
            if (MiscSystemUtils.CurrentTimeMs < lastCalledTime + PeriodMs)
            {
                return;
            }
            if (ActionToCall == null)
            {
                return;
            }
            ActionToCall(Param);
            // Stamped after the action returns, so the period counts from its end; a throwing or
            // missing action leaves the stamp unchanged and the next Call tries again.
            lastCalledTime = MiscSystemUtils.CurrentTimeMs;
        }
    }
}
