/*
 * Implements a color picker dialog. The current color is held in the byte fields _r, _g, _b, _w
 * and _a and in the HSV doubles _hue, _sat and _val. Every way in (channel edits, HSV edits,
 * palette picks, an Avalonia Color) first writes those fields. It then derives Color, ColorRGBW,
 * the hex text, the four brightness swatches and the preview brush, and raises change
 * notifications for the bindings. The _isUpdatingInternally flag marks a running recomputation, so
 * the channel and HSV update methods return early if entered again. ColorTableEntries lists the
 * parsed DefaultColorTableHex entries first, then one entry per item of _customColors, so custom
 * item k sits at index DefaultColorTableHex.Length + k; SelectedColorTableIndex is -1 when nothing
 * is selected.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using FenbeRa.Performance;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia;
using Color = Avalonia.Media.Color;
#pragma warning disable CS8765

namespace FenbeRa.GUIUtils
{
    public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
    {
        // ----------------------------------------------------------------
        // Color palette
        // ----------------------------------------------------------------

        public AvaloniaList<ColorRGBW> CustomColors
        {
            // Returns the same list instance that the palette methods add to and remove from, not
            // a copy.
            get => _customColors;
            set
            {
                // Copies the items into the existing list instead of replacing the field, so the
                // instance handed out by the getter stays the one in use; a null value simply
                // leaves the list empty.
                _customColors.Clear();
                if (value != null)
                {
                    foreach (var c in value)
                        _customColors.Add(c);
                }

                // Rebuild palette from defaults + custom
                RebuildColorTableFromDefaultsAndCustom();

                OnPropertyChanged(nameof(CustomColors));
            }
        }

        // Palette
        public int SelectedColorTableIndex
        {
            get => _selectedColorTableIndex;
            private set
            {
                // Returning on an unchanged index means that clearing an already empty selection
                // raises no notifications.
                if (_selectedColorTableIndex == value)
                    return;

                _selectedColorTableIndex = value;

                // Sync IsSelected flags on existing entries
                for (int i = 0; i < ColorTableEntries.Count; i++)
                    ColorTableEntries[i].IsSelected = (i == _selectedColorTableIndex);

                // CanRemoveColor depends on the index, so its binding and the remove command's
                // enabled state are refreshed together here.
                OnPropertyChanged(nameof(SelectedColorTableIndex));
                OnPropertyChanged(nameof(CanRemoveColor));
                (RemovePaletteColorCommand as RelayCommand<object>)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True only for custom entries: with, say, 10 defaults and 12 entries, indices 10 and 11
        /// qualify, while -1 (no selection) and 0 to 9 do not.
        /// </summary>
        public bool CanRemoveColor
            => DefaultColorTableHex.Length <= _selectedColorTableIndex
                && _selectedColorTableIndex < ColorTableEntries.Count;

        /// <summary>
        /// True once at least one custom entry has been appended after the defaults.
        /// </summary>
        public bool CanResetColorTable
            => DefaultColorTableHex.Length < ColorTableEntries.Count;

        // Palette commands
        public System.Windows.Input.ICommand SelectPaletteColorCommand { get; }
        public System.Windows.Input.ICommand AdjustBrightnessCommand { get; }
        public System.Windows.Input.ICommand AddPaletteColorCommand { get; }
        public System.Windows.Input.ICommand RemovePaletteColorCommand { get; }
        public System.Windows.Input.ICommand ResetPaletteCommand { get; }

        /// <summary>
        /// Loads the window's XAML; the FindControl lookups in AttachButtons can only find the
        /// named buttons after this has run.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Rebuilds the table from scratch in the fixed order defaults then custom colors, which is
        /// what lets RemovePaletteColor map a table index back into _customColors by subtracting
        /// the default count.
        /// </summary>
        private void RebuildColorTableFromDefaultsAndCustom()
        {
            ColorTableEntries.Clear();

            // 1) Defaults: 0..N-1
            foreach (var hex in DefaultColorTableHex)
            {
                var col = Color.Parse(hex);
                // Strings longer than #RRGGBB carry an extra byte that Color.Parse reads as alpha
                // (#AARRGGBB); that byte becomes the entry's white value, and shorter strings get
                // W = 0.
                byte w = (hex.Length > 7) ? col.A : (byte)0;
                // Alpha is then forced to 255 so the swatch is drawn opaque, whatever the extra
                // byte held.
                col = new Color(255, col.R, col.G, col.B);

                ColorTableEntries.Add(new PaletteEntry(col, w));
            }

            // 2) Custom at the end: N ..
            foreach (var c in _customColors)
            {
                // Custom colors keep their W for the entry, but their stored alpha is not used for
                // the swatch.
                var col = Color.FromArgb(255, c.R, c.G, c.B);

                byte w = c.W;
                ColorTableEntries.Add(new PaletteEntry(col, w));
            }

            // Start with no explicit "active palette index"
            ClearSelectedColorTableIndex();

            // Highlight any entry that matches the current color
            UpdatePaletteSelectionHighlight();

            OnPropertyChanged(nameof(ColorTableEntries));
        }

        // Wire OK / Cancel buttons
        private void AttachButtons()
        {
            // FindControl returns null when the loaded XAML has no element with that name; the
            // null checks below then leave that button without a handler.
            _okButton = this.FindControl<Button>("PART_OKButton");
            _cancelButton = this.FindControl<Button>("PART_CancelButton");

            if (_okButton != null)
            {
                _okButton.Click += (_, _) =>
                {
                    // Passes true as the dialog result, keeping the color as it is now.
                    Close(true);
                };
            }

            if (_cancelButton != null)
            {
                _cancelButton.Click += (_, _) =>
                {
                    // Restore previous color if user cancels
                    Color = _previousColor;
                    // Passes false as the dialog result after the color has been put back.
                    Close(false);
                };
            }
        }

        /// <summary>
        /// Marks each entry whose RGB equals the current channels. W only counts when the white
        /// channel is enabled; otherwise both sides compare as 0. The selected entry is excluded,
        /// so it shows as selected rather than highlighted.
        /// </summary>
        private void UpdatePaletteSelectionHighlight()
        {
            for (int i = 0; i < ColorTableEntries.Count; i++)
            {
                var e = ColorTableEntries[i];

                bool match =
                    e.Color.R == _r &&
                    e.Color.G == _g &&
                    e.Color.B == _b &&
                    ((EnableChannelW ? (int)e.W : 0) == (EnableChannelW ? (int)_w : 0));

                e.IsHighlighted = match && (i != _selectedColorTableIndex);
            }
        }

        /// <summary>
        /// Notifies the channel, hex, HSV, color and preview bindings, plus the four brightness
        /// swatches AdjustColor1 to AdjustColor4.
        /// </summary>
        private void RaiseChannelAndHsvPropertiesChanged()
        {
            OnPropertyChanged(nameof(R));
            OnPropertyChanged(nameof(G));
            OnPropertyChanged(nameof(B));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(A));
            OnPropertyChanged(nameof(HexText));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(ColorRGBW));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(CenterPreviewBrush));
            OnPropertyChanged(nameof(AdjustColor1));
            OnPropertyChanged(nameof(AdjustColor2));
            OnPropertyChanged(nameof(AdjustColor3));
            OnPropertyChanged(nameof(AdjustColor4));
        }

        /// <summary>
        /// The notification set raised after each color recomputation; compared with
        /// RaiseChannelAndHsvPropertiesChanged it adds HueColor and HexForegroundBrush but leaves
        /// out the AdjustColor swatches.
        /// </summary>
        private void RaiseColorBindingsChanged()
        {
            OnPropertyChanged(nameof(R));
            OnPropertyChanged(nameof(G));
            OnPropertyChanged(nameof(B));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(A));
            OnPropertyChanged(nameof(HexText));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(ColorRGBW));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(HueColor));
            OnPropertyChanged(nameof(CenterPreviewBrush));
            OnPropertyChanged(nameof(HexForegroundBrush));
        }

        // When double-clicking one of the color patches, do the selected thing & close the window
        public void PalettePatch_DoubleTapped(object? sender, TappedEventArgs e)
        {
            // Only a Button whose DataContext is a PaletteEntry is handled; any other sender is
            // ignored.
            if (sender is not Avalonia.Controls.Button button ||
                button.DataContext is not PaletteEntry entry)
            {
                return;
            }

            // Set palette selection (same behaviour as button click)
            OnSelectPaletteColor(entry);

            // "select color + close dialog"
            Close(true);
        }

        // Sets the selected index and refreshes the remove command state
        private void SetSelectedColorTableIndex(int index)
        {
            // Goes through the property setter, so IsSelected flags and CanRemoveColor are updated
            // as well.
            SelectedColorTableIndex = index;
            (RemovePaletteColorCommand as RelayCommand<object>)?.RaiseCanExecuteChanged();
        }

        // Resets the selected palette index to "-1" (nothing selected)
        private void ClearSelectedColorTableIndex()
        {
            // -1 is below every valid index, so CanRemoveColor becomes false and no entry keeps
            // IsSelected.
            SelectedColorTableIndex = -1;
        }

        // ----------------------------------------------------------------
        // Palette behaviour
        // ----------------------------------------------------------------
        private void OnSelectPaletteColor(PaletteEntry? entry)
        {
            if (entry == null) return;

            // Select the index inline
            int idx = ColorTableEntries.IndexOf(entry);
            // If the entry is no longer in the table, IndexOf gives -1 and the previous selection
            // is left as it is.
            if (idx >= 0) SelectedColorTableIndex = idx;

            var baseColor = entry.Color;
            // With the white channel disabled the entry's W is ignored; the current alpha is kept
            // only when alpha is enabled, otherwise the picked color is opaque.
            byte wFromEntry = EnableChannelW ? entry.W : (byte)0;
            byte aToUse = EnableChannelA ? _a : (byte)0xFF;

            var selected = new ColorRGBW(
                baseColor.R,
                baseColor.G,
                baseColor.B,
                wFromEntry,
                aToUse
            );

            // Unlike the channel and HSV update methods, SetFromRGBWAColor does not clear the
            // palette selection, so the index chosen above survives; the highlight pass then marks
            // other entries with the same color.
            SetFromRGBWAColor(selected);
            UpdatePaletteSelectionHighlight();
        }

        private void AddPaletteColor()
        {
            // The table swatch is always opaque, while the stored custom color keeps the current
            // alpha even when the alpha channel is disabled.
            var displayColor = Color.FromArgb(0xFF, _r, _g, _b);
            byte w = EnableChannelW ? _w : (byte)0;

            // Add to custom colors list (ColorRGBW)
            var rgbw = new ColorRGBW(_r, _g, _b, w, _a);
            _customColors.Add(rgbw);
            OnPropertyChanged(nameof(CustomColors)); // to notify the save to disk function

            // Add to table (no IsSelected flags now)
            var entry = new PaletteEntry(displayColor, w);
            ColorTableEntries.Add(entry);

            // Select the newly added color;
            SelectedColorTableIndex = ColorTableEntries.Count - 1;

            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));
        }

        private void RemovePaletteColor()
        {
            // Stops on default entries and on no selection, so only indices from
            // DefaultColorTableHex.Length to the end are ever removed.
            if (!CanRemoveColor)
                return;

            // Only handle removing the custom entries
            int customIndex = SelectedColorTableIndex - DefaultColorTableHex.Length;
            // Example: with 10 defaults and index 11 selected, customIndex is 1; removing at
            // matching positions in both lists keeps custom item k at table index 10 + k.
            if (customIndex >= 0 && customIndex < _customColors.Count)
            {
                _customColors.RemoveAt(customIndex);
                OnPropertyChanged(nameof(CustomColors));
            }
            ColorTableEntries.RemoveAt(SelectedColorTableIndex);

            // After removal nothing is selected, and the current color becomes black with W = 0,
            // keeping only the current alpha.
            ClearSelectedColorTableIndex();

            var blackTransparent = new ColorRGBW(0, 0, 0, 0, _a);
            SetFromRGBWAColor(blackTransparent);

            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));
        }

        /// <summary>
        /// Declared async void so it can await the confirmation box; the palette is touched only
        /// after the user answers Yes.
        /// </summary>
        private async void ResetPalette()
        {
            var messageBoxStandardParams = new MessageBoxStandardParams
            {
                ContentTitle = "Reset color scheme",
                ContentMessage ="This will reset your color scheme to the default scheme and overwite it on disk if it exists. Are you sure?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = null,
            };
            // The box opens modally over this window; any result other than Yes leaves both the
            // palette and the custom list unchanged.
            var result = await MessageBoxManager.GetMessageBoxStandard(messageBoxStandardParams).ShowWindowDialogAsync(this);

            if (result != ButtonResult.Yes)
                return;

            // Clear custom colors list
            _customColors.Clear();
            // Raised so that listeners of CustomColors see the emptied list.
            OnPropertyChanged(nameof(CustomColors));

            // Rebuild palette from defaults only
            ColorTableEntries.Clear();
            foreach (var hex in DefaultColorTableHex)
            {
                var col = Color.Parse(hex);
                // Same parsing as RebuildColorTableFromDefaultsAndCustom: the extra byte of a long
                // entry becomes W, and the swatch is made opaque.
                byte w = (hex.Length > 7) ? col.A : (byte)0;
                col = new Color(255, col.R, col.G, col.B);

                ColorTableEntries.Add(new PaletteEntry(col, w));
            }

            ClearSelectedColorTableIndex();
            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));
        }
        /// <summary>
        /// Raises a smaller set than RaiseColorBindingsChanged: channels, hex, hue, color and
        /// value, without saturation, ColorRGBW or the brushes.
        /// </summary>
        private void RaiseColorDependentPropertiesChanged()
        {
            OnPropertyChanged(nameof(R));
            OnPropertyChanged(nameof(G));
            OnPropertyChanged(nameof(B));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(A));
            OnPropertyChanged(nameof(HexText));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(Value));
        }

        // Recomputes everything from the raw R, G, B, W channels
        private void UpdateFromRgbwChannels()
        {
            // If a recomputation is already running, a nested call returns without doing anything,
            // so one channel change is processed once.
            if (_isUpdatingInternally)
                return;

            _isUpdatingInternally = true;

            // 1) Raw RGB + W come from R,G,B,W
            //    Keep A if alpha enabled, otherwise full

            var ARGBW_colorHex = Color.FromArgb(
                EnableChannelA ? _a : (byte)255,
                _r, _g, _b
            );
            // Color gets the current alpha only when the alpha channel is enabled (otherwise 255),
            // while ColorRGBW always stores the raw _a.
            Color = ARGBW_colorHex;

            var ARGBW_color = new ColorRGBW(_r, _g, _b, _w, _a);
            ColorRGBW = ARGBW_color;  // maintains RGBW

            // Update H, S & V for selector
            RgbToHsv(_r, _g, _b, out _hue, out _sat, out _val);

            // Update Hex text
            UpdateHexFromColor();

            // Update left-side adjustment colors based on current H & V
            UpdateAdjustmentColors();

            // The flag is cleared before the selection reset and the notifications, so calls made
            // while those run are processed normally.
            _isUpdatingInternally = false;

            // Palette index is reset to "-1"
            ClearSelectedColorTableIndex();

            // Editing channels drops the explicit selection, but entries whose color now matches
            // are still highlighted.
            UpdatePaletteSelectionHighlight();

            // Notify all binding targets
            RaiseColorBindingsChanged();
        }

        /// <summary>
        /// Same steps as UpdateFromRgbwChannels; W is read from _w and left unchanged.
        /// </summary>
        private void UpdateFromRgbChannels()
        {
            if (_isUpdatingInternally)
                return;

            _isUpdatingInternally = true;

            // 1) Raw RGB + W come from R,G,B,W

            var ARGBW_colorHex = Color.FromArgb(
                EnableChannelA ? _a : (byte)255,
                _r, _g, _b
            );
            Color = ARGBW_colorHex;

            var ARGBW_color = new ColorRGBW(_r, _g, _b, _w, _a);
            ColorRGBW = ARGBW_color;  // maintains RGBW

            // Update H, S & V for selector
            RgbToHsv(_r, _g, _b, out _hue, out _sat, out _val);

            // Update Hex text
            UpdateHexFromColor();

            // Update left-side adjustment colors based on current H & V
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            // Palette index is reset to "-1"
            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();

            // Notify all binding targets
            RaiseColorBindingsChanged();
        }

        // Recomputes RGB from the current H, S & V
        private void UpdateFromHsv()
        {
            if (_isUpdatingInternally)
                return;

            _isUpdatingInternally = true;


            // 1) RGB from HSV (no white)
            HsvToRgb(_hue, _sat, _val, out byte r, out byte g, out byte b);
            // Only RGB is recomputed. _hue, _sat and _val are not derived again from the rounded
            // bytes, so the hue survives when saturation or value drops to 0 and the RGB turns
            // grey.
            _r = r; _g = g; _b = b;


            var ARGBW_colorHex = Color.FromArgb(
                EnableChannelA ? _a : (byte)255,
                _r, _g, _b
            );
            Color = ARGBW_colorHex;

            var ARGBW_color = new ColorRGBW(_r, _g, _b, _w, _a);
            // W is carried over unchanged into ColorRGBW.
            ColorRGBW = ARGBW_color;

            // Update Hex text
            UpdateHexFromColor();

            // Update left-side adjustment colors based on current H & V
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            // Deselect selected color
            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();

            // Notify all binding targets
            RaiseColorBindingsChanged();
        }

        // Sets the R, G, B, W, A channels from the given color, updates HSV, hex text, adjustment colors
        // and the palette highlight, then notifies all bindings
        private void SetFromRGBWAColor(ColorRGBW color)
        {
            // Unlike the Update methods, this does not check the flag first; it only holds it set
            // while the derived values are recomputed.
            _isUpdatingInternally = true;

            _r = color.R;
            _g = color.G;
            _b = color.B;
            _w = color.W;
            _a = color.A;

            // Update H, S & V for selector
            RgbToHsv(_r, _g, _b, out _hue, out _sat, out _val);

            ColorRGBW = new ColorRGBW(_r, _g, _b, _w, _a);

            UpdateHexFromColor();

            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            UpdatePaletteSelectionHighlight();

            RaiseColorBindingsChanged();
        }

        // see: 'void SetFromRGBWAColor(ColorRGBW color)'
        // this function resets the internal 'W' value to 0 unless keepWhite is set
        private void SetFromAvaloniaColor(Color color, bool keepWhite)
        {
            _isUpdatingInternally = true;

            // The Color property takes the given color as is, including its alpha, regardless of
            // EnableChannelA.
            Color = color;

            _r = color.R; _g = color.G; _b = color.B; _a = color.A;

            // With keepWhite false, white is reset, so a plain RGB color does not inherit the
            // previous W.
            if (!keepWhite)
                _w = 0;

            // Update H, S & V for selector
            RgbToHsv(_r, _g, _b, out _hue, out _sat, out _val);

            ColorRGBW = new ColorRGBW(_r, _g, _b, _w, _a);

            UpdateHexFromColor();

            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            UpdatePaletteSelectionHighlight();

            RaiseColorBindingsChanged();
        }

        /// <summary>
        /// Writes the backing fields directly and raises only the hex, foreground and ColorRGBW
        /// notifications.
        /// </summary>
        private void UpdateHexFromColor()
        {
            byte aEff = EnableChannelA ? _a : (byte)255;

            // Example: R=255, G=128, B=0 gives #FF8000, or #FF8000 followed by the alpha pair when
            // alpha is enabled.
            _hexText = EnableChannelA
                ? $"#{_r:X2}{_g:X2}{_b:X2}{aEff:X2}"
                : $"#{_r:X2}{_g:X2}{_b:X2}";

            // Foreground contrast
            double luminance = (0.2126 * _r + 0.7152 * _g + 0.0722 * _b) / 255.0;
            // Rec. 709 luma weights: for 255, 128, 0 the luminance is 0.2126 + 0.359 = 0.572,
            // which is above 0.5, so the hex text is drawn black.
            _hexForegroundBrush = (luminance > 0.5) ? Brushes.Black : Brushes.White;

            OnPropertyChanged(nameof(HexForegroundBrush));
            OnPropertyChanged(nameof(HexText));
            OnPropertyChanged(nameof(ColorRGBW));
        }

        // Only used in GUI interface operations
        private static bool TryParseHex(string text, out Color color)
        {
            // Whitespace is trimmed and a missing '#' is added, so "ff8000" and " #FF8000 " parse
            // alike; only the 6- and 8-digit forms are accepted.
            text = text.Trim();

            // Allow leading '#'
            if (!text.StartsWith("#", StringComparison.Ordinal))
                text = "#" + text;

            if (text.Length == 7) // #RRGGBB
            {
                if (uint.TryParse(text.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture, out uint rgb))
                {
                    // Example: #FF8000 gives rgb = 0xFF8000, so r = 255, g = 128, b = 0, with
                    // alpha 255.
                    byte r = (byte)((rgb & 0xFF0000u) >> 16);
                    byte g = (byte)((rgb & 0x00FF00u) >> 8);
                    byte b = (byte)(rgb & 0x0000FFu);

                    color = Color.FromArgb(0xFF, r, g, b);
                    return true;
                }
            }
            else if (text.Length == 9) // #RRGGBBAA
            {
                if (uint.TryParse(text.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture, out uint rgba))
                {
                    // Here the alpha pair comes last (RRGGBBAA), so #FF800080 yields alpha 128.
                    byte r = (byte)((rgba & 0xFF000000u) >> 24);
                    byte g = (byte)((rgba & 0x00FF0000u) >> 16);
                    byte b = (byte)((rgba & 0x0000FF00u) >> 8);
                    byte a = (byte)(rgba & 0x000000FFu);

                    color = Color.FromArgb(a, r, g, b);
                    return true;
                }
            }

            // Any other length, or a digit that is not hex, yields transparent black and false.
            color = Color.FromArgb(0, 0, 0, 0);
            return false;
        }

        private static Color ParseHexToColor(string hex)
        {
            // Failure maps to the same transparent black, so a caller cannot tell it apart from a
            // valid #00000000.
            if (!TryParseHex(hex, out var c))
                return Color.FromArgb(0, 0, 0, 0);
            return c;
        }

        /// <summary>
        /// Adds a leading '#' and uppercases, but does not check length or digits.
        /// </summary>
        private static string NormalizeHex(string text)
        {
            text = text.Trim();
            if (!text.StartsWith("#", StringComparison.Ordinal))
                text = "#" + text;
            return text.ToUpperInvariant();
        }

        // ----------------------------------------------------------------
        // HSV helpers
        // ----------------------------------------------------------------

        // Converts 0-255 RGB values to H (0-360), S (0-1) and V (0-1)
        private static void RgbToHsv(byte r, byte g, byte b, out double h, out double s, out double v)
        {
            // Worked case R=255, G=128, B=0: max 1, min 0, delta 1, so V=1 and S=1; red is the
            // max, giving H = 60 x 0.502 ≈ 30.1.
            double rd = r / 255.0;
            double gd = g / 255.0;
            double bd = b / 255.0;

            double max = Math.Max(rd, Math.Max(gd, bd));
            double min = Math.Min(rd, Math.Min(gd, bd));
            double delta = max - min;

            v = max;
            // Black has max 0, so saturation is set to 0 instead of dividing by zero.
            s = (max <= 0.0) ? 0.0 : delta / max;

            if (delta <= 0.0)
            {
                h = 0.0; // undefined (grey), no hue
                return;
            }
            else
            {
                // max is exactly one of the three inputs, so these equality checks always pick a
                // branch.
                if (max == rd)
                    h = 60.0 * (((gd - bd) / delta) % 6.0);
                else if (max == gd)
                    h = 60.0 * (((bd - rd) / delta) + 2.0);
                else
                    h = 60.0 * (((rd - gd) / delta) + 4.0);

                // C# % keeps the sign of the dividend, so R=255, G=0, B=128 gives 60 x -0.502 ≈
                // -30.1, which is shifted to 329.9.
                if (h < 0.0)
                    h += 360.0;
            }
        }

        // Opposite of the above function; takes H, S and V (0-1) and returns 0-255 RGB values
        private static void HsvToRgb(double h, double s, double v, out byte r, out byte g, out byte b)
        {
            // Assume H is in [0, 360) all the time
            if (s <= 0.0)
            {
                // Grey
                byte vv = (byte)Math.Round(v * 255.0);
                r = g = b = vv;
                return;
            }

            // Chroma method: C = V x S is the spread, X is the middle component, and m = V - C
            // lifts all three. Example H=30, S=1, V=1: C=1, X=0.5, m=0, giving 255, 128, 0, since
            // Math.Round takes 127.5 to the even 128.
            double c = v * s;
            double x = c * (1.0 - Math.Abs(((h / 60.0) % 2.0) - 1.0));
            double m = v - c;

            double rp, gp, bp;

            // Each branch covers a 60 degree sector; an H of 360 or more falls into the last one,
            // where X is 0 at 360 and the result is pure red.
            if (h < 60.0) { rp = c;  gp = x;  bp = 0; }
            else if (h < 120.0) { rp = x;  gp = c;  bp = 0; }
            else if (h < 180.0) { rp = 0;  gp = c;  bp = x; }
            else if (h < 240.0) { rp = 0;  gp = x;  bp = c; }
            else if (h < 300.0) { rp = x;  gp = 0;  bp = c; }
            else { rp = c;  gp = 0;  bp = x; }

            // Adding m before scaling keeps the outputs within 0 to 255 when S and V are within 0
            // to 1.
            r = (byte)Math.Round((rp + m) * 255.0);
            g = (byte)Math.Round((gp + m) * 255.0);
            b = (byte)Math.Round((bp + m) * 255.0);
        }

        /// <summary>
        /// Saturates an int into a byte: -5 becomes 0, 300 becomes 255, and 128 stays 128.
        /// </summary>
        private static byte ClampToByte(int value)
        {
            if (value < 0) return 0;
            if (value > 255) return 255;
            return (byte)value;
        }

        // Called during RGB / HSV updates; offsets the "V" value in both up and down directions
        private void UpdateAdjustmentColors()
        {
            // Adjustments around current V (value), using same H & S
            double v1 = Math.Clamp(_val - 0.25, 0.0, 1.0);
            // Offsets of ±0.12 and ±0.25 are clamped to 0..1, so at V=0.9 the swatches get 0.65,
            // 0.78, 1.0 and 1.0, the two brighter ones being equal.
            double v2 = Math.Clamp(_val - 0.12, 0.0, 1.0);
            double v3 = Math.Clamp(_val + 0.12, 0.0, 1.0);
            double v4 = Math.Clamp(_val + 0.25, 0.0, 1.0);

            // Computes the RGB variants of the new Value adjustments
            HsvToRgb(_hue, _sat, v1, out byte r1, out byte g1, out byte b1);
            // Using the stored _hue and _sat rather than recomputing them from RGB keeps all four
            // swatches on the same hue; a grey color (S=0) yields four greys.
            HsvToRgb(_hue, _sat, v2, out byte r2, out byte g2, out byte b2);
            HsvToRgb(_hue, _sat, v3, out byte r3, out byte g3, out byte b3);
            HsvToRgb(_hue, _sat, v4, out byte r4, out byte g4, out byte b4);

            // The swatches share the current alpha only when alpha is enabled; otherwise they are
            // opaque.
            byte a = EnableChannelA ? _a : (byte)0xFF;

            AdjustColor1 = Color.FromArgb(a, r1, g1, b1);
            AdjustColor2 = Color.FromArgb(a, r2, g2, b2);
            AdjustColor3 = Color.FromArgb(a, r3, g3, b3);
            AdjustColor4 = Color.FromArgb(a, r4, g4, b4);

            var bg = this.FindResource("BrightnessStrip1Brush");

            var baseColor = Color.FromArgb(EnableChannelA ? _a : (byte)0xFF,
                                           _r, _g, _b);

            // A new brush is assigned each time, with brush opacity 1, so any transparency comes
            // only from the color's alpha.
            CenterPreviewBrush = new SolidColorBrush(baseColor, 1.0);
        }

        // Returns the given color with its V (value) shifted by delta, keeping H, S and alpha
        private static Color AdjustValue(Color color, double delta)
        {
            // Round-trips through HSV: 255, 128, 0 with delta -0.5 gives V = 0.5 and about 128,
            // 64, 0, with the original alpha copied.
            RgbToHsv(color.R, color.G, color.B, out double h, out double s, out double v);

            v = Math.Clamp(v + delta, 0.0, 1.0);

            HsvToRgb(h, s, v, out byte r, out byte g, out byte b);

            return Color.FromArgb(color.A, r, g, b);
        }
    }
}
