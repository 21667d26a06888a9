using System;
using System.Collections.Generic; // List<PaletteEntry>
using System.Collections.ObjectModel; // ObservableCollection<PaletteEntry>
using System.Globalization;
using System.ComponentModel; // INotifyPropertyChanged
using System.Runtime.CompilerServices; // [CallerMemberName]
using System.Runtime.InteropServices; // RuntimeInformation
using System.Windows.Input; // ICommand
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform; // AssetLoader.Open()

using MsBox.Avalonia;       // Messagebox
using MsBox.Avalonia.Dto;   // ParamsMsgBox
using MsBox.Avalonia.Enums; // Buttons,Enums

using FenbeRa.Performance;


// --- ColorPicker-like ---

namespace FenbeRa.GUIUtils {
    public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
    {
        // Adjust preview colors for the 4 corner patches.
        public Color AdjustColor3 
        {
            get => _adjustColor3;

            // Equal values return early so bindings get no change notice for an unchanged color.
            private set 
            {
                if (_adjustColor3 == value)
                {
                    return;
                }


                _adjustColor3 = value;
                OnPropertyChanged(nameof(AdjustColor3));
            }
        }
        public Color AdjustColor4 { 
            get => _adjustColor4;

            private set {
                if (_adjustColor4 == value) {
                    return;
                }

                _adjustColor4 = value; 
                OnPropertyChanged(nameof(AdjustColor4));
            }
        }
        public IBrush CenterPreviewBrush { 
            get => _centerPreviewBrush;

            private set {
                if (_centerPreviewBrush == value) {
                    return;
                }

                _centerPreviewBrush = value;
                OnPropertyChanged(nameof(CenterPreviewBrush));
            }
        }

        public AvaloniaList<ColorRGBW> CustomColors
        {
            get => _customColors;

            set
            {
                // The incoming list is copied into the existing collection, so later changes to it
                // are not seen. Null leaves the custom colors empty, and the rebuild also clears
                // the selection.
                _customColors.Clear();

                if (value != null)
                {
                    foreach (ColorRGBW color in value)
                    {
                        _customColors.Add(color);
                    }
                }

                RebuildColorTableFromDefaultsAndCustom();

                OnPropertyChanged(nameof(CustomColors));
            }
        }
        
        private void RebuildColorTableFromDefaultsAndCustom()
        {
        	ColorTableEntries.Clear();

        	foreach (string hex in DefaultColorTableHex)
        	{
        		Color color = global::Avalonia.Media.Color.Parse(hex);

                // Color.Parse reads a 9-digit string as #AARRGGBB, so the leading pair becomes the
                // white channel and alpha is then forced to 255. "#80FF0000" yields opaque red
                // with W = 128, and shorter strings get W = 0.
                byte w = hex.Length > 7 ? color.A : (byte)0; // ColorRGBW.W aus Alpha (falls vorhanden)
                color = new Color(255, color.R, color.G, color.B);

        		ColorTableEntries.Add(new PaletteEntry(
                    color, 
                    w
                ));
        	}

        	foreach (ColorRGBW custom in _customColors)
        	{
        		Color color = global::Avalonia.Media.Color.FromArgb(
        			255,
        			custom.R,
        			custom.G,
        			custom.B
        		);

                byte w = custom.W;

                ColorTableEntries.Add(new PaletteEntry(
                    color,
                    w
                ));
            }
            

            ClearSelectedColorTableIndex();
            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void AttachButtons()
        {
            _okButton = this.FindControl<Button>("OKButton");
            _cancelButton = this.FindControl<Button>("CancelButton");

            if (_okButton != null)
            {
                _okButton.Click += (_, _) => Close(true);
            }

            if (_cancelButton != null)
            {
                _cancelButton.Click += (_, _) =>
                {
                    // Cancel restores the color held on opening before closing with false.
                    Color = _previousColor;
                    Close(false);
                };
            }
        }

        // --- Palette-Command ---
        public ICommand SelectPaletteColorCommand { get; }

        // --- Palette-AdjustBrightness ---
        public ICommand AdjustBrightnessCommand { get; }

        public ICommand AddPaletteColorCommand { get; }

        // Remove-Command (nur für markierte Custom-Colors)
        public ICommand RemovePaletteColorCommand { get; }

        // Clear Color Table
        public ICommand ResetPaletteCommand { get; }

        /// <summary>
        /// True only for a custom entry. Indices below the default count are fixed, and -1 (no
        /// selection) or an index past the end gives false.
        /// </summary>
        public bool CanRemoveColor {
            get
            {
                // Custom-Color Table darf gelöscht werden,
                // Default-Color Table ist nicht löschbar!
                return DefaultColorTableHex.Length <= _selectedColorTableIndex 
                        && _selectedColorTableIndex < ColorTableEntries.Count;
            }
        }


	    public int SelectedColorTableIndex {
            get => _selectedColorTableIndex;

	    	// Marks exactly one entry as selected, or none for -1, and refreshes the remove state
	    	// so the command follows it.
	    	private set {
                if (_selectedColorTableIndex == value) {
                    return;
                }
    
                _selectedColorTableIndex = value;
    
                // Update all Patch for button-colors
                int tableRows = ColorTableEntries.Count;
                for (int i = 0; i < tableRows; i++) {
                    ColorTableEntries[i].IsSelected = (i == _selectedColorTableIndex);
                }
                
                OnPropertyChanged(nameof(SelectedColorTableIndex));
                OnPropertyChanged(nameof(CanRemoveColor));
                (RemovePaletteColorCommand as RelayCommand<object>)?.RaiseCanExecuteChanged();
    		} // E.o. setter()
	    }

        /// <summary>
        /// True only when custom colors exist beyond the defaults.
        /// </summary>
        public bool CanResetColorTable => DefaultColorTableHex.Length < ColorTableEntries.Count;

        private void UpdatePaletteSelectionHighlight()
        {
            for (int index  = 0; index < ColorTableEntries.Count; index ++)
            {
                PaletteEntry patchContainer = ColorTableEntries[index];

                // W takes part in the match only while the W channel is on, and alpha is never
                // compared.
                bool highlight =
                patchContainer.Color.R == red
                && patchContainer.Color.G == green
                && patchContainer.Color.B == blue
                && (EnableChannelW ? patchContainer.W: 0) == (EnableChannelW ? _w : 0);

                // The selected entry shows as selected, not also as highlighted.
                patchContainer.IsHighlighted = highlight && (index != _selectedColorTableIndex);
            }
        }

        private void RaiseChannelAndHsvPropertiesChanged()
        {
            OnPropertyChanged(nameof(Red));
            OnPropertyChanged(nameof(Green));
            OnPropertyChanged(nameof(Blue));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(NewColorWithWhite));
            OnPropertyChanged(nameof(EnableChannelW));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(NewColor));
            OnPropertyChanged(nameof(ColorRGBW));
            OnPropertyChanged(nameof(AdjustColor1));
            OnPropertyChanged(nameof(AdjustColor2));
            OnPropertyChanged(nameof(AdjustColor3));
            OnPropertyChanged(nameof(AdjustColor4));
        }

        private void RaiseColorBindingsChanged()
        {
            OnPropertyChanged(nameof(Red));
            OnPropertyChanged(nameof(Green));
            OnPropertyChanged(nameof(Blue));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(EnableChannelW));
            OnPropertyChanged(nameof(NewColorWithWhite));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(NewColor));
            OnPropertyChanged(nameof(EnableChannelA));
            OnPropertyChanged(nameof(ColorRGBW));
            OnPropertyChanged(nameof(HexText));
        }

        private void OnSelectPaletteColor(PaletteEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            
            int entryIndex = ColorTableEntries.IndexOf(entry);
            if (entryIndex >= 0) 
            {
                // The index is set before the color is applied because SetFromRGBWAColor leaves
                // the selection as it is.
                SelectedColorTableIndex = entryIndex;
            }


            Color paletteColor = entry.Color;
            // White comes from the entry only while the W channel is on. Alpha keeps the current
            // value, or 255 when the A channel is off.
            byte paletteWhite = (EnableChannelW ? entry.W : (byte)0);

            byte alpha = (EnableChannelA ? this.alpha : (byte)255);

            // ! Farbe UND Weiß übernehmen !
            var rgbw = new ColorRGBW(paletteColor.R, paletteColor.G, paletteColor.B, paletteWhite, alpha);
            
            SetFromRGBWAColor(rgbw);
            
            UpdatePaletteSelectionHighlight();
        }

        /// <summary>
        /// Double-clicking applies the entry and closes the dialog with true, as OK does.
        /// </summary>
        public void PalettePatch_DoubleTapped(object sender, TappedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            if (!(button.DataContext is PaletteEntry entry))
            {
                return;
            }

            OnSelectPaletteColor(entry);

            // Dialog schliessen (Ergebnis true):
            this.Close(true);
        }


        private void SetSelectedColorTableIndex(int index) 
        {
            SelectedColorTableIndex = index;
            (RemovePaletteColorCommand as RelayCommand<object>)?.RaiseCanExecuteChanged();
        }

        private void ClearSelectedColorTableIndex() 
        {
            SelectedColorTableIndex = -1;
        }

        private void AddPaletteColor()
        {
            Color currentColor = Color.FromArgb(255, red, green, blue);
            byte currentWhite = (EnableChannelW ? _w : (byte)0);

            // The stored alpha is the current value even when the A channel is off, while the
            // table entry always shows the color opaque.
            ColorRGBW rgbw = new ColorRGBW(red, green, blue, currentWhite, this.alpha);

            // The custom list and the table grow in step so the offset mapping in
            // RemovePaletteColor stays valid.
            _customColors.Add(rgbw);
            OnPropertyChanged(nameof(CustomColors));

            PaletteEntry newEntry = new(currentColor, currentWhite);
            ColorTableEntries.Add(newEntry);

            // Set index to newly selected ColorTable Item
            SelectedColorTableIndex = ColorTableEntries.Count - 1;
            
            UpdatePaletteSelectionHighlight();

            OnPropertyChanged(nameof(ColorTableEntries));
        }

        private void RemovePaletteColor()
        {
            if (!CanRemoveColor) return;

            // Palette entries hold the defaults first and the custom colors after them, in the
            // same order. Subtracting the default count therefore gives the custom index: with 20
            // defaults, table index 22 maps to custom color 2.
            int customIndex = SelectedColorTableIndex - (DefaultColorTableHex.Length);
            if (0 <= customIndex && customIndex < _customColors.Count)
            {
                _customColors.RemoveAt(customIndex);
                OnPropertyChanged(nameof(CustomColors));
            }

            ColorTableEntries.RemoveAt(SelectedColorTableIndex);
            ClearSelectedColorTableIndex();

            // After removal the color becomes black with W 0, keeping the current alpha.
            ColorRGBW rgbw = new ColorRGBW(0, 0, 0, 0, this.alpha); // Schwarz

            SetFromRGBWAColor(rgbw);
            
            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));
        }


        /// <summary>
        /// async void: the method returns at the await and the rest runs after the box closes. Only
        /// an explicit Yes clears anything.
        /// </summary>
        private async void ResetPalette()
        {
            var msgBoxParams = new MessageBoxStandardParams
            {
                ContentTitle = "Reset Color Table",
                ContentMessage = "Are you sure want to reset the color-table?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = null,
            };

            var msgBox = MessageBoxManager.GetMessageBoxStandard(msgBoxParams);
            var result = await msgBox.ShowWindowDialogAsync(this);
            // Yes => ButtonResult.Yes (1) No => ButtonResult.No (2)

            if (result != ButtonResult.Yes) 
            {
                return;
            }
            _customColors.Clear();
            OnPropertyChanged(nameof(CustomColors));


            // Reset „Color Table“:
            ColorTableEntries.Clear();

            // This repeats the default rebuild of RebuildColorTableFromDefaultsAndCustom with an
            // empty custom list, so a change to the default parsing belongs in both places.
            foreach (string hex in DefaultColorTableHex)
            {
                Color color = Color.Parse(hex);

                byte w = hex.Length > 7 ? color.A : (byte)0; // ColorRGBW.W aus Alpha (falls vorhanden)
                color = new Color(255, color.R, color.G, color.B);

                ColorTableEntries.Add(new PaletteEntry(
                    color, 
                    w
                ));
            }

            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();
            OnPropertyChanged(nameof(ColorTableEntries));

        }


        private void RaiseColorDependentPropertiesChanged()
        {
            OnPropertyChanged(nameof(Red));
            OnPropertyChanged(nameof(Green));
            OnPropertyChanged(nameof(Blue));
            OnPropertyChanged(nameof(W));
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(NewColorWithWhite));
            OnPropertyChanged(nameof(NewColor));
        }

        // --- Interne Aktualisierungsroutinen ---

        private void UpdateFromRgbwChannels()
        {
            if (_isUpdatingInternally) return;
            // A call that arrives while the flag is set returns at once, so assigning Color and
            // ColorRGBW below cannot start a second update.
            _isUpdatingInternally = true;

            // With the A channel off the preview is opaque, while ColorRGBW still carries the
            // stored alpha.
            var finalColor = Color.FromArgb((EnableChannelA ? alpha : (byte)255), red, green, blue);
            Color = finalColor;
            ColorRGBW = new ColorRGBW(red, green, blue, _w, alpha);

            RgbToHsv(red, green, blue, out hue, out saturation, out _val);
            UpdateHexFromColor();
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            // The flag is cleared first. Any direct channel edit drops the palette selection, so
            // removing stays off until an entry is picked again.
            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();
            RaiseColorBindingsChanged();
        }

        private void UpdateFromRgbChannels()
        {
            if (_isUpdatingInternally) return;
            _isUpdatingInternally = true;

            var finalColor = Color.FromArgb((EnableChannelA ? alpha : (byte)255), red, green, blue);
            Color = finalColor;
            ColorRGBW = new ColorRGBW(red, green, blue, _w, alpha);

            RgbToHsv(red, green, blue, out hue, out saturation, out _val);
            UpdateHexFromColor();
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();
            RaiseColorBindingsChanged();
        }

        private void UpdateFromHsv()
        {
            if (_isUpdatingInternally) return;
            _isUpdatingInternally = true;

            // HSV is not recomputed from the rounded bytes, so hue and saturation stay as entered,
            // even for grays where the RGB form carries no hue.
            HsvToRgb(hue, saturation, _val, out var r, out var g, out var b);
            red = r; green = g; blue = b;

            var finalColor = Color.FromArgb((EnableChannelA ? alpha : (byte)255), red, green, blue);
            Color = finalColor;
            ColorRGBW = new ColorRGBW(red, green, blue, _w, alpha);

            UpdateHexFromColor();
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            ClearSelectedColorTableIndex();

            UpdatePaletteSelectionHighlight();
            RaiseColorBindingsChanged();
        }

        private void SetFromRGBWAColor(ColorRGBW color)
         {
             // Unlike the UpdateFrom methods, this neither checks the flag nor clears the palette
             // selection, so a selection made just before the call survives.
             _isUpdatingInternally = true;

            red = color.R;
            green = color.G;
            blue = color.B;
            _w = color.W;
            alpha = color.A;

             RgbToHsv(red, green, blue, out hue, out saturation, out _val);
             ColorRGBW = new ColorRGBW(red, green, blue, _w, alpha);
             UpdateHexFromColor();
             UpdateAdjustmentColors();

             _isUpdatingInternally = false;

             UpdatePaletteSelectionHighlight();

             RaiseColorBindingsChanged();
         }
        

        
        private void SetFromAvaloniaColor(Color color, bool keepWhite)
        {
            _isUpdatingInternally = true;

            Color = color;

            red = color.R;
            green = color.G;
            blue = color.B;
            alpha = color.A;

            // Without keepWhite the white channel is reset to 0. Alpha is always taken from the
            // given color.
            if (!keepWhite) _w = 0;

            RgbToHsv(red, green, blue, out hue, out saturation, out _val);
            ColorRGBW = new ColorRGBW(red, green, blue, _w, alpha);
            UpdateHexFromColor();
            UpdateAdjustmentColors();

            _isUpdatingInternally = false;

            UpdatePaletteSelectionHighlight();

            RaiseColorBindingsChanged();
        }


        private void UpdateHexFromColor()
        {
            byte finalAlpha = (EnableChannelA ? alpha : (byte)255);
            // Red 255, green 128 and blue 0 give "#FF8000", or "#FF800080" with the A channel on
            // and alpha 128. The digits are always upper case.
            _hexText = EnableChannelA ? $"#{red:X2}{green:X2}{blue:X2}{finalAlpha:X2}" : $"#{red:X2}{green:X2}{blue:X2}";

            // Rec. 709 weights: pure green scores 0.7152 and gets black text, pure red scores
            // 0.2126 and gets white text.
            double luminance = (0.2126 * red + 0.7152 * green + 0.0722 * blue) / 255.0;   // legibility/contrast
            _hexForegroundBrush = luminance > 0.5 ? Brushes.Black : Brushes.White;

            OnPropertyChanged(nameof(HexText));
            OnPropertyChanged(nameof(HexForegroundBrush));
            OnPropertyChanged(nameof(Alpha));
        }

        private static bool TryParseHex(string text, out Color color)
        {
            // The text must not be null. A missing leading '#' is added, so "FF8000" and "#FF8000"
            // parse the same.
            text = text.Trim();
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                text = "#" + text;
            }

            // #RRGGBB oder #RRGGBBAA
            if (text.Length == 7)
            {
                if (uint.TryParse(text.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb))
                {
                    byte r = (byte)((rgb & 0x00FF0000) >> 16);
                    byte g = (byte)((rgb & 0x0000FF00) >> 8);
                    byte b = (byte)(rgb & 0x000000FF);

                    color = Color.FromArgb(255, r, g, b);
                    return true;
                }
            }
            else if (text.Length == 9)
            {
                if (uint.TryParse(text.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba))
                {
                    byte r = (byte)((rgba & 0xFF000000) >> 24);
                    byte g = (byte)((rgba & 0x00FF0000) >> 16);
                    byte b = (byte)((rgba & 0x0000FF00) >> 8);
                    byte a = (byte)(rgba & 0x000000FF);

                    color = Color.FromArgb(a, r, g, b);
                    return true;
                }
            }

            color = Color.FromArgb(0,0,0,0);
            return false;
        }

        private static Color ParseHexToColor(string hex)
        {
            // Failure yields transparent black, which the caller cannot tell apart from a parsed
            // "#00000000".
            if (!TryParseHex(hex, out var result))
                return Color.FromArgb(0,0,0,0);
            return result;
        }

        private static string NormalizeHex(string text)
        {
            text = text.Trim();
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                text = "#" + text;
            }

            // Only adds '#' and upper-cases; the text is not checked to be valid hex.
            return text.ToUpperInvariant();
        }

        // HSV <-> RBG: hue in [0..360], s und v in [0..1]
        private static void RgbToHsv(byte r, byte g, byte b, out double h, out double s, out double v)
        {
            // (255, 128, 0) gives h about 30.1, s 1 and v 1.
            double rf = r / 255.0;
            double gf = g / 255.0;
            double bf = b / 255.0;

            double max = Math.Max(rf, Math.Max(gf, bf));
            double min = Math.Min(rf, Math.Min(gf, bf));
            double delta = max - min;

            v = max;

            // Black and gray have no defined hue, so 0 is returned for both hue and saturation.
            if (max <= 0 || delta <= 0)
            {
                // grau (r = g = b = max)
                s = 0;
                h = 0;
                return;
            }

            s = delta / max;

            if (max == rf)
            {
                // The C# remainder can be negative. (255, 0, 128) gives about -30.1 here, which is
                // moved to 329.9 below.
                h = 60 * (((gf - bf) / delta) % 6);
            }
            else if (max == gf)
            {
                h = 60 * (((bf - rf) / delta) + 2);
            }
            else
            {
                h = 60 * (((rf - gf) / delta) + 4);
            }

            if (h < 0)
            {
                h += 360;
            }
        }

        private static void HsvToRgb(double h, double s, double v, out byte r, out byte g, out byte b)
        {
            if (s <= 0)
            {
                byte gray = (byte)Math.Round(v * 255);
                r = gray;
                g = gray;
                b = gray;
                return;
            }

            double c = v * s;
            // h = 360 falls through to the last branch with x = 0 and yields pure red, the same as
            // h = 0.
            double x = c * (1 - Math.Abs((h / 60) % 2 - 1));
            double m = v - c;

            double rf, gf, bf;

            if (h < 60)
            {
                rf = c; gf = x; bf = 0;
            }
            else if (h < 120)
            {
                rf = x; gf = c; bf = 0;
            }
            else if (h < 180)
            {
                rf = 0; gf = c; bf = x;
            }
            else if (h < 240)
            {
                rf = 0; gf = x; bf = c;
            }
            else if (h < 300)
            {
                rf = x; gf = 0; bf = c;
            }
            else
            {
                rf = c; gf = 0; bf = x;
            }

            // Math.Round rounds halves to even: h 30, s 1, v 1 gives 127.5 for green, which
            // becomes 128.
            r = (byte)Math.Round((rf + m) * 255);
            g = (byte)Math.Round((gf + m) * 255);
            b = (byte)Math.Round((bf + m) * 255);
        }

        /// <summary>
        /// Limits an int to 0..255, so 300 becomes 255 and -5 becomes 0.
        /// </summary>
        private static byte ClampToByte(int value)
        {
            if (value < 0) return 0;
            if (value > 255) return 255;
            return (byte)value;
        }
    }
}
