global using FontSettings = TextFontStyle;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using ReactiveUI;

/// <summary>
/// This class represents the style attributes of a text font.
/// </summary>
public sealed class TextFontStyle : ReactiveObject
{
    /// <summary>
    /// Font family name
    /// </summary>
    private IGTextFontFamily _fontFamily = new IGTextFontFamily("");
    /// <summary>
    /// Font family name
    /// </summary>
    public IGTextFontFamily Family { get {
        return _fontFamily; }
        set {
            // Each setter also raises its Readonly twin, which has no setter of its own and so
            // would never notify bindings otherwise.
            if(_fontFamily == value)
                return;
            _fontFamily = value;
            this.RaisePropertyChanged("Family");
            this.RaisePropertyChanged("FamilyReadonly");
        }
    }

    /// <summary>
    /// Font bold attribute
    /// </summary>
    private bool _IsBold;
    /// <summary>
    /// Font bold attribute
    /// </summary>
    public bool IsBold {
        get { return _IsBold; }
        set {
            if (_IsBold == value)
                return;
            _IsBold = value;
            this.RaisePropertyChanged("IsBold");
            this.RaisePropertyChanged("IsBoldReadonly");
        }
    }

    /// <summary>
    /// Font italic attribute
    /// </summary>

    private bool _IsItalic;

    /// <summary>
    /// Font italic attribute
    /// </summary>
    public bool IsItalic {
        get { return _IsItalic; }
        set {
            if (_IsItalic == value)
                return;
            _IsItalic = value;
            this.RaisePropertyChanged("IsItalic");
            this.RaisePropertyChanged("IsItalicReadonly");
        }
    }

    /// <summary>
    /// Font underline attribute
    /// </summary>
    private bool _IsUnderline;
    /// <summary>
    /// Font underline attribute
    /// </summary>
    public bool IsUnderline {
        get { return _IsUnderline; }
        set {
            if (_IsUnderline == value)
                return;
            _IsUnderline = value;
            this.RaisePropertyChanged("IsUnderline");
            this.RaisePropertyChanged("IsUnderlineReadonly");
        }
    }

    /// <summary>
    /// Font strikeout attribute
    /// </summary>
    private bool _IsStrikeout;
    /// <summary>
    /// Font strikeout attribute
    /// </summary>
    public bool IsStrikeout {
        get { return _IsStrikeout; }
        set {
            if(_IsStrikeout == value)
                return;
            _IsStrikeout = value;
            this.RaisePropertyChanged("IsStrikeout");
            this.RaisePropertyChanged("IsStrikeoutReadonly");
        }
    }

    /// <summary>
    /// ReadOnly property of Family
    /// </summary>
    public IGTextFontFamily FamilyReadonly { get {
        // The Readonly properties return the same fields. Views see their updates only because the
        // matching setters raise these names.
        return _fontFamily; } }

    /// <summary>
    /// Readonly property of IsBold
    /// </summary>
    public bool IsBoldReadonly { get {
        return _IsBold; } }

    /// <summary>
    /// Readonly property of IsItalic
    /// </summary>
    public bool IsItalicReadonly { get {
        return _IsItalic; } }

    /// <summary>
    /// Readonly property of IsUnderline
    /// </summary>
    public bool IsUnderlineReadonly { get {
        return _IsUnderline; } }

    /// <summary>
    /// Readonly property of IsStrikeout
    /// </summary>
    public bool IsStrikeoutReadonly { get {
        return _IsStrikeout; } }

    /// <summary>
    /// Reset method manually resets all properties that define a TextFontStyle.
    /// </summary>
    public void Reset()
    {
        _fontFamily = new IGTextFontFamily("");
        _IsBold = false;
        _IsItalic = false;
        _IsUnderline = false;
        _IsStrikeout = false;
    }

    /// <summary>
    /// Make a copy of the current TextFontStyle and return.
    /// </summary>
    /// <returns>a copy of the current object</returns>
    public TextFontStyle Clone()
    {
        // Filled through CopyFrom, so the new instance raises no notifications while being set up.
        var newCopy = new TextFontStyle();
        newCopy.CopyFrom(this);
        return newCopy;
    }

    /// <summary>
    /// The CopyFrom method copies an entire TextFontStyle to this TextFontStyle.
    /// </summary>
    /// <param name="copyFrom">TextFontStyle to copy from</param>
    public void CopyFrom(TextFontStyle copyFrom)
    {
        this._fontFamily = copyFrom.Family;
        this._IsBold = copyFrom.IsBold;
        this._IsItalic = copyFrom.IsItalic;
        this._IsUnderline = copyFrom.IsUnderline;
        this._IsStrikeout = copyFrom.IsStrikeout;
    }

    /// <summary>
    /// Both operands are dereferenced, so neither may be null. The family is compared with == as
    /// well.
    /// </summary>
    public static bool operator ==(TextFontStyle a, TextFontStyle b)
    {

        if (a._fontFamily == b._fontFamily)
        {
            if (a.IsBold == b.IsBold)
                if (a.IsItalic == b.IsItalic)
                    if (a.IsUnderline == b.IsUnderline)
                        return a._IsStrikeout == b.IsStrikeout;
        }
        return false;
    }

    public static bool operator !=(TextFontStyle a, TextFontStyle b) { return !(a == b); }
}
