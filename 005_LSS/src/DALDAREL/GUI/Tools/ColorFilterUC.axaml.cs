/*
 * Keeps an editable list of RGBW colors in a private reactive context and raises a bubbling
 * Changed routed event carrying that list whenever a color is added, edited or the list is
 * cleared. Adding opens a color-picker dialog placed over the control. ShowDialog runs the modal
 * dialog and completes a TaskCompletionSource that the click handler awaits, so dialog and
 * dialogResult must both be set before ShowDialog starts. Edits made in a picker inside the list
 * are matched to a list position by walking up the visual tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using DynamicData;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using ReactiveUI;

namespace LSS.GUI.Tools
{
    public partial class ColorFilterUC : ChildWidget
    {
        /// <summary>
        /// Bubbling, so ancestors of the control can handle changes as well.
        /// </summary>
        public static readonly RoutedEvent<EventArgs> ChangedEvent =
            RoutedEvent.Register<ColorFilterUC, EventArgs>("Changed", RoutingStrategies.Bubble);

        private RgbwaColorPickerDialog? dialog;

        /// <summary>
        /// Completed by ShowDialog with the dialog's bool result; the add handler awaits its Task.
        /// </summary>
        private TaskCompletionSource<bool>? dialogResult;

        public ColorFilterUC()
        {
            InitializeComponent();
            UpdateControls();
        }

        public event EventHandler<EventArgs> Changed
        {
            add => AddHandler(ChangedEvent, value);
            remove => RemoveHandler(ChangedEvent, value);
        }

        /// <summary>
        /// Returns the context's own list, so callers see and change the same items the control
        /// shows.
        /// </summary>
        public IList<ColorRGBW> Colors => Context.Colors;

        public override void UpdateControls()
        {
        }

        private async void addColorFilterButton_OnClick(object? sender, RoutedEventArgs args)
        {
            dialog = new RgbwaColorPickerDialog
            {
                Title = "Add color filter",
                ColorRGBW = ColorRGBWs.White,
                CustomColors = AppContext!.CustomColors
            };

            dialogResult = new TaskCompletionSource<bool>();
            ShowDialog();
            var parentBounds = Bounds;
            var point = this.PointToScreen(new Point());

            // Centers the dialog horizontally over the control, 20 px below its top; e.g. screen X
            // 100, width 400, dialog width 300 gives x = 100 + 50 = 150.
            var x = point.X + (parentBounds.Width - dialog.Width) / 2;
            var y = point.Y + 20;

            dialog.Position = new PixelPoint((int)x, y);
            var accepted = await this.dialogResult.Task;
            // Read before the fields are cleared below.
            var color = dialog.ColorRGBW;
            var customColors = dialog.CustomColors;

            this.dialogResult = null;
            dialog = null;
            if (accepted)
            {
                // Custom colors from the dialog are stored back only when it was accepted.
                AppContext.CustomColors = customColors;
                Context.Colors.Add(color);
                RaiseEvent(new EventArgs(Context.Colors) { RoutedEvent = ChangedEvent });
            }

            dialog = null;
        }

        private async void ShowDialog()
        {
            // The control's visual root is used as the owner window of the modal dialog.
            var result = await dialog!.ShowDialog<bool>((Window)VisualRoot!);
            dialogResult!.SetResult(result);
        }

        private void resetColorFilterButton_OnClick(object? sender, RoutedEventArgs args)
        {
            Context.Colors.Clear();
            RaiseEvent(new EventArgs(Context.Colors) { RoutedEvent = ChangedEvent });
        }

        private void colorPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
        {
            var picker = sender as ColorPicker;

            var color = picker!.ColorRGBW;
            // The position comes from the visual tree, so it matches Colors only while the wrap
            // panel's children are in the same order as the list.
            var index = IndexOfItem(picker);

            Context.Colors[index] = color;
            RaiseEvent(new EventArgs(Context.Colors) { RoutedEvent = ChangedEvent });
        }


        /// <summary>
        /// Climbs parents from guiItem until one is the WrapPanel named "colorsItemsWrappanel" and
        /// returns the index of the ancestor that is its direct child; returns -1 if the root is
        /// reached first.
        /// </summary>
        private int IndexOfItem(Visual guiItem)
        {
            var current = guiItem;
            while (true)
            {
                var parent = current.GetVisualParent();
                if (parent is null)
                {
                    break;
                }

                var children = parent.GetVisualChildren();

                if (parent is WrapPanel { Name: "colorsItemsWrappanel" })
                {
                    return children.IndexOf(current);
                }

                current = parent;
            }

            return -1;
        }

        #region ViewContext

        private readonly Context_ context = new();

        private Context_ Context => context;

        private class Context_ : ReactiveObject
        {
            private readonly AvaloniaList<ColorRGBW> colors = new();

            public Context_()
            {
                // Re-raises InsertEnabled on every count change so bindings to it refresh.
                this.WhenAnyValue(x => x.Colors.Count)
                    .Subscribe(x => this.RaisePropertyChanged("InsertEnabled"));
            }

            public AvaloniaList<ColorRGBW> Colors => colors;

            /// <summary>
            /// True while fewer than three colors are in the list.
            /// </summary>
            public bool InsertEnabled => colors.Count < 3;
        }

        #endregion

        #region eventargs

        /// <summary>
        /// Carries the changed list; the parameterless constructor leaves Colors null.
        /// </summary>
        public class EventArgs : RoutedEventArgs
        {
            private readonly IList<ColorRGBW>? colors;

            public EventArgs()
            {
                colors = null;
            }

            public EventArgs(IList<ColorRGBW>? colors)
            {
                this.colors = colors;
            }

            public IList<ColorRGBW>? Colors => colors;
        }

        #endregion
    }
}
