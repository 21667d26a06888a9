/*
 * Holds one value of several possible kinds: scalars, text, integer or string lists,
 * System.Drawing points, rectangles and colours, or a StubHandler object, optionally tagged with
 * an IntPair context. Each constructor runs Initialize, then sets the kind, the context when
 * given, and the matching field. The getters do not check _Kind, so reading a field the
 * constructor did not set returns the default Initialize gave it. CopyFrom moves all fields
 * between instances and either shares the object value or stores the result of its ReturnNull.
 */
using System.Collections.Generic;
using System.Drawing;

public sealed class VariantValue
{
  private VariantKind _Kind;
  private IntPair _Context;
  private bool _BoolValue;
  private int _IntValue;
  private float _FloatValue;
  private string _StringValue;
  private Point _PointValue;
  private PointF _PointFValue;
  private Rectangle _RectangleValue;
  private RectangleF _RectangleFValue;
  private Color _ColorValue;
  private StubHandler _ObjectValue;
  /// <summary>
  /// The field initializer runs before any constructor body, so Initialize can call Clear on these
  /// lists. The Int2 to Int5 and IntList values are kept here.
  /// </summary>
  private List<int> _IntValues = new List<int>();
  private List<string> _StringValues = new List<string>();

  public VariantValue()
  {
    this.Initialize();
  }

  /// <summary>
  /// A bool is also stored as 1 or 0 in the int and float fields, so GetIntValue and GetFloatValue
  /// give a numeric view of it.
  /// </summary>
  public VariantValue(bool aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Bool;
    this._BoolValue = aValue;
    this._IntValue = aValue ? 1 : 0;
    this._FloatValue = aValue ? 1f : 0f;
  }

  /// <summary>
  /// The bool field gets aValue != 0 and the float field the converted value: 5 gives true and 5f,
  /// and 0 gives false and 0f.
  /// </summary>
  public VariantValue(int aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Int;
    this._BoolValue = aValue != 0;
    this._IntValue = aValue;
    this._FloatValue = (float) aValue;
  }

  /// <summary>
  /// The int field gets the float cast to int, which truncates toward zero: 2.7f gives 2 and -2.7f
  /// gives -2. The bool is true for any nonzero value, so 0.4f gives int 0 but bool true.
  /// </summary>
  public VariantValue(float aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Float;
    this._BoolValue = aValue != 0f;
    this._IntValue = (int) aValue;
    this._FloatValue = aValue;
  }

  /// <summary>
  /// The multi-int kinds fill only _IntValues; _IntValue stays 0, so read them with GetFirstInt and
  /// the getters after it.
  /// </summary>
  public VariantValue(int aValue1, int aValue2)
  {
    this.Initialize();
    this._Kind = VariantKind.Int2;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
  }

  public VariantValue(int aValue1, int aValue2, int aValue3)
  {
    this.Initialize();
    this._Kind = VariantKind.Int3;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
  }

  public VariantValue(int aValue1, int aValue2, int aValue3, int aValue4)
  {
    this.Initialize();
    this._Kind = VariantKind.Int4;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
    this._IntValues.Add(aValue4);
  }

  public VariantValue(int aValue1, int aValue2, int aValue3, int aValue4, int aValue5)
  {
    this.Initialize();
    this._Kind = VariantKind.Int5;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
    this._IntValues.Add(aValue4);
    this._IntValues.Add(aValue5);
  }

  /// <summary>
  /// Copies the elements into this instance's own list, so later changes to aValues do not appear
  /// here; a null list throws when enumerated.
  /// </summary>
  public VariantValue(List<int> aValues)
  {
    this.Initialize();
    this._Kind = VariantKind.IntList;
    foreach (int value in aValues)
      this._IntValues.Add(value);
  }

  public VariantValue(List<string> aValues)
  {
    this.Initialize();
    this._Kind = VariantKind.StringList;
    foreach (string value in aValues)
      this._StringValues.Add(value);
  }

  public VariantValue(string aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.String;
    this._StringValue = aValue;
  }

  public VariantValue(Point aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Point;
    this._PointValue = aValue;
  }

  public VariantValue(PointF aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.PointF;
    this._PointFValue = aValue;
  }

  public VariantValue(Rectangle aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Rectangle;
    this._RectangleValue = aValue;
  }

  public VariantValue(RectangleF aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.RectangleF;
    this._RectangleFValue = aValue;
  }

  public VariantValue(Color aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Color;
    this._ColorValue = aValue;
  }

  public VariantValue(StubHandler aValue)
  {
    this.Initialize();
    this._Kind = VariantKind.Object;
    this._ObjectValue = aValue;
  }

  /// <summary>
  /// The context-taking constructors repeat the plain ones and differ only in setting _Context;
  /// without one, the context is a new IntPair().
  /// </summary>
  public VariantValue(IntPair aContext, bool aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Bool;
    this._BoolValue = aValue;
    this._IntValue = aValue ? 1 : 0;
    this._FloatValue = aValue ? 1f : 0f;
  }

  public VariantValue(IntPair aContext, int aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Int;
    this._BoolValue = aValue != 0;
    this._IntValue = aValue;
    this._FloatValue = (float) aValue;
  }

  public VariantValue(IntPair aContext, float aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Float;
    this._BoolValue = aValue != 0f;
    this._IntValue = (int) aValue;
    this._FloatValue = aValue;
  }

  public VariantValue(IntPair aContext, List<int> aValues)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.IntList;
    foreach (int value in aValues)
      this._IntValues.Add(value);
  }

  public VariantValue(IntPair aContext, List<string> aValues)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.StringList;
    foreach (string value in aValues)
      this._StringValues.Add(value);
  }

  public VariantValue(IntPair aContext, int aValue1, int aValue2)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Int2;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
  }

  public VariantValue(IntPair aContext, int aValue1, int aValue2, int aValue3)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Int3;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
  }

  public VariantValue(IntPair aContext, int aValue1, int aValue2, int aValue3, int aValue4)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Int4;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
    this._IntValues.Add(aValue4);
  }

  public VariantValue(IntPair aContext, int aValue1, int aValue2, int aValue3, int aValue4, int aValue5)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Int5;
    this._IntValues.Add(aValue1);
    this._IntValues.Add(aValue2);
    this._IntValues.Add(aValue3);
    this._IntValues.Add(aValue4);
    this._IntValues.Add(aValue5);
  }

  public VariantValue(IntPair aContext, string aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.String;
    this._StringValue = aValue;
  }

  public VariantValue(IntPair aContext, Point aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Point;
    this._PointValue = aValue;
  }

  public VariantValue(IntPair aContext, PointF aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.PointF;
    this._PointFValue = aValue;
  }

  public VariantValue(IntPair aContext, Rectangle aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Rectangle;
    this._RectangleValue = aValue;
  }

  public VariantValue(IntPair aContext, RectangleF aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.RectangleF;
    this._RectangleFValue = aValue;
  }

  public VariantValue(IntPair aContext, Color aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Color;
    this._ColorValue = aValue;
  }

  public VariantValue(IntPair aContext, StubHandler aValue)
  {
    this.Initialize();
    this._Context = aContext;
    this._Kind = VariantKind.Object;
    this._ObjectValue = aValue;
  }

  /// <summary>
  /// ResetAll, Reset and ClearValues all end in the same full reset.
  /// </summary>
  public void ResetAll()
  {
    this.Reset();
  }

  /// <summary>
  /// GetFirstInt to GetFifthInt index _IntValues directly, so asking for a position the kind did
  /// not fill, such as GetThirdInt on an Int2 value, throws ArgumentOutOfRangeException.
  /// </summary>
  public int GetFirstInt()
  {
    return this._IntValues[0];
  }

  public int GetSecondInt()
  {
    return this._IntValues[1];
  }

  public int GetThirdInt()
  {
    return this._IntValues[2];
  }

  public int GetFourthInt()
  {
    return this._IntValues[3];
  }

  public int GetFifthInt()
  {
    return this._IntValues[4];
  }

  /// <summary>
  /// Sets the same defaults as ClearValues: kind None, an empty string, zeroed numbers and
  /// geometry, a default colour and no object. Both lists are emptied in place rather than
  /// replaced.
  /// </summary>
  public void Initialize()
  {
    this._Kind = VariantKind.None;
    this._Context = new IntPair();
    this._BoolValue = false;
    this._IntValue = 0;
    this._FloatValue = 0f;
    this._IntValues.Clear();
    this._StringValues.Clear();
    this._StringValue = "";
    this._PointValue = new Point(0, 0);
    this._PointFValue = new PointF(0f, 0f);
    this._RectangleValue = new Rectangle(0, 0, 0, 0);
    this._RectangleFValue = new RectangleF(0f, 0f, 0f, 0f);
    this._ColorValue = new Color();
    this._ObjectValue = (StubHandler) null;
  }

  public void Reset()
  {
    this.ClearValues();
  }

  public void ClearValues()
  {
    this._Kind = VariantKind.None;
    this._Context = new IntPair();
    this._BoolValue = false;
    this._IntValue = 0;
    this._FloatValue = 0f;
    this._IntValues.Clear();
    this._StringValues.Clear();
    this._StringValue = "";
    this._PointValue = new Point(0, 0);
    this._PointFValue = new PointF(0f, 0f);
    this._RectangleValue = new Rectangle(0, 0, 0, 0);
    this._RectangleFValue = new RectangleF(0f, 0f, 0f, 0f);
    this._ColorValue = new Color();
    this._ObjectValue = (StubHandler) null;
  }

  public void CopyFrom(VariantValue aSrc, bool aDeep)
  {
    // Clears this instance, then copies every field whatever the kind. List elements are appended
    // one by one, so these lists stay separate from aSrc's. Passing this instance as aSrc leaves
    // it cleared, because ClearValues empties the fields before they are read.
    this.ClearValues();
    this._BoolValue = aSrc._BoolValue;
    this._Context = aSrc._Context;
    this._Kind = aSrc._Kind;
    this._IntValue = aSrc._IntValue;
    this._FloatValue = aSrc._FloatValue;
    foreach (int value in aSrc._IntValues)
      this._IntValues.Add(value);
    foreach (string value in aSrc._StringValues)
      this._StringValues.Add(value);
    this._StringValue = aSrc._StringValue;
    this._PointValue = aSrc._PointValue;
    this._PointFValue = aSrc._PointFValue;
    this._RectangleValue = aSrc._RectangleValue;
    this._RectangleFValue = aSrc._RectangleFValue;
    this._ColorValue = aSrc._ColorValue;
    // With aDeep the object value is the result of calling ReturnNull on the source object;
    // otherwise both instances refer to the same object.
    if (aDeep)
      this._ObjectValue = aSrc._ObjectValue != null ? aSrc._ObjectValue.ReturnNull() : (StubHandler) null;
    else
      this._ObjectValue = aSrc._ObjectValue;
  }

  public void ReleaseObject()
  {
    // Calls DoNothing on the object value when there is one, and keeps the reference itself.
    if (this._ObjectValue == null)
      return;
    this._ObjectValue.DoNothing();
  }

  public VariantKind GetKind()
  {
    return this._Kind;
  }

  public IntPair GetContext()
  {
    return this._Context;
  }

  public bool GetBoolValue()
  {
    return this._BoolValue;
  }

  public int GetIntValue()
  {
    return this._IntValue;
  }

  public float GetFloatValue()
  {
    return this._FloatValue;
  }

  public List<int> GetIntValues()
  {
    // Returns the internal list itself, so changes made through it alter this value;
    // GetStringValues does the same for the string list.
    return this._IntValues;
  }

  public List<string> GetStringValues()
  {
    return this._StringValues;
  }

  public string GetStringValue()
  {
    return this._StringValue;
  }

  public Point GetPointValue()
  {
    return this._PointValue;
  }

  public PointF GetPointFValue()
  {
    return this._PointFValue;
  }

  public Rectangle GetRectangleValue()
  {
    return this._RectangleValue;
  }

  public RectangleF GetRectangleFValue()
  {
    return this._RectangleFValue;
  }

  public Color GetColorValue()
  {
    return this._ColorValue;
  }

  public StubHandler GetObjectValue()
  {
    return this._ObjectValue;
  }
}
