/*
 * Holds a font choice for text rendering: a family and four style flags. Each setter returns early
 * when the value is equal. Otherwise it raises a change notification for itself and for its
 * Readonly mirror, which only returns the main value. ResetToDefaults, CopyFrom and CreateCopy
 * write the backing fields directly, so they raise no notifications. The == operator compares
 * family and flags rather than references.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using ReactiveUI;

public sealed class FontSettings : ReactiveObject
{
    private IGTextFontFamily _family = new("");
    private bool _isBold;
    private bool _isItalic;
    private bool _isUnderline;
    private bool _isStrikeout;

    public FontSettings() { }

    public IGTextFontFamily Family
    {
        get => _family;
        set
        {
            if (_family == value) return;

            _family = value;

            this.RaisePropertyChanged(nameof(Family));
            this.RaisePropertyChanged(nameof(FamilyReadonly));
        }
    }

    public bool IsBold
    {
        get => _isBold;
        set
        {
            if (_isBold == value) return;

            _isBold = value;

            this.RaisePropertyChanged(nameof(IsBold));
            this.RaisePropertyChanged(nameof(IsBoldReadonly));
        }
    }

    public bool IsItalic
    {
        get => _isItalic;
        set
        {
            if (_isItalic == value) return;

            _isItalic = value;

            this.RaisePropertyChanged(nameof(IsItalic));
            this.RaisePropertyChanged(nameof(IsItalicReadonly));
        }
    }

    public bool IsUnderline
    {
        get => _isUnderline;
        set
        {
            if (_isUnderline == value) return;

            _isUnderline = value;

            this.RaisePropertyChanged(nameof(IsUnderline));
            this.RaisePropertyChanged(nameof(IsUnderlineReadonly));
        }
    }

    public bool IsStrikeout
    {
        get => _isStrikeout;
        set
        {
            if (_isStrikeout == value) return;

            _isStrikeout = value;

            this.RaisePropertyChanged(nameof(IsStrikeout));
            this.RaisePropertyChanged(nameof(IsStrikeoutReadonly));
        }
    }

    public IGTextFontFamily FamilyReadonly => Family;
    public bool IsBoldReadonly => IsBold;
    public bool IsItalicReadonly => IsItalic;
    public bool IsUnderlineReadonly => IsUnderline;
    public bool IsStrikeoutReadonly => IsStrikeout;

    public void ResetToDefaults()
    {
        _family = new IGTextFontFamily("");
        _isBold = false;
        _isItalic = false;
        _isUnderline = false;
        _isStrikeout = false;
    }

    public FontSettings CreateCopy()
    {
        // The copy is filled through CopyFrom, so building it raises no property notifications.
        var model = new FontSettings();

        model.CopyFrom(this);

        return model;
    }

    public void CopyFrom(FontSettings model)
    {
        // Family is assigned as the same instance the source holds, while the four flags are
        // copied by value.
        _family = model.Family;
        _isBold = model.IsBold;
        _isItalic = model.IsItalic;
        _isUnderline = model.IsUnderline;
        _isStrikeout = model.IsStrikeout;
    }

    public static bool operator ==(FontSettings a, FontSettings b)
    {
        // Two settings are equal only when the family and all four flags match; for example, two
        // settings that differ only in IsItalic are unequal.
        return a.Family == b.Family &&
               a.IsBold == b.IsBold &&
               a.IsItalic == b.IsItalic &&
               a.IsUnderline == b.IsUnderline &&
               a.IsStrikeout == b.IsStrikeout;
    }

    public static bool operator !=(FontSettings a, FontSettings b)
        => !(a == b);
}
