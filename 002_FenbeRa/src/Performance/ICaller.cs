/*
 * Caller identities: an interface whose Weight defaults to zero, a caller with no state, and a
 * caller that records the type of the method that created it and is equal to any other TypeCaller
 * holding that same type.
 */
using System;
using System.Collections.Generic;
using FenbeRa.SystemUtils;

namespace FenbeRa.Performance;


public interface ICaller
{
    /// <summary>AvoidMultipleCalling runs a queued method only for the callers of highest Weight.</summary>
    int Weight => 0;
}

public sealed class EmptyCaller : ICaller {}

public sealed class TypeCaller : ICaller
{
    private Type CallerType { get; }

    
    public TypeCaller() {

        // StackFrame(1) skips this constructor's own frame, so the stored type comes from the
        // method that ran new TypeCaller().
        var frame = new System.Diagnostics.StackFrame(1);
        CallerType = frame.GetMethod().ReflectedType;

    }
    public override bool Equals(object? obj)
    {
        return obj is TypeCaller other
               && EqualityComparer<Type>.Default.Equals(CallerType, other.CallerType);
    }
    
}
