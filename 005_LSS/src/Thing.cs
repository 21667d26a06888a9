/*
 * Represents a position as a whole number of millionths, with a float copy in seconds kept beside
 * it. The rest of the program reaches it through the PreviewContext alias. Values come in from
 * floats, doubles, integer counts or part-and-whole ratios. They go out as floats, doubles,
 * millisecond counts or formatted time strings. Comparison, equality and hashing use only the
 * integer. XML storage writes that integer as a ratio over 1000000, which loading turns back into
 * a value through SetFromRatio.
 */
global using PreviewContext = PositionValue;
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using MathUtils = FenbeRa.Mathematics.MathUtils;

public struct PositionValue : IComparable
{
    /// <summary>
    /// Holds millionths of one whole, so 0.25 is stored as 250000. It is the only value compared,
    /// hashed or saved.
    /// </summary>
    private int milliseconds; 
    /// <summary>
    /// Cached float form. Each constructor and setter recomputes it from the integer so the two
    /// stay in step.
    /// </summary>
    private float seconds;

    public PositionValue(float a_seconds) { milliseconds = FloatToScaledInt(a_seconds); seconds = milliseconds / 1000000.0F; }
    public PositionValue(double a_seconds) { milliseconds = DoubleToScaledInt(a_seconds); seconds = milliseconds / 1000000.0F; }
    public PositionValue(int a_milliseconds) { milliseconds = a_milliseconds; seconds = milliseconds / 1000000.0F; }
    public PositionValue(long a_milliseconds) { milliseconds = (int)a_milliseconds; seconds = milliseconds / 1000000.0F; }
    /// <summary>
    /// Both fields are assigned before SetFromRatio because a struct constructor must initialise
    /// every field before calling an instance method.
    /// </summary>
    public PositionValue(int a_part, int a_whole) { milliseconds = 0; seconds = 0.0F; SetFromRatio(a_part, a_whole); }

    public static void SaveElement(XmlSaveFile a_saveFile, XmlElement parent, string name, PositionValue val)
    {
        XmlElement element = a_saveFile.XmlDoc.CreateElement(name);
        val.SaveTo(a_saveFile, element);
        parent.AppendChild(element);
    }

    public static bool TryLoadElement(XmlLoadFile a_loadFile, XmlNode parent, string name, ref PositionValue val)
    {
        // Checks the name of the node passed in, not of its children, so the caller passes the
        // element that SaveElement created. Because val is passed by ref, LoadFrom changes the
        // caller's value, but only when loading succeeds.
        if (parent.Name != name) 
            return false;
        return val.LoadFrom(a_loadFile, parent);
    }
    
    public static float ScaledIntToFloat(int milliseconds)
    {
        return milliseconds / 1000000.0F;
    }

    /// <summary>
    /// Scales by 999999, not 1000000, and truncates: 0.5F gives 499999 and 1.0F gives 999999. A
    /// round trip through ScaledIntToFloat therefore returns slightly less than the input.
    /// </summary>
    public static int FloatToScaledInt(float seconds)
    {
        return (int)(seconds * 999999.0F);
    }


    public static double ScaledIntToDouble(int milliseconds)
    {
        return milliseconds / 1000000.0;
    }

    public static int DoubleToScaledInt(double seconds)
    {
        return (int)(seconds * 999999.0);
    }

    public static explicit operator float(PositionValue a) { return a.milliseconds / 1000000.0F;}
    public static explicit operator double(PositionValue a) { return a.milliseconds / 1000000.0;}
    public static explicit operator int(PositionValue a) { return a.milliseconds; }
    public static implicit operator PositionValue(int a) { return new PositionValue(a);}
    public static implicit operator PositionValue(float a) { return new PositionValue(a);}
    public static implicit operator PositionValue(double a) { return new PositionValue(a);}
    
    /// <summary>
    /// Works on the raw integers, then passes the result through MathUtils.SafeModulo with 1000000
    /// before building a new value.
    /// </summary>
    public static PositionValue operator - (PositionValue a, PositionValue b) { return new PositionValue((int)MathUtils.SafeModulo(a.milliseconds - b.milliseconds, 1000000)); }

    public static PositionValue operator + (PositionValue a, PositionValue b) { return new PositionValue((int)MathUtils.SafeModulo(a.milliseconds + b.milliseconds, 1000000)); }
    public static PositionValue operator + (PositionValue a, int b) { return new PositionValue((int)MathUtils.SafeModulo(a.milliseconds + b, 1000000));  }

    
    /// <summary>
    /// GetMicros returns the same field, so all the comparison operators compare the integer only
    /// and ignore seconds.
    /// </summary>
    public static bool operator < (PositionValue a, PositionValue b) { return a.milliseconds < b.GetMicros(); }
    public static bool operator > (PositionValue a, PositionValue b) { return a.milliseconds > b.GetMicros(); }
    public static bool operator <= (PositionValue a, PositionValue b) { return a.milliseconds <= b.GetMicros(); }    
    public static bool operator >= (PositionValue a, PositionValue b) { return a.milliseconds >= b.GetMicros(); }
    public static bool operator == (PositionValue a, PositionValue b) { return a.milliseconds == b.GetMicros(); }
    public static bool operator != (PositionValue a, PositionValue b) { return !(a == b); }

    public int GetMicros() { return milliseconds; }
    public void SetMicros(int ms)
    {
        milliseconds = ms;
        // PutToRange is given 0 and 1000000 as bounds. Seconds is recomputed after it, from the
        // adjusted value.
        MathUtils.PutToRange(ref milliseconds, 0, 1000000);
        seconds = milliseconds / 1000000.0F;
    }
    public Int64 GetMicrosLong() { return milliseconds; }
    public void SetFromMilliseconds(Int64 us)
    {
        // Divides by 1000 first, so an input of 250000000 becomes 250000, a quarter.
        milliseconds = (int)(us / 1000);
        MathUtils.PutToRange(ref milliseconds, 0, 1000000);
        seconds = milliseconds / 1000000.0F;
    }
    public float GetFloat() { return seconds; }
    public float GetFloatRatio() { return milliseconds / 1000000.0F; }
    public double GetDouble() { return milliseconds / 1000000.0; }
    // The names the image generators and animations read these by.
    public float GetValue() => GetFloat();
    public long GetTimeVal() => GetMicrosLong();
    public int gif() => GetMicros();
    public float gij() => GetFloatRatio();
    public void gil(int part, int whole) => SetFromRatio(part, whole);
    public float MillionthParts => GetFloatRatio();
    /// <summary>
    /// Multiplies in long so large stored values cannot overflow int. For example, 500000 gives
    /// 500.
    /// </summary>
    public Int64 GetMilliseconds() { return ((long)milliseconds * 1000) / 1000000; } 
    
    public void SetFromRatio(PositionValue a, PositionValue b) => SetFromRatio(a.milliseconds, b.milliseconds);
    public void SetFromRatio(int part, int whole)
    {
        // A negative input, a part larger than the whole or a zero whole yields 0. Otherwise 1 of
        // 4 gives 250000, and 1 of 3 gives 333333 after float division and truncation.
        if (part < 0 || whole < 0 || part > whole || whole == 0)
            milliseconds = 0;
        else milliseconds = (int)((float)part / (float)whole * 1000000.0F);
        seconds = milliseconds / 1000000.0F;
    }

    public static int ComputeRatio(int part, int whole)
    {
        if (part < 0 || whole < 0 || part > whole || whole == 0)
            return 0;
        return (int)((float)part / (float)whole * 1000000.0F);
    }
    
    public override bool Equals(object other)
    {
        // Uses the same integer comparison as ==, which matches GetHashCode.
        return this == (PositionValue)other;
    }

    public override int GetHashCode()
    {
        return milliseconds;
    }
    
    
    public void SaveTo(XmlSaveFile a_saveFile, XmlElement a_element)
    {
        XmlUtils.AppendElement(a_saveFile.XmlDoc, a_element, "Part", milliseconds.ToString());
        // The whole is always written as 1000000, so Part is the stored integer and loading gives
        // back the same value.
        XmlUtils.AppendElement(a_saveFile.XmlDoc, a_element, "Whole", 1000000.ToString());
    }
    
    public bool LoadFrom(XmlLoadFile a_loadFile, XmlNode a_parent)
    {
        // Either name may be found on any child node. A Whole that stays 0 makes the load fail and
        // leaves the value untouched.
        int part = 0, whole = 0;
        foreach (XmlNode node in a_parent.ChildNodes)
        {
            XmlUtils.TryToLoadInt(node, "Part", 0, int.MaxValue, ref part);
            XmlUtils.TryToLoadInt(node, "Whole", 0, int.MaxValue, ref whole);
        }
        
        if (whole <= 0)
            return false; 
        SetFromRatio(part, whole);

        return true;
    }
    
    public override string ToString()
    {
        // Prints the integer over 1000000 as a float, using the current culture.
        return (milliseconds / 1000000.0F).ToString();
    }

    public int CompareTo(object obj)
    {
        if (obj == null) return 1;
        // Null sorts before any value, and other types are rejected. Ordering uses the integer,
        // like the operators.
        if (!(obj is PositionValue)) throw new ArgumentException("Object is not a Timing");
        PositionValue otherTiming = (PositionValue)obj;
        return milliseconds.CompareTo(otherTiming.milliseconds);
    }


    public static long Remainder(long value, long max)
    {
        // The C# remainder keeps the sign of value: Remainder(-7, 5) is -2, not 3.
        var mod = value % max;
        return mod;
    }

    public static string FormatMilliseconds(long milliSeconds)
    {
        // Negative counts are formatted by their magnitude with a leading minus, so -1500 gives
        // -00:01:500.
        if (milliSeconds < 0)
        {
            TimeSpan _time = TimeSpan.FromMilliseconds(-milliSeconds);
            return "-" + FormatTimeSpan(_time);
        }

        TimeSpan time = TimeSpan.FromMilliseconds(milliSeconds);
        return FormatTimeSpan(time);

    }

    public static string FormatTimeSpan(TimeSpan timeToConvert)
    {
        // Only TimeSpan.Hours is tested and printed, so whole days do not appear. For example,
        // 65432 ms gives 01:05:432 and 3723004 ms gives 01:02:03:004.
        if (timeToConvert.Hours == 0)
        {
            // 02 represents the 2 digit. So forth, 2:2 => 02:02
            return string.Format("{0:mm\\:ss}:{1:000}", timeToConvert, timeToConvert.Milliseconds);
        }

        return string.Format("{0:hh\\:mm\\:ss}:{1:000}", timeToConvert, timeToConvert.Milliseconds);

    }


    // Names the program's callers use for the members above.
    public float ToFloat() => GetFloat();
    public float GetFloatVal() => GetFloat();
    public float Value => GetFloat();
    public double GetDoubleVal() => GetDouble();
    public int Microseconds => GetMicros();
    public long Milliseconds => GetMilliseconds();
    public long GetTotalMilliseconds() => GetMilliseconds();
    public static string MiliToStr(long milliSeconds) => FormatMilliseconds(milliSeconds);
    public static long Mod(long value, long max) => Remainder(value, max);
    public static void Save(XmlSaveFile a_saveFile, XmlElement parent, string name, PositionValue val) => SaveElement(a_saveFile, parent, name, val);
    public static void ghx(XmlSaveFile a_saveFile, XmlElement parent, string name, PositionValue val) => SaveElement(a_saveFile, parent, name, val);
    public static bool TryToLoad(XmlLoadFile a_loadFile, XmlNode parent, string name, ref PositionValue val) => TryLoadElement(a_loadFile, parent, name, ref val);
    public static bool Load(XmlLoadFile a_loadFile, XmlNode parent, string name, ref PositionValue val) => TryLoadElement(a_loadFile, parent, name, ref val);
    public static bool ghy(XmlLoadFile a_loadFile, XmlNode parent, string name, ref PositionValue val) => TryLoadElement(a_loadFile, parent, name, ref val);
}
