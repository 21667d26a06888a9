/*
 * Builds a color picker's control tree in code. The root is a three-row Grid: a header holding a
 * mode ListBox with RGB and HSV items, and a middle Grid of channel editors, each pairing a
 * labelled numeric up-down in column 0 with a horizontal slider in column 1. BuildContent walks
 * the tree from the top down, calling BeginInit on each element before adding it and EndInit once
 * its children and values are set. It also pushes and pops parents on one shared context, so
 * services created mid-build see the right ancestor. Every channel control goes through
 * AddControl, which names it, registers that PART_ name in the context's name scope and places it
 * in a grid cell.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using Solrazo.ColorPicker;

namespace CompiledAvaloniaXaml;

public partial class ColorPickerStyles
{
    private partial class XamlClosure_2
    {
        /// <summary>
        /// Returns the finished root Grid. Every element is created, initialized and given values
        /// before this returns.
        /// </summary>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // This context is passed to every helper. Its parent stack and name scope are the
            // state they share.
            XamlIlContext.Context<Styles> context = CreateContext(serviceProvider);

            var root = new Grid();
            // From here on, the context's IntermediateRoot refers to the grid still being built.
            context.IntermediateRoot = root;
            ((ISupportInitialize)root).BeginInit();
            context.PushParent(root);

            // Row 0 (auto) takes the header and row 1 (star) takes the channel grid.
            root.RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                new RowDefinition(new GridLength(1, GridUnitType.Star)),
                new RowDefinition(new GridLength(0, GridUnitType.Auto))
            };

            var header = new Grid();
            ((ISupportInitialize)header).BeginInit();
            root.Children.Add(header);
            context.PushParent(header);

            header.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            };

            // Lookups by the name PART_ModeComboBox return this ListBox.
            var modeList = new ListBox();
            ((ISupportInitialize)modeList).BeginInit();
            header.Children.Add(modeList);
            context.PushParent(modeList);

            modeList.Name = "PART_ModeComboBox";
            context.AvaloniaNameScope.Register("PART_ModeComboBox", modeList);
            // The root service provider is built while modeList is the top parent, so the styles
            // created by ColorPickerStyles.fa see it as their parent.
            modeList.Styles.Add((IStyle)ColorPickerStyles.fa(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(context)));

            // Item order sets the indexes: 0 is RGB and 1 is HSV.
            AddModeItem(modeList, "RGB");
            AddModeItem(modeList, "HSV");

            // Pops mirror the pushes in reverse: modeList first, then header. They finish before
            // the channel grid is added to root.
            context.PopParent();
            ((ISupportInitialize)modeList).EndInit();
            context.PopParent();
            ((ISupportInitialize)header).EndInit();

            var channels = new Grid();
            ((ISupportInitialize)channels).BeginInit();
            root.Children.Add(channels);
            // Row 1 puts the channel grid in the root's star row, so it takes the remaining
            // height.
            channels.SetValue(Grid.RowProperty, 1, BindingPriority.Template);

            // Rows 0 to 2 hold the three color channels and row 3 holds alpha.
            channels.RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                new RowDefinition(new GridLength(0, GridUnitType.Auto))
            };
            channels.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            };

            // The R, G and B controls take rows 0 to 2, the same cells that H, S and V take below.
            // For example, PART_RNumUpDown and PART_HNumUpDown both sit at row 0, column 0.
            AddRgbaNumUpDown(context, channels, "PART_RNumUpDown", 0, "R", RgbaChannel.R);
            AddRgbaSlider(context, channels, "PART_RSlider", 0, RgbaChannel.R);
            AddRgbaNumUpDown(context, channels, "PART_GNumUpDown", 1, "G", RgbaChannel.G);
            AddRgbaSlider(context, channels, "PART_GSlider", 1, RgbaChannel.G);
            AddRgbaNumUpDown(context, channels, "PART_BNumUpDown", 2, "B", RgbaChannel.B);
            AddRgbaSlider(context, channels, "PART_BSlider", 2, RgbaChannel.B);

            AddControl(context, channels, new HueColorNumUpDown(), "PART_HNumUpDown", 0, 0,
                c => c.SetValue(LabelNumericUpDown.LabelProperty, "H", BindingPriority.Template));
            AddControl(context, channels, new HueColorSlider(), "PART_HSlider", 0, 1,
                c => c.SetValue(Slider.OrientationProperty, Orientation.Horizontal, BindingPriority.Template));
            AddControl(context, channels, new SaturationColorNumUpDown(), "PART_SNumUpDown", 1, 0,
                c => c.SetValue(LabelNumericUpDown.LabelProperty, "S", BindingPriority.Template));
            AddControl(context, channels, new SaturationColorSlider(), "PART_SSlider", 1, 1,
                c => c.SetValue(Slider.OrientationProperty, Orientation.Horizontal, BindingPriority.Template));
            AddControl(context, channels, new ValueColorNumUpDown(), "PART_VNumUpDown", 2, 0,
                c => c.SetValue(LabelNumericUpDown.LabelProperty, "V", BindingPriority.Template));
            AddControl(context, channels, new ValueColorSlider(), "PART_VSlider", 2, 1,
                c => c.SetValue(Slider.OrientationProperty, Orientation.Horizontal, BindingPriority.Template));

            // Alpha takes row 3 on its own, with no HSV control there.
            AddRgbaNumUpDown(context, channels, "PART_AlphaNumUpDown", 3, "A", RgbaChannel.A);
            AddRgbaSlider(context, channels, "PART_AlphaSlider", 3, RgbaChannel.A);

            ((ISupportInitialize)channels).EndInit();

            // This last pop matches PushParent(root), leaving the context's parent stack as it was
            // on entry.
            context.PopParent();
            ((ISupportInitialize)root).EndInit();
            return root;
        }

        /// <summary>
        /// Each item is added to the list before its Content is set at Template priority.
        /// </summary>
        private static void AddModeItem(ListBox list, string text)
        {
            var item = new ListBoxItem();
            ((ISupportInitialize)item).BeginInit();
            list.Items.Add(item);
            item.SetValue(ContentControl.ContentProperty, text, BindingPriority.Template);
            ((ISupportInitialize)item).EndInit();
        }

        /// <summary>
        /// Puts an RGBA up-down in column 0 of the given row, with both its label text and its
        /// channel set.
        /// </summary>
        private static void AddRgbaNumUpDown(XamlIlContext.Context<Styles> context, Grid parent,
            string name, int row, string label, RgbaChannel channel)
        {
            AddControl(context, parent, new RgbaColorNumericUpDown(), name, row, 0, c =>
            {
                c.SetValue(LabelNumericUpDown.LabelProperty, label, BindingPriority.Template);
                c.SetValue(RgbaColorNumericUpDown.ChannelProperty, channel, BindingPriority.Template);
            });
        }

        /// <summary>
        /// Puts an RGBA slider in column 1 of the given row, horizontal and bound to the given
        /// channel.
        /// </summary>
        private static void AddRgbaSlider(XamlIlContext.Context<Styles> context, Grid parent,
            string name, int row, RgbaChannel channel)
        {
            AddControl(context, parent, new RgbaColorSlider(), name, row, 1, c =>
            {
                c.SetValue(Slider.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                c.SetValue(RgbaColorSlider.ChannelProperty, channel, BindingPriority.Template);
            });
        }

        /// <summary>
        /// Order per control: BeginInit, add to parent, set and register the name, place it in its
        /// row and column, apply the caller's values, then EndInit. All values are set at Template
        /// priority.
        /// </summary>
        private static void AddControl<T>(XamlIlContext.Context<Styles> context, Panel parent, T control,
            string name, int row, int column, Action<T> setValues) where T : Control
        {
            ((ISupportInitialize)control).BeginInit();
            parent.Children.Add(control);
            control.Name = name;
            context.AvaloniaNameScope.Register(name, control);
            control.SetValue(Grid.RowProperty, row, BindingPriority.Template);
            control.SetValue(Grid.ColumnProperty, column, BindingPriority.Template);
            // Caller-specific values come after the grid placement, so setValues could still
            // override the row or column before EndInit.
            setValues(control);
            ((ISupportInitialize)control).EndInit();
        }
    }
}
