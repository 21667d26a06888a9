/*
 * Holds one value whose kind is chosen by its constructor, with an optional IntPair context. Only
 * the fields for the current ValueKind carry data. Scalar constructors fill the bool, int and
 * float fields together, so each of those getters gives a converted value. Tuple and list kinds
 * keep their items in intList or stringList. Every constructor starts from InitDefaults, and Clear
 * returns to that same empty state. CopyFrom takes another value's fields and either shares or
 * duplicates its object.
 */
global using VariantValue = TypedValue;
using System;
using System.Collections.Generic;
using System.Drawing;



public sealed class TypedValue
{
    /// <summary>
    /// None until a typed constructor runs. Getters never check it, so reading a field of another
    /// kind returns that field's default.
    /// </summary>
    private ValueKind kind;
    /// <summary>
    /// Set by the constructors that take an IntPair; a fresh IntPair otherwise.
    /// </summary>
    private IntPair context;
    private Boolean boolValue;
    private int intValue;
    private float floatValue;
    private String stringValue;
    private String secondStringValue;
    private Point pointValue;
    private PointF pointFValue;
    private Rectangle rectValue;
    private RectangleF rectFValue;
    private Color colorValue;
    /// <summary>
    /// The only reference-type payload; CopyFrom decides whether it is shared or duplicated.
    /// </summary>
    private EmptyRecord objectValue;

    /// <summary>
    /// Holds the items of Int2 to Int5 and IntList values. Created by the initializer so
    /// InitDefaults can clear it before a constructor adds to it.
    /// </summary>
    private List<int> intList = new List<int>();
    private List<string> stringList = new List<string>();

    public TypedValue()
    {
        InitDefaults();
    }

    public TypedValue(Boolean a)
    {
        InitDefaults();
        kind = ValueKind.Bool;
        boolValue = a;
        intValue = a ? 1 : 0;
        // true gives int 1 and float 1; false gives 0 and 0.
        floatValue = a ? 1 : 0;
    }

    public TypedValue(int a)
    {
        InitDefaults();
        kind = ValueKind.Int;
        boolValue = a != 0;
        intValue = a;
        floatValue = a;
    }

    public TypedValue(float a)
    {
        InitDefaults();
        kind = ValueKind.Float;
        boolValue = a != 0;
        // The cast truncates toward zero: 2.7 gives int 2 and -2.7 gives -2. boolValue is true for
        // any nonzero float, even 0.3, whose int is 0.
        intValue = (int)a;
        floatValue = a;
    }

    public TypedValue(int a, int b)
    {
        InitDefaults();
        kind = ValueKind.Int2;
        intList.Add(a);
        intList.Add(b);
    }

    public TypedValue(int a, int b, int c)
    {
        InitDefaults();
        kind = ValueKind.Int3;
        intList.Add(a);
        intList.Add(b);
        intList.Add(c);
    }

    public TypedValue(int a, int b, int c, int d)
    {
        InitDefaults();
        kind = ValueKind.Int4;
        intList.Add(a);
        intList.Add(b);
        intList.Add(c);
        intList.Add(d);
    }

    public TypedValue(int a, int b, int c, int d, int e)
    {
        InitDefaults();
        kind = ValueKind.Int5;
        intList.Add(a);
        intList.Add(b);
        intList.Add(c);
        intList.Add(d);
        intList.Add(e);
    }

    public TypedValue(List<int> a)
    {
        InitDefaults();
        kind = ValueKind.IntList;
        // Items are copied, so later changes to the caller's list do not reach this value; a null
        // list throws.
        foreach (var t in a)
        {
            intList.Add(t);
        }
    }

    public TypedValue(List<String> a)
    {
        InitDefaults();
        kind = ValueKind.StringList;
        foreach (var t in a)
        {
            stringList.Add(t);
        }
    }

    public TypedValue(String a)
    {
        InitDefaults();
        kind = ValueKind.String;
        stringValue = a;
    }

    /// <summary>
    /// Point, rectangle and Color values are structs, so each is stored as a copy.
    /// </summary>
    public TypedValue(Point a)
    {
        InitDefaults();
        kind = ValueKind.Point;
        pointValue = a;
    }
    public TypedValue(PointF a)
    {
        InitDefaults();
        kind = ValueKind.PointF;
        pointFValue = a;
    }
    public TypedValue(Rectangle a)
    {
        InitDefaults();
        kind = ValueKind.Rectangle;
        rectValue = a;
    }
    public TypedValue(RectangleF a)
    {
        InitDefaults();
        kind = ValueKind.RectangleF;
        rectFValue = a;
    }
    public TypedValue(Color a)
    {
        InitDefaults();
        kind = ValueKind.Color;
        colorValue = a;
    }
    public TypedValue(EmptyRecord a)
    {
        InitDefaults();
        kind = ValueKind.Object;
        // The Object kind keeps the given reference, not a copy.
        objectValue = a;
    }

    /// <summary>
    /// The IntPair overloads mirror the ones above, adding the context. The ints after the IntPair
    /// are the items, so five of them give Int5.
    /// </summary>
    public TypedValue(IntPair a, Boolean b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Bool;
        boolValue = b;
        intValue = b ? 1 : 0;
        floatValue = b ? 1 : 0;
    }

    public TypedValue(IntPair a, int b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Int;
        boolValue = b != 0;
        intValue = b;
        floatValue = b;
    }

    public TypedValue(IntPair a, float b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Float;
        boolValue = b != 0;
        intValue = (int)b;
        floatValue = b;
    }

    public TypedValue(IntPair a, List<int> b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.IntList;
        foreach (var t in b)
        {
            intList.Add(t);
        }
    }
    public TypedValue(IntPair a, List<String> b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.StringList;
        foreach (var t in b)
        {
            stringList.Add(t);
        }
    }
    public TypedValue(IntPair a, int b, int c)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Int2;
        intList.Add(b);
        intList.Add(c);
    }
    public TypedValue(IntPair a, int b, int c, int d)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Int3;
        intList.Add(b);
        intList.Add(c);
        intList.Add(d);
    }
    public TypedValue(IntPair a, int b, int c, int d, int e)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Int4;
        intList.Add(b);
        intList.Add(c);
        intList.Add(d);
        intList.Add(e);
    }
    public TypedValue(IntPair a, int b, int c, int d, int e, int f)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Int5;
        intList.Add(b);
        intList.Add(c);
        intList.Add(d);
        intList.Add(e);
        intList.Add(f);
    }
    public TypedValue(IntPair a, String b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.String;
        stringValue = b;
    }
    public TypedValue(IntPair a, Point b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Point;
        pointValue = b;
    }
    public TypedValue(IntPair a, PointF b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.PointF;
        pointFValue = b;
    }
    public TypedValue(IntPair a, Rectangle b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Rectangle;
        rectValue = b;
    }
    public TypedValue(IntPair a, RectangleF b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.RectangleF;
        rectFValue = b;
    }
    public TypedValue(IntPair a, Color b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Color;
        colorValue = b;
    }
    public TypedValue(IntPair a, EmptyRecord b)
    {
        InitDefaults();
        context = a;
        kind = ValueKind.Object;
        objectValue = b;
    }

    /// <summary>
    /// Goes through ResetAll to ResetFields, which sets the same state that InitDefaults gives a
    /// new TypedValue.
    /// </summary>
    public void Clear()
    {
        ResetAll();
    }

    public int GetFirstInt()
    {
        // GetFirstInt to GetFifthInt index intList directly and throw ArgumentOutOfRangeException
        // when it has fewer items, such as GetThirdInt on an Int2.
        return intList[0];
    }

    public int GetSecondInt()
    {
        return intList[1];
    }

    public int GetThirdInt()
    {
        return intList[2];
    }
    public int GetFourthInt()
    {
        return intList[3];
    }
    public int GetFifthInt()
    {
        return intList[4];
    }

    /// <summary>
    /// Strings become empty rather than null, and the color becomes the empty Color.
    /// </summary>
    public void InitDefaults()
    {
        kind = ValueKind.None;
        context = new IntPair();
        boolValue = false;
        intValue = 0;
        floatValue = 0;
        intList.Clear();
        stringList.Clear();
        stringValue = "";
        pointValue = new Point(0, 0);
        pointFValue = new PointF(0, 0);
        rectValue = new Rectangle(0, 0, 0, 0);
        rectFValue = new RectangleF(0, 0, 0, 0);
        colorValue = new Color();
        objectValue = null;
    }

    public void ResetAll()
    {
        ResetFields();
    }

    public void ResetFields()
    {
        kind = ValueKind.None;
        context = new IntPair();
        boolValue = false;
        intValue = 0;
        floatValue = 0;
        intList.Clear();
        stringList.Clear();
        stringValue = "";
        pointValue = new Point(0, 0);
        pointFValue = new PointF(0, 0);
        rectValue = new Rectangle(0, 0, 0, 0);
        rectFValue = new RectangleF(0, 0, 0, 0);
        colorValue = new Color();
        objectValue = null;
    }

    /// <summary>
    /// With b true, the object is a.objectValue.Duplicate(); with false, both values share the same
    /// reference. Lists are copied item by item and the struct fields by value.
    /// </summary>
    public void CopyFrom(TypedValue a, Boolean b)
    {
        ResetFields();
        boolValue = a.boolValue;
        context = a.context;
        kind = a.kind;
        intValue = a.intValue;
        floatValue = a.floatValue;
        foreach (var t in a.intList)
        {
            intList.Add(t);
        }
        foreach (var t in a.stringList)
        {
            stringList.Add(t);
        }
        stringValue = a.stringValue;

        pointValue = a.pointValue;
        pointFValue = a.pointFValue;
        rectValue = a.rectValue;
        rectFValue = a.rectFValue;
        colorValue = a.colorValue;
        if (b)
        {
            objectValue?.Refresh();
            objectValue = a.objectValue?.Duplicate();
        }
        else
        {
            objectValue = a.objectValue;
        }
    }

    /// <summary>
    /// Calls Refresh on the held object but keeps the reference.
    /// </summary>
    public void DisposeObjectValue()
    {
        objectValue?.Refresh();
    }

    public ValueKind GetKind()
    {
        return kind;
    }

    public IntPair GetContext()
    {
        return context;
    }

    public Boolean GetBoolValue()
    {
        return boolValue;
    }

    public int GetIntValue()
    {
        return intValue;
    }

    public float GetFloatValue()
    {
        return floatValue;
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by the caller alter this value.
    /// </summary>
    public List<int> GetIntList()
    {
        return intList;
    }

    /// <summary>
    /// As with GetIntList, the returned list is this value's own.
    /// </summary>
    public List<String> GetStringList()
    {
        return stringList;
    }

    public String GetStringValue()
    {
        return stringValue;
    }

    public Point GetPointValue()
    {
        return pointValue;
    }

    public PointF GetPointFValue()
    {
        return pointFValue;
    }

    public Rectangle GetRectValue()
    {
        return rectValue;
    }

    public RectangleF GetRectFValue()
    {
        return rectFValue;
    }

    public Color GetColorValue()
    {
        return colorValue;
    }

    public EmptyRecord GetObjectValue()
    {
        return objectValue;
    }
}

/// <summary>
/// The kind of value a TypedValue holds (None for an empty one), in the order of its constructors.
/// </summary>
public enum ValueKind
{
    None,
    Bool,
    Int,
    Float,
    /// <summary>
    /// Int2 to Int5 keep their items in intList, read by GetFirstInt to GetFifthInt.
    /// </summary>
    Int2,
    Int3,
    Int4,
    Int5,
    IntList,
    StringList,
    String,
    Point,
    PointF,
    Rectangle,
    RectangleF,
    Color,
    Object
}

/// <summary>
/// The object a TypedValue holds as ValueKind.Object, empty of its own: a value kept by a deep
/// CopyFrom is the copy Duplicate gives, and Refresh is called on the old one before it is let go.
/// </summary>
public class EmptyRecord
{
    public virtual void Refresh()
    {
    }

    public virtual EmptyRecord Duplicate()
    {
        // MemberwiseClone makes a shallow copy of the runtime type, so a derived record duplicates
        // as its own type, with reference fields shared.
        return (EmptyRecord)MemberwiseClone();
    }
}
