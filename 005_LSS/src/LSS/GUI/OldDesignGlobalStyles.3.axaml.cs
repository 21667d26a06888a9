/*
 * Builds in code the visual tree of a NumericUpDown-style template: a ButtonSpinner root holding a
 * TextBox, each registered under a PART_ name and tied to the templated parent through
 * TemplateBinding. The outer Styles class only loads its XAML in the constructor, and the nested
 * closure supplies the template factory, which takes an optional service provider for the name
 * scope. Each control is opened with BeginInit before its properties are set and closed with
 * EndInit. The inner TextBox is closed before the outer spinner, and the spinner is returned as
 * the template root.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using LSS.GUI.Controls;
using NP.Utilities;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
    #region Constructor
    public OldDesignGlobalStyles()
    {
          // Loads the XAML half of this partial class into the instance, so the style content
          // comes from that markup rather than from this code.
          AvaloniaXamlLoader.Load(this);
     
    #endregion
    }

    private class ButtonSpinnerTemplateClosure
    {
        public static object BuildButtonSpinnerTemplate(IServiceProvider serviceProvider)
        {
            // If the provider is null or has no INameScope, this yields null and the Register
            // calls below are skipped, so neither part can then be looked up by name through a
            // scope.
            var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

            var spinner = new ButtonSpinner();
            spinner.BeginInit();
            spinner.Name = "PART_Spinner";
            nameScope?.Register("PART_Spinner", spinner);
            // Values fixed while building the template use Template priority rather than
            // local-value priority.
            spinner.SetValue(Layoutable.MinWidthProperty, 0d, BindingPriority.Template);
            // Height, MinHeight and MaxHeight all follow the parent's Height, so the spinner's
            // height is pinned to it rather than measured from its content.
            spinner.Bind(Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            spinner.Bind(Layoutable.MinHeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            spinner.Bind(Layoutable.MaxHeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            spinner.SetValue(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
            spinner.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            spinner.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // Spin behaviour, button location, validation errors and look are forwarded from the
            // templated NumericUpDown, so changes on that control reach the spinner.
            spinner.Bind(ButtonSpinner.AllowSpinProperty, new TemplateBinding(NumericUpDown.AllowSpinProperty));
            spinner.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            spinner.Bind(TemplatedControl.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            spinner.Bind(TemplatedControl.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            spinner.Bind(ButtonSpinner.ButtonSpinnerLocationProperty, new TemplateBinding(NumericUpDown.ButtonSpinnerLocationProperty));
            spinner.Bind(TemplatedControl.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            spinner.Bind(DataValidationErrors.ErrorsProperty, new TemplateBinding(DataValidationErrors.ErrorsProperty));
            spinner.Bind(ButtonSpinner.ShowButtonSpinnerProperty, new TemplateBinding(NumericUpDown.ShowButtonSpinnerProperty));

            // Styles attached to the spinner apply to it and its descendants, and a disabled
            // spinner is drawn at half opacity.
            spinner.Styles.Add(new Style(x => x.OfType<ButtonSpinner>().Name("PART_Spinner").Class(":disabled"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 0.5) }
            });
            // The same foreground binding is repeated for the pointer-over and disabled states, so
            // in those states the text also keeps the templated parent's foreground.
            spinner.Styles.Add(new Style(x => x.OfType<TextBox>().Name("PART_TextBox"))
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)) }
            });
            spinner.Styles.Add(new Style(x => x.OfType<TextBox>().Name("PART_TextBox").Class(":pointerover"))
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)) }
            });
            spinner.Styles.Add(new Style(x => x.OfType<TextBox>().Name("PART_TextBox").Class(":disabled"))
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty)) }
            });

            // The text box becomes the spinner's content before it is named and configured, while
            // it is still between BeginInit and EndInit.
            var textBox = new TextBox();
            textBox.BeginInit();
            spinner.Content = textBox;
            textBox.Name = "PART_TextBox";
            nameScope?.Register("PART_TextBox", textBox);
            textBox.SetValue(Layoutable.MinWidthProperty, 0d, BindingPriority.Template);
            textBox.Bind(Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            textBox.Bind(Layoutable.MinHeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            textBox.Bind(Layoutable.MaxHeightProperty, new TemplateBinding(Layoutable.HeightProperty));
            // A margin of -1 on every side lets the text box extend one unit past its slot inside
            // the spinner.
            textBox.SetValue(Layoutable.MarginProperty, new Thickness(-1, -1, -1, -1), BindingPriority.Template);
            textBox.Bind(TemplatedControl.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            textBox.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            textBox.SetValue(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            textBox.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            textBox.SetValue(TextBox.AcceptsReturnProperty, false, BindingPriority.Template);
            // Background and border brush are set to fixed brushes here instead of being bound
            // from the parent, unlike on the spinner.
            textBox.SetValue(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
            textBox.SetValue(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
            textBox.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
            textBox.Bind(TextBox.IsReadOnlyProperty, new TemplateBinding(NumericUpDown.IsReadOnlyProperty));
            textBox.Bind(TextBox.TextProperty, new TemplateBinding(NumericUpDown.TextProperty));
            textBox.Bind(TextBox.TextAlignmentProperty, new TemplateBinding(NumericUpDown.TextAlignmentProperty));
            textBox.SetValue(TextBox.TextWrappingProperty, TextWrapping.NoWrap, BindingPriority.Template);
            textBox.Bind(TextBox.WatermarkProperty, new TemplateBinding(NumericUpDown.WatermarkProperty));
            // The child is closed before its parent, so the spinner finishes initialization with
            // its content already complete.
            textBox.EndInit();

            spinner.EndInit();
            return spinner;
        }
    }
}
