/*
 * Holds the preview values for a color picker window as bindable properties: two adjust colors and
 * a center preview brush. Each has a public getter and a private setter, so only the class itself
 * can change them. Each setter returns early when the new value equals the stored one; otherwise
 * it stores the value and calls OnPropertyChanged with the property's name, so bound views refresh
 * only on real changes.
 */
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
using Color = Avalonia.Media.Color;


// --- ColorPicker-like ---

namespace FenbeRa.GUIUtils {
    public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
    {
        // Adjust preview colors for the 4 corner patches.
        public Color AdjustColor3 
        {
            get => _adjustColor3;

            private set 
            {
                // Color is a struct whose == compares channel values, so assigning an identical
                // color raises no notification.
                if (_adjustColor3 == value)
                {
                    return;
                }


                // The field is stored before notifying so that a listener reading the getter sees
                // the new value.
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
                // For an IBrush, == compares references, so a new brush of the same color still
                // counts as a change and notifies.
                if (_centerPreviewBrush == value) {
                    return;
                }

                _centerPreviewBrush = value;
                OnPropertyChanged(nameof(CenterPreviewBrush));
            }
        }

        // The rest of this version repeats RgbwaColorPickerDialog.cs, which is built.
    }
}
