using System;
using System.Reflection;

namespace FenbeRa.Performance
{
    /// <summary>
    /// One queued call of AvoidMultipleCalling: who calls, which method, with what arguments.
    /// </summary>
    public class RecordOfCalling
    {
        readonly ICaller caller;
        readonly MethodInfo id;
        readonly Object[] argument;

        public RecordOfCalling(ICaller caller, MethodInfo id, Object[] argument)
        {
            this.caller = caller;
            this.id = id;
            this.argument = argument;
        }

        public ICaller Caller() { return caller; }
        public MethodInfo ID() { return id; }
        public Object[] Argument() { return argument; }
    }
}
