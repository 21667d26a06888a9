/*
 * A user control with seven mutually exclusive toggle buttons for white, red, green, blue, cyan,
 * magenta and yellow, laid out as a hexagon of six colors around white in the centre. Checking a
 * button unchecks the other six and raises ColorSelected with that button's color. Setting
 * SelColor stores the value in the nested context under the shared write lock and then re-syncs
 * the toggles through UpdateControls. The nested Context_ holds the selected color and computes
 * each button's margin from the control's bounds and point size, re-announcing every position
 * whenever Bounds changes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System;
using System.Threading;
using Avalonia;
using FenbeRa.SystemUtils;
using ReactiveUI;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Layout;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Transformation;
using FenbeRa;

namespace LSS.GUI.Tools
{
    public partial class RGBCubeUC : ChildWidget
    {
        public delegate void ColorSelectedEventHandler(ColorBalancePreset.RgbColor color);

        /// <summary>
        /// Backing delegate for ColorSelected. The add and remove accessors retry with a
        /// compare-exchange loop, so two threads subscribing at once cannot overwrite each other's
        /// handler list.
        /// </summary>
        private ColorSelectedEventHandler? colorSelected;
        public event ColorSelectedEventHandler? ColorSelected
        {
            add
            {
                ColorSelectedEventHandler? next, prev;
                do
                {
                    prev = colorSelected;
                    // Builds the new list from the snapshot in prev. If another thread replaced
                    // colorSelected in the meantime, CompareExchange returns a different value and
                    // the loop tries again.
                    next = (ColorSelectedEventHandler)Delegate.Combine(prev, value);
                }
                while (prev != Interlocked.CompareExchange<ColorSelectedEventHandler?>(ref colorSelected, next, prev));
            }
            remove
            {
                ColorSelectedEventHandler? next, prev;
                do
                {
                    prev = colorSelected;
                    next = (ColorSelectedEventHandler)Delegate.Remove(prev!, value);
                }
                while (prev != Interlocked.CompareExchange<ColorSelectedEventHandler?>(ref colorSelected, next, prev));
            }
        }


        /// <summary>
        /// The setter wraps the assignment in the write lock, the default is White and the binding
        /// mode is OneWay; reads and writes go to SelColor, which stores the value in Context.
        /// </summary>
        public static readonly DirectProperty<RGBCubeUC, ColorBalancePreset.RgbColor> SelColorProperty =
            AvaloniaProperty.RegisterDirect<RGBCubeUC, ColorBalancePreset.RgbColor>(
                nameof(SelColor),
                o => o.SelColor,
                (o, v) => { using (LockManager.Instance.WriteLock()) { o.SelColor = v; } },
                ColorBalancePreset.RgbColor.White,
                Avalonia.Data.BindingMode.OneWay
                );

        public ColorBalancePreset.RgbColor SelColor
        {
            // Reading also takes the write lock, so a read waits until any writer holding it has
            // finished.
            get { using (LockManager.Instance.WriteLock()) { return Context.SelColor; } }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Returning early on an unchanged value skips a redundant UpdateControls pass.
                    if (Context.SelColor == value)
                        return;

                    Context.SelColor = value;

                    UpdateControls();
                }
            }
        }

        readonly Context_ context;

        public Context_ Context => context;


        public RGBCubeUC()
        {
            // The context must be assigned before UpdateControls runs, because SelColor reads
            // Context.SelColor.
            context = new Context_(this);
            InitializeComponent();
            // Syncs the toggles to the initial color that Context_ sets, which is All.
            UpdateControls();
        }

        /// <summary>
        /// Each toggle is checked only when SelColor equals its own color. A value that matches
        /// none of the seven, such as the initial All unless it equals one of them, leaves every
        /// toggle unchecked.
        /// </summary>
        public override void UpdateControls()
        {
            toggleButtonW.IsChecked = SelColor == ColorBalancePreset.RgbColor.White;
            toggleButtonR.IsChecked = SelColor == ColorBalancePreset.RgbColor.Red;
            toggleButtonG.IsChecked = SelColor == ColorBalancePreset.RgbColor.Green;
            toggleButtonB.IsChecked = SelColor == ColorBalancePreset.RgbColor.Blue;
            toggleButtonC.IsChecked = SelColor == ColorBalancePreset.RgbColor.Cyan;
            toggleButtonM.IsChecked = SelColor == ColorBalancePreset.RgbColor.Magenta;
            toggleButtonY.IsChecked = SelColor == ColorBalancePreset.RgbColor.Yellow;
        }


        /// <summary>
        /// Shared Checked handler for the toggles. It clears every button except the sender, so at
        /// most one stays checked, and then reports the sender's color. It does not change SelColor
        /// itself.
        /// </summary>
        void someButton_Checked(object? sender, RoutedEventArgs e)
        {
            if (sender != toggleButtonW)
                toggleButtonW.IsChecked = false;
            if (sender != toggleButtonR)
                toggleButtonR.IsChecked = false;
            if (sender != toggleButtonG)
                toggleButtonG.IsChecked = false;
            if (sender != toggleButtonB)
                toggleButtonB.IsChecked = false;
            if (sender != toggleButtonC)
                toggleButtonC.IsChecked = false;
            if (sender != toggleButtonM)
                toggleButtonM.IsChecked = false;
            if (sender != toggleButtonY)
                toggleButtonY.IsChecked = false;
            // The null-conditional call skips the event when nobody has subscribed.
            if (sender == toggleButtonW)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.White);
            if (sender == toggleButtonR)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Red);
            if (sender == toggleButtonG)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Green);
            if (sender == toggleButtonB)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Blue);
            if (sender == toggleButtonC)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Cyan);
            if (sender == toggleButtonM)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Magenta);
            if (sender == toggleButtonY)
                colorSelected?.Invoke(ColorBalancePreset.RgbColor.Yellow);
        }

        /// <summary>
        /// Context class for the RGBCubeUC class
        /// </summary>
        public class Context_ : ReactiveObject
        {
            readonly RGBCubeUC owner;
            /// <summary>
            /// Scales the vertical spread of the outer points. With 1.2, the offset fraction is
            /// 3/16 * 1.4641 * 0.2 ≈ 0.0549, so the lower row sits at 0.5549 and the upper row at
            /// 0.4451 of the usable height.
            /// </summary>
            double hCoef = 1.2;
            ColorBalancePreset.RgbColor selColor;
            /// <summary>
            /// Constructs the Context_ for RGBCubeUC
            /// </summary>
            /// <param name="uc">The UserControl itself</param>
            public Context_(RGBCubeUC uc)
            {
                owner = uc;


                // Sets the field directly, so no change notification is raised here.
                SelColor = ColorBalancePreset.RgbColor.All;

                // Raises a change for every position property whenever Bounds changes, so bound
                // margins are recomputed after a resize.
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(WPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(RPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(GPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(BPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(CPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(MPos)));
                uc.WhenAnyValue(x => x.Bounds).Subscribe(x => this.RaisePropertyChanged(nameof(YPos)));
            }
            /// <summary>
            /// The UserControl itself
            /// </summary>
            public RGBCubeUC Owner => owner;

            /// <summary>
            /// A plain field property with no change notification, so bindings on Context.SelColor
            /// are not told when it changes.
            /// </summary>
            public ColorBalancePreset.RgbColor SelColor { get => selColor; set => selColor = value; }

            /// <summary>
            /// Pads each side by half of DoublePointSize, which is PointSize.
            /// </summary>
            public Thickness MinPadding => new Thickness(DoublePointSize / 2, DoublePointSize / 2, DoublePointSize / 2, DoublePointSize / 2);

            /// <summary>
            /// Each margin is a fraction of the size minus DoublePointSize, which keeps a point of
            /// that size inside the bounds. For example, with a width of 200 and a PointSize of 10,
            /// the left margin is (200 - 20) * 0.5 = 90.
            /// </summary>
            public Thickness WPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0.5, (Owner.Bounds.Height - DoublePointSize) * 0.5, 0, 0);
            /// <summary>
            /// With a height of 200 and a PointSize of 10, the top margin is 180 * 0.5549 ≈ 99.9.
            /// That places red on the lower right, across the centre from cyan.
            /// </summary>
            public Thickness RPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0.75, (Owner.Bounds.Height - DoublePointSize) * (0.5 + 3 / 16.0 * 1.4641 * (hCoef - 1)), 0, 0);
            public Thickness GPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0, (Owner.Bounds.Height - DoublePointSize) * 0.5, 0, 0);
            public Thickness BPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0.75, (Owner.Bounds.Height - DoublePointSize) * (0.5 - 3 / 16.0 * 1.4641 * (hCoef - 1)), 0, 0);
            public Thickness CPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0.25, (Owner.Bounds.Height - DoublePointSize) * (0.5 - 3 / 16.0 * 1.4641 * (hCoef - 1)), 0, 0);
            public Thickness MPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 1, (Owner.Bounds.Height - DoublePointSize) * 0.5, 0, 0);
            public Thickness YPos => new Thickness((Owner.Bounds.Width - DoublePointSize) * 0.25, (Owner.Bounds.Height - DoublePointSize) * (0.5 + 3 / 16.0 * 1.4641 * (hCoef - 1)), 0, 0);
            /// <summary>
            /// Twice the PointSize of the owner's WindowContext. It is used as the diameter of a
            /// point in all the margin calculations above.
            /// </summary>
            public double DoublePointSize => Owner.WindowContext.PointSize * 2;

        }
    }
}
