using System;

// The one-byte markers that the types of LSS4 carry ([ByteMarker(1)], [ByteTag(0)]): they hold the
// byte they are given and change nothing else.
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
public sealed class ByteMarkerAttribute : Attribute
{
    public readonly byte Value;

    public ByteMarkerAttribute(byte value) => Value = value;
}

[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
public sealed class ByteTagAttribute : Attribute
{
    public readonly byte Value;

    public ByteTagAttribute(byte value) => Value = value;
}
