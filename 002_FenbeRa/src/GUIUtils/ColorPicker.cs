using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenbeRa.Performance;

namespace FenbeRa.GUIUtils
{
    /// <summary>
    /// A button that shows an RGBW colour and edits it in an RgbwaColorPickerDialog. Click is raised
    /// as the dialog opens; each colour picked in the open dialog sets ColorRGBW and raises
    /// ColorChanged; OK raises FinalColorChanged, and Cancel puts the colour the dialog opened with
    /// back and raises DiscardChanges.
    /// </summary>
    public class ColorPicker : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        public static readonly StyledProperty<ColorRGBW> ColorRGBWProperty =
            AvaloniaProperty.Register<ColorPicker, ColorRGBW>(nameof(ColorRGBW), ColorRGBWs.White);

        public static readonly StyledProperty<AvaloniaList<ColorRGBW>?> CustomColorsProperty =
            AvaloniaProperty.Register<ColorPicker, AvaloniaList<ColorRGBW>?>(nameof(CustomColors));

        public static readonly StyledProperty<string> TitleProperty =
            AvaloniaProperty.Register<ColorPicker, string>(nameof(Title), "Color");

        public static readonly RoutedEvent<RoutedEventArgs> ColorChangedEvent =
            RoutedEvent.Register<ColorPicker, RoutedEventArgs>(nameof(ColorChanged), RoutingStrategies.Bubble);

        public static readonly RoutedEvent<RoutedEventArgs> FinalColorChangedEvent =
            RoutedEvent.Register<ColorPicker, RoutedEventArgs>(nameof(FinalColorChanged), RoutingStrategies.Bubble);

        public static readonly RoutedEvent<RoutedEventArgs> DiscardChangesEvent =
            RoutedEvent.Register<ColorPicker, RoutedEventArgs>(nameof(DiscardChanges), RoutingStrategies.Bubble);

        public ColorRGBW ColorRGBW
        {
            get => GetValue(ColorRGBWProperty);
            set => SetValue(ColorRGBWProperty, value);
        }

        public AvaloniaList<ColorRGBW>? CustomColors
        {
            get => GetValue(CustomColorsProperty);
            set => SetValue(CustomColorsProperty, value);
        }

        public string Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public event EventHandler<RoutedEventArgs> ColorChanged
        {
            add => AddHandler(ColorChangedEvent, value);
            remove => RemoveHandler(ColorChangedEvent, value);
        }

        public event EventHandler<RoutedEventArgs> FinalColorChanged
        {
            add => AddHandler(FinalColorChangedEvent, value);
            remove => RemoveHandler(FinalColorChangedEvent, value);
        }

        public event EventHandler<RoutedEventArgs> DiscardChanges
        {
            add => AddHandler(DiscardChangesEvent, value);
            remove => RemoveHandler(DiscardChangesEvent, value);
        }

        private RgbwaColorPickerDialog? dialog;

        public ColorPicker()
        {
            UpdateSwatch();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ColorRGBWProperty)
                UpdateSwatch();
        }

        private void UpdateSwatch()
        {
            var c = ColorRGBW;
            Background = new ImmutableSolidColorBrush(Avalonia.Media.Color.FromRgb(c.R, c.G, c.B));
        }

        protected override async void OnClick()
        {
            base.OnClick();
            if (dialog != null || TopLevel.GetTopLevel(this) is not Window owner)
                return;

            var original = ColorRGBW;
            dialog = new RgbwaColorPickerDialog
            {
                Title = Title,
                ColorRGBW = original,
                CustomColors = CustomColors ?? new AvaloniaList<ColorRGBW>()
            };
            var subscription = dialog.GetObservable(RgbwaColorPickerDialog.ColorRGBWProperty)
                .Subscribe(new AnonymousObserver<ColorRGBW>(Dialog_ColorPicked));

            bool accepted = await dialog.ShowDialog<bool>(owner);

            subscription.Dispose();
            var customColors = dialog.CustomColors;
            var picked = dialog.ColorRGBW;
            dialog = null;

            if (accepted)
            {
                CustomColors = customColors;
                ColorRGBW = picked;
                RaiseEvent(new RoutedEventArgs(FinalColorChangedEvent, this));
            }
            else
            {
                ColorRGBW = original;
                RaiseEvent(new RoutedEventArgs(DiscardChangesEvent, this));
            }
        }

        private void Dialog_ColorPicked(ColorRGBW picked)
        {
            if (dialog == null || picked == ColorRGBW)
                return;

            ColorRGBW = picked;
            RaiseEvent(new RoutedEventArgs(ColorChangedEvent, this));
        }
    }
}
