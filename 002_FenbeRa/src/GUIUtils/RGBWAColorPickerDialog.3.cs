/*
 * Holds the dialog's colour as byte channels R, G, B, W and A, mirrored as hue, saturation and
 * value, as hex text and as the two styled properties Color and ColorRGBW. Channel setters store a
 * byte and hand off to UpdateFromRgbwChannels, the HSV setters to UpdateFromHsv, and valid hex
 * text or an outside change to Color or ColorRGBW goes through SetFromAvaloniaColor or
 * SetFromRGBWAColor. The flag _isUpdatingInternally is read by the class handlers and the HexText
 * setter so that internal writes are not handled again as user input. Two palette collections are
 * built per instance from one hex table.
 */
#pragma warning disable CA2211

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using FenbeRa.Performance;
using Color = Avalonia.Media.Color;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Outside writes to this property reach the dialog through the class handler in the static
    /// constructor, not through the CLR wrapper.
    /// </summary>
    public static readonly StyledProperty<Color> ColorProperty = AvaloniaProperty.Register<RgbwaColorPickerDialog, Color>(
        nameof(Color), Color.FromRgb(255, 0, 0), defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<ColorRGBW> ColorRGBWProperty = AvaloniaProperty.Register<RgbwaColorPickerDialog, ColorRGBW>(
        nameof(ColorRGBW), new ColorRGBW(255, 0, 0, 0, 255), defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Setting this with SetValue directly skips the wrapper below, so W is not zeroed in that
    /// case.
    /// </summary>
    public static readonly StyledProperty<bool> EnableChannelWProperty = AvaloniaProperty.Register<RgbwaColorPickerDialog, bool>(
        nameof(EnableChannelW), true, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<bool> EnableChannelAProperty = AvaloniaProperty.Register<RgbwaColorPickerDialog, bool>(
        nameof(EnableChannelA), true, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    private byte _g;
    private byte _b;
    private byte _w;
    private double _hue;
    private double _sat;
    /// <summary>
    /// While true, changes to Color, ColorRGBW and HexText are stored without feeding back into the
    /// channels.
    /// </summary>
    private bool _isUpdatingInternally;
    /// <summary>
    /// Captured once in the constructor and shown by PreviousColorBrush, so it keeps the colour the
    /// dialog opened with.
    /// </summary>
    private Color _previousColor;
    private int _selectedTabIndex;
    private Button? _okButton;
    private Button? _cancelButton;
    private Color _adjustColor1;
    private Color _adjustColor2;
    private Color _adjustColor3;
    private Color _adjustColor4;
    private IBrush _centerPreviewBrush;
    private static readonly string[] DefaultColorTableHex =
    [
        "#000000",
        "#FF0000",
        "#00FF00",
        "#0000FF",
        "#FFFF00",
        "#FF00FF",
        "#00FFFF",
        "#FF8000",
        "#80FF00",
        "#FF0080",
        "#8000FF",
        "#00FF80",
        "#0080FF",
        "#FF80FF",
        "#80FFFF",
        "#FF8000",
        "#FFFF80",
        "#800000",
        "#008000",
        "#000080",
        "#808080",
        "#C0C0C0",
        "#808000",
        "#FF0000",
        "#008080",
        "#800080",
        "#FF000000",
        "#FFF8F8F8",
        "#FFF0F0F0",
        "#FFD8D8D8",
        "#FFE8D8D8",
        "#00FF00",
        "#FFF0E0D8",
        "#FFD8F0D8",
        "#FFF0F8D8",
        "#FFE0D8D8",
        "#FFF8E0D8",
        "#FFF0C0D8",
        "#FFE0C0D8",
        "#0000FF",
        "#FFD8C0D8",
        "#FFF0D8E0",
        "#FF202020",
        "#FF404040",
        "#FF606060",
        "#FF808080",
        "#FFa0a0a0",
        "#FFFF00",
        "#FFc0c0c0",
        "#FFe0e0e0",
        "#00000000",
        "#F0202020",
        "#F0404040",
        "#F0606060",
        "#C0000000",
        "#FF00FF",
        "#C0202020",
        "#C0404040",
        "#C0606060",
        "#90000000",
        "#90202020",
        "#90404040",
        "#90606060",
        "#00FFFF",
        "#60000000",
        "#60202020",
        "#60404040",
        "#60606060",
        "#30000000",
        "#30202020",
        "#30404040",
        "#30606060",
        "#18000000",
        "#18202020",
        "#18404040",
        "#18606060",
        "#FFFF8080",
        "#FF8080FF",
        "#FF804040",
        "#FF8080A0",
        "#FF8080C0",
        "#FF8080F0",
        "#FF8080D0",
        "#FF80A080"
    ];

    public ObservableCollection<Color> ColorTable { get; } = new(DefaultColorTableHex.Select(h => Color.Parse(h)));

    /// <summary>
    /// Each entry pairs an opaque display colour with the alpha byte written in the hex string, or
    /// 0 when the string has no alpha digits.
    /// </summary>
    public ObservableCollection<PaletteEntry> ColorTableEntries { get; } =
        new(DefaultColorTableHex.Select((h, index) =>
        {
            var color = Color.Parse(h);
            // For "#FF0000" (7 characters) the extra alpha is 0 even though Color.Parse gives A =
            // 255; for "#C0000000" it is 0xC0 = 192 and the display colour is opaque black.
            var extraAlpha = h.Length > 7 ? color.A : (byte)0;
            var displayColor = new Color(255, color.R, color.G, color.B);
            return new PaletteEntry(displayColor, extraAlpha);
        }));

    private readonly AvaloniaList<ColorRGBW> _customColors = [];
    /// <summary>
    /// -1 means no palette cell is selected.
    /// </summary>
    private int _selectedColorTableIndex = -1;
    /// <summary>
    /// Together with _g, _b, _w at 0 and _val at 1, this matches the red default of ColorProperty.
    /// </summary>
    private byte _r = 255;
    private byte _a = 255;
    private double _val = 1;
    private string _hexText = "#FF0000";
    private IBrush _hexForegroundBrush = Avalonia.Media.Brushes.White;

    static RgbwaColorPickerDialog()
    {
        ColorProperty.Changed.AddClassHandler<RgbwaColorPickerDialog>((dlg, e) =>
        {
            // Skips changes the dialog makes to its own property, which would otherwise re-enter
            // the setters.
            if (dlg._isUpdatingInternally)
            {
                return;
            }

            if (e.NewValue is Color newColor)
            {
                // A colour set from outside need not match any palette cell, so the selection is
                // cleared first.
                dlg.ClearSelectedColorTableIndex();
                dlg.SetFromAvaloniaColor(newColor, keepWhite: false);
            }
        });

        ColorRGBWProperty.Changed.AddClassHandler<RgbwaColorPickerDialog>((dlg, e) =>
        {
            if (dlg._isUpdatingInternally)
            {
                return;
            }

            if (e.NewValue is ColorRGBW newColor)
            {
                dlg.ClearSelectedColorTableIndex();
                dlg.SetFromRGBWAColor(newColor);
            }
        });
    }

    public RgbwaColorPickerDialog()
    {
        // The template resources go in before the XAML loads, so lookups by their keys resolve
        // while the window is built.
        AddTemplateResources();
        InitializeComponent();
        DataContext = this;
        // Read before any syncing so the "previous" swatch shows the value Color held at
        // construction.
        _previousColor = Color;

        SelectPaletteColorCommand = new RelayCommand<PaletteEntry>(OnSelectPaletteColor);
        AdjustBrightnessCommand = new RelayCommand<string>(OnAdjustBrightness);
        AddPaletteColorCommand = new RelayCommand<object>(_ => AddPaletteColor());
        // The remove command is enabled only while CanRemoveColor is true.
        RemovePaletteColorCommand = new RelayCommand<object>(_ => RemovePaletteColor(), _ => CanRemoveColor);
        ResetPaletteCommand = new RelayCommand<object>(_ => ResetPalette());
        // Color is applied first and ColorRGBW second, then the buttons are wired.
        SetFromAvaloniaColor(Color, keepWhite: true);
        SetFromRGBWAColor(ColorRGBW);
        AttachButtons();
    }

    public Color Color
    {
        get => GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public ColorRGBW ColorRGBW
    {
        get => GetValue(ColorRGBWProperty);
        set => SetValue(ColorRGBWProperty, value);
    }

    public bool EnableChannelW
    {
        get => GetValue(EnableChannelWProperty);
        set
        {
            SetValue(EnableChannelWProperty, value);
            // Disabling W zeroes it and refreshes from the RGB channels only; enabling leaves W at
            // 0 until it is set again.
            if (!value)
            {
                _w = 0;
                OnPropertyChanged(nameof(W));
                UpdateFromRgbChannels();
            }
        }
    }

    public bool EnableChannelA
    {
        get => GetValue(EnableChannelAProperty);
        set
        {
            SetValue(EnableChannelAProperty, value);
            UpdateHexFromColor();
        }
    }

    public byte R
    {
        get => _r;
        set
        {
            // Equal values return early so no update or notification runs; the update runs before
            // the notification.
            if (_r == value)
            {
                return;
            }

            _r = value;
            UpdateFromRgbwChannels();
            OnPropertyChanged(nameof(R));
        }
    }

    public byte G
    {
        get => _g;
        set
        {
            if (_g == value)
            {
                return;
            }

            _g = value;
            UpdateFromRgbwChannels();
            OnPropertyChanged(nameof(G));
        }
    }

    public byte B
    {
        get => _b;
        set
        {
            if (_b == value)
            {
                return;
            }

            _b = value;
            UpdateFromRgbwChannels();
            OnPropertyChanged(nameof(B));
        }
    }

    public byte W
    {
        get => _w;
        set
        {
            if (_w == value)
            {
                return;
            }

            // The early return compares the raw value, so writing 200 while W is disabled still
            // stores 0 and raises a notification.
            _w = EnableChannelW ? value : (byte)0;
            UpdateFromRgbwChannels();
            OnPropertyChanged(nameof(W));
        }
    }

    public byte A
    {
        get => _a;
        set
        {
            if (_a == value)
            {
                return;
            }

            // With alpha disabled any written value becomes 255, keeping the colour opaque.
            _a = EnableChannelA ? value : (byte)255;
            UpdateFromRgbwChannels();
            OnPropertyChanged(nameof(A));
        }
    }

    public double Hue
    {
        get => _hue;
        set
        {
            // Changes smaller than 0.0001 are ignored; Hue is not clamped here.
            if (Math.Abs(_hue - value) < 0.0001)
            {
                return;
            }

            _hue = value;
            UpdateFromHsv();
            OnPropertyChanged(nameof(Hue));
        }
    }

    public double Saturation
    {
        get => _sat;
        set
        {
            if (Math.Abs(_sat - value) < 0.0001)
            {
                return;
            }

            _sat = value;
            UpdateFromHsv();
            OnPropertyChanged(nameof(Saturation));
        }
    }

    public double Value
    {
        get => _val;
        set
        {
            // Only Value is clamped to [0, 1]; a write of 1.3 is stored as 1.0, while Hue and
            // Saturation keep what they are given.
            var clamped = Math.Clamp(value, 0.0, 1.0);
            if (Math.Abs(_val - clamped) < 0.0001)
            {
                return;
            }

            _val = clamped;
            UpdateFromHsv();
            OnPropertyChanged(nameof(Value));
        }
    }

    public HsvColor HsvColor
    {
        // Alpha is reported as 1.0 when the A channel is disabled; otherwise _a = 128 gives about
        // 0.502.
        get => new(
            EnableChannelA ? (_a / 255.0) : 1.0,
            _hue,
            _sat,
            _val);
        set
        {
            _hue = value.H;
            _sat = value.S;
            _val = value.V;
            // Math.Round rounds halves to even, so an alpha of 0.5 gives 127.5 and then 128.
            _a = (byte)Math.Round((EnableChannelA ? value.A : 1.0) * 255.0);
            UpdateFromHsv();
        }
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            // The two tab flags are derived from this index, so both are notified along with it.
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
            OnPropertyChanged(nameof(IsPaletteTabSelected));
            OnPropertyChanged(nameof(IsSpectrumTabSelected));
        }
    }

    /// <summary>
    /// Scales saturation to 0..255; writing 127.5 stores 0.5. This setter raises no change
    /// notification of its own.
    /// </summary>
    public double Saturation255
    {
        get => _sat * 255.0;
        set
        {
            var clamped = Math.Clamp(value / 255.0, 0.0, 1.0);
            if (Math.Abs(_sat - clamped) < 0.0001)
            {
                return;
            }

            _sat = clamped;
            UpdateFromHsv();
        }
    }

    public double Value255
    {
        get => _val * 255.0;
        // Same scaling and clamping as Saturation255, applied to value.
        set
        {
            var clamped = Math.Clamp(value / 255.0, 0.0, 1.0);
            if (Math.Abs(_val - clamped) < 0.0001)
            {
                return;
            }

            _val = clamped;
            UpdateFromHsv();
        }
    }

    public bool IsPaletteTabSelected => SelectedTabIndex == 0;
    public bool IsSpectrumTabSelected => SelectedTabIndex == 1;

    public string HexText
    {
        get => _hexText;
        set
        {
            // Internal writes only store the text, so formatting the hex from the colour cannot
            // loop back into the colour.
            if (_isUpdatingInternally)
            {
                _hexText = value;
                return;
            }

            if (TryParseHex(value, out var color))
            {
                // Valid text is stored in normalized form and applied with keepWhite true; invalid
                // text is kept as typed and the colour is left unchanged.
                _hexText = NormalizeHex(value);
                ClearSelectedColorTableIndex();
                SetFromAvaloniaColor(color, keepWhite: true);
            }
            else
            {
                _hexText = value;
            }

            OnPropertyChanged(nameof(HexText));
        }
    }

    /// <summary>
    /// A new immutable brush is built on every read from the current field value.
    /// </summary>
    public IBrush PreviousColorBrush => new ImmutableSolidColorBrush(_previousColor);
    public IBrush CurrentColorBrush => new ImmutableSolidColorBrush(Color);
    public IBrush HexForegroundBrush => _hexForegroundBrush;

    public Color AdjustColor1
    {
        get => _adjustColor1;
        // Only the dialog sets these; the equality check avoids notifications when the colour
        // stays the same.
        private set
        {
            if (_adjustColor1 == value)
            {
                return;
            }

            _adjustColor1 = value;
            OnPropertyChanged(nameof(AdjustColor1));
        }
    }

    public Color AdjustColor2
    {
        get => _adjustColor2;
        private set
        {
            if (_adjustColor2 == value)
            {
                return;
            }

            _adjustColor2 = value;
            OnPropertyChanged(nameof(AdjustColor2));
        }
    }

    /// <summary>
    /// The pure colour of the current hue, at full saturation and value.
    /// </summary>
    public Color HueColor
    {
        get
        {
            // Saturation and value are fixed at 1 so only the hue decides the colour; for example
            // hue 0 gives red.
            HsvToRgb(_hue, 1.0, 1.0, out byte r, out byte g, out byte b);
            return Color.FromRgb(r, g, b);
        }
    }
}
