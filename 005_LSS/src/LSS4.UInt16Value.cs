using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

internal sealed class UInt16Value : ValueBase
{
    private ushort value;

    public ushort GetUInt16()
    {
        return value;
    }

    public void SetUInt16(ushort newValue)
    {
        value = newValue;
    }

    public override object ReadValue()
    {
        return GetUInt16();
    }

    public override void WriteValue(object source)
    {
        if (source is short)
        {
            // Casts are unchecked: out-of-range values wrap, e.g. -1 becomes 65535 and 70000
            // becomes 4464; floats and doubles are truncated toward zero.
            SetUInt16((ushort)(short)source);
            return;
        }

        if (source is int)
        {
            SetUInt16((ushort)(int)source);
            return;
        }

        if (source is long)
        {
            SetUInt16((ushort)(long)source);
            return;
        }

        if (source is uint)
        {
            SetUInt16((ushort)(uint)source);
            return;
        }

        if (source is ulong)
        {
            SetUInt16((ushort)(ulong)source);
            return;
        }

        if (source is float)
        {
            SetUInt16((ushort)(float)source);
            return;
        }

        if (source is double)
        {
            SetUInt16((ushort)(double)source);
            return;
        }

        // Any other type goes through Convert, which throws on out-of-range or unconvertible input
        // instead of wrapping.
        SetUInt16(Convert.ToUInt16(source));
    }

    public override ValueBase Clone()
    {
        UInt16Value copy = new UInt16Value();
        copy.SetUInt16(value);
        copy.SetMetadata(GetMetadata());
        return copy;
    }

    public override ValueBase ConvertFrom(ValueBase source)
    {
        // Metadata is copied before the kind check, so it is already taken over even when an
        // unknown kind throws.
        SetMetadata(source.GetMetadata());
        int kind = source.GetKind();
        switch (kind)
        {
            case 0:
                SetUInt16((ushort)(long)((IntPtrValue)source).GetIntPtr());
                return this;
            case 1:
                SetUInt16((ushort)((SingleValue)source).GetSingle());
                return this;
            case 3:
                SetUInt16((ushort)((DoubleValue)source).GetDouble());
                return this;
            case 7:
                // Unlike the neighbouring casts, Convert throws for a negative sbyte or a ulong
                // above 65535 rather than wrapping.
                SetUInt16(Convert.ToUInt16(((SByteValue)source).GetSByte()));
                return this;
            case 8:
                SetUInt16((ushort)((Int16Value)source).GetInt16());
                return this;
            case 12:
                SetUInt16(((UInt16ArrayValue)source).GetUInt16());
                return this;
            case 13:
                SetUInt16((ushort)((Int32Value)source).GetInt32());
                return this;
            case 14:
                SetUInt16((ushort)((DecimalValue)source).GetDecimal());
                return this;
            case 15:
                SetUInt16(Convert.ToByte(((ByteValue)source).GetByte()));
                return this;
            case 16:
                SetUInt16(((UInt16Value)source).GetUInt16());
                return this;
            case 17:
                SetUInt16((ushort)((UInt32Value)source).GetUInt32());
                return this;
            case 19:
                SetUInt16(Convert.ToUInt16(((UInt64Value)source).GetUInt64()));
                return this;
            case 20:
                SetUInt16((ushort)(ulong)((UIntPtrValue)source).GetUIntPtr());
                return this;
            case 22:
                SetUInt16((ushort)((CharValue)source).GetChar());
                return this;
            case 26:
                SetUInt16(((BooleanValue)source).GetBoolean() ? (ushort)1 : (ushort)0);
                return this;
            default:
                // Kinds not listed here cannot be converted to a 16-bit unsigned value.
                throw new ArgumentOutOfRangeException();
        }
    }
}
