// Stand-in for Egorozh.ColorPicker's colour dialog (ColorPickerWindow and its context), written from the
// program's callers: a window around Avalonia.Controls.ColorPicker's ColorView; OK keeps the colour chosen,
// Cancel and closing the window otherwise go back to the colour it was opened with.
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Egorozh.ColorPicker
{
    /// <summary>How the picker shows its channels.</summary>
    public enum PickerFormat
    {
        RGB,
        HSV
    }

    /// <summary>The colour being picked, as hue (degrees), saturation, value and alpha (0 to 1).</summary>
    public class ColorPickerContext
    {
        private float _h, _s, _v, _a = 1f;

        /// <summary>Raised with the new colour whenever it changes.</summary>
        public event Action<Color> OnColorChange;

        public float H { get => _h; set { _h = value; Changed(); } }
        public float S { get => _s; set { _s = value; Changed(); } }
        public float V { get => _v; set { _v = value; Changed(); } }
        public float A { get => _a; set { _a = value; Changed(); } }

        public PickerFormat Format { get; set; } = PickerFormat.RGB;

        public Color Color
        {
            get => new HsvColor(Math.Clamp(_a, 0f, 1f), Math.Clamp(_h, 0f, 360f) % 360f, Math.Clamp(_s, 0f, 1f), Math.Clamp(_v, 0f, 1f)).ToRgb();
            set
            {
                var hsv = value.ToHsv();
                _h = (float)hsv.H;
                _s = (float)hsv.S;
                _v = (float)hsv.V;
                _a = (float)hsv.A;
                Changed();
            }
        }

        private void Changed() => OnColorChange?.Invoke(Color);
    }

    public class ColorPickerWindow : Window
    {
        private readonly ICommand _okCommand;
        private readonly ICommand _cancelCommand;
        private readonly TaskCompletionSource _closed = new TaskCompletionSource();
        private Color _colorAtOpening;
        private bool _accepted;

        public ColorPickerWindow(ICommand OKCommand = null, ICommand CancelCommand = null)
        {
            _okCommand = OKCommand;
            _cancelCommand = CancelCommand;
            Title = "Color";

            var view = new ColorView { Margin = new Thickness(8) };
            var ok = new Button { Content = "OK", MinWidth = 80, IsDefault = true };
            var cancel = new Button { Content = "Cancel", MinWidth = 80, IsCancel = true };
            ok.Click += (_, _) =>
            {
                _accepted = true;
                _okCommand?.Execute(Context.Color);
                Close();
            };
            cancel.Click += (_, _) => Close();

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
                Margin = new Thickness(8)
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(view);
            Content = root;

            // The view starts at the context's colour; each change in the view goes to the context, which
            // tells its listeners.
            Opened += (_, _) =>
            {
                _colorAtOpening = Context.Color;
                view.Color = Context.Color;
                view.ColorChanged += (_, e) => Context.Color = e.NewColor;
            };
            Closed += (_, _) =>
            {
                if (!_accepted)
                {
                    _cancelCommand?.Execute(_colorAtOpening);
                    if (Context.Color != _colorAtOpening)
                        Context.Color = _colorAtOpening;
                }
                _closed.TrySetResult();
            };
        }

        public ColorPickerContext Context { get; } = new ColorPickerContext();

        /// <summary>The window this dialog belongs to; callers set it when they make the dialog.</summary>
        public new WindowBase Owner
        {
            get => base.Owner;
            set => base.Owner = value;
        }

        /// <summary>Places the window in the middle of the other one.</summary>
        public void PositionInMiddleOf(Window other)
        {
            if (other == null)
                return;
            var size = ClientSize.Width > 0 ? ClientSize : new Size(Width is double w && !double.IsNaN(w) ? w : 400, Height is double h && !double.IsNaN(h) ? h : 400);
            var x = other.Position.X + (int)((other.Bounds.Width - size.Width) / 2);
            var y = other.Position.Y + (int)((other.Bounds.Height - size.Height) / 2);
            WindowStartupLocation = WindowStartupLocation.Manual;
            Position = new PixelPoint(x, y);
        }

        /// <summary>Completes once the window has closed.</summary>
        public Task WaitForCloseAsync() => _closed.Task;
    }

    /// <summary>A colour's hue (degrees), saturation and value (0 to 1).</summary>
    public static class ColorExtensions
    {
        public static double ToHue(this Color color) => color.ToHsv().H;

        public static double ToSaturation(this Color color) => color.ToHsv().S;

        public static double ToValue(this Color color) => color.ToHsv().V;
    }
}
