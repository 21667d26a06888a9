/*
 * Builds control trees in code for use as dock style templates: a header grid for dock items, a
 * rectangle for the separator preview, and a plain border. Each builder receives a service
 * provider. The header builder uses it to register its named parts in the current name scope, and
 * the separator builder uses it to resolve a static resource. Most properties here are template
 * bindings or bindings to the templated parent, so the trees take their values only once they are
 * applied to a control.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using NP.Ava.UniDock;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace LSS.GUI
{
    public partial class DockStyles : Avalonia.Styling.Styles
    {
        private partial class DockLayoutBuilder
        {
            /// <summary>
            /// Returns a two-column grid. The star column holds the header presenter and the auto
            /// column holds the button strip, so the buttons keep their natural width and the
            /// header fills the rest. The grid's DataContext is the templated parent's Content,
            /// which the presenter also reads through its Content.* binding paths.
            /// </summary>
            public static object BuildHeaderTemplate(IServiceProvider serviceProvider)
            {
                // The button strip's visibility follows WindowContext.IsMainTopBarsVisible on the
                // nearest ancestor Window. The string "True" is used as both fallback and null
                // value, so the buttons stay shown when no such window or value exists; the
                // binding converts that string to bool.
                var panel =
                new Grid
                {
                    [!Panel.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(),
                    [!Grid.DataContextProperty] = new Avalonia.Data.Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                    },
                    ContextMenu = new ContextMenu()
                    {
                        Classes = { "LogicalChildrenVisibility" },
                        Items =
                        {
                            new MenuItem()
                            {
                                // Only style classes are set on this menu item, so any header or
                                // command it shows must come from styles that select these
                                // classes.
                                Classes = { "RestoreDefaultLocation", "RestoreDefaultLocationStatic" },
                            },
                        }
                    },
                    Children =
                    {
                        new DockContentPresenter()
                        {
                            // The PART_ prefix follows Avalonia's convention for template parts
                            // that are looked up by name. This presenter is registered in the name
                            // scope at the end of the method.
                            Name = "PART_ContentPresenter",
                            IsHeader = true,
                            [!ContentPresenter.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(),
                            [!ContentPresenter.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(),
                            [!DockContentPresenter.OwningDockItemProperty] = new Avalonia.Data.Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) },
                            [!DockContentPresenter.DockDataContextProperty] = new Avalonia.Data.Binding("Content.DockDataContext") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) },
                            [!ContentPresenter.ContentTemplateProperty] = new Avalonia.Data.Binding("Content.HeaderTemplate") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) },
                            [!ContentPresenter.ContentProperty] = new Avalonia.Data.Binding("Content.Header") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) },
                            [!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty).ProvideValue(),
                            [!ContentPresenter.VerticalContentAlignmentProperty] = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty).ProvideValue(),
                            [!ContentPresenter.MarginProperty] = new TemplateBinding(Layoutable.MarginProperty).ProvideValue(),
                            [!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue(),
                        },
                        new StackPanel()
                        {
                            [Grid.ColumnProperty] = 1,
                            Name = "HeaderButtonsPanel",
                            Orientation = Avalonia.Layout.Orientation.Horizontal,
                            VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                            Margin = new Avalonia.Thickness(6, 2, 2, 2),
                            [!Visual.IsVisibleProperty] = new Avalonia.Data.Binding("WindowContext.IsMainTopBarsVisible") 
                            { 
                                Mode = Avalonia.Data.BindingMode.OneWay,
                                FallbackValue = "True",
                                TargetNullValue = "True",
                                RelativeSource = new RelativeSource() 
                                { AncestorType = typeof(Window) } 
                            },
                            Children =
                            {
                                new Avalonia.Controls.Button()
                                {
                                    // Both buttons take their foreground from the attached
                                    // DockAttachedProperties.IconButtonForeground on the templated
                                    // parent. Code has no XAML namespace context, so the
                                    // TypeResolver maps the np: prefix in the path straight to
                                    // that type.
                                    Name = "TabCustomButton",
                                    Classes = { "HelpButton", "TabCloseButton" },
                                    [!TemplatedControl.ForegroundProperty] = new Avalonia.Data.Binding("(np:DockAttachedProperties.IconButtonForeground)") 
                                    {
                                        RelativeSource = new RelativeSource()
                                            {Mode = RelativeSourceMode.TemplatedParent },
                                        TypeResolver = (_, _) => typeof(DockAttachedProperties)
                                    },
                                    [ToolTip.TipProperty] = "Help",
                                },
                                new Avalonia.Controls.Button()
                                {
                                    Name = "CloseButton",
                                    Classes = { "CloseButton", "TabCloseButton" },
                                    [!TemplatedControl.ForegroundProperty] = new Avalonia.Data.Binding("(np:DockAttachedProperties.IconButtonForeground)")
                                    {
                                        RelativeSource = new RelativeSource()
                                            { Mode = RelativeSourceMode.TemplatedParent },
                                        TypeResolver = (_, _) => typeof(DockAttachedProperties)
                                    },
                                },
                            } 
                        }
                    }
                };

                // The cast and the indexes depend on the order of the Children initializers above.
                // Index 0 is the presenter and index 1 is the StackPanel; inside the StackPanel, 0
                // is the help button and 1 is the close button. Reordering the initializers breaks
                // this.
                var headerButtonsPanel = (StackPanel)panel.Children[1];
                // Registers the four named controls. The grid itself has no Name and is not
                // registered.
                RegisterNames(serviceProvider, panel.Children[0], headerButtonsPanel, headerButtonsPanel.Children[0], headerButtonsPanel.Children[1]);

                return panel;
            }

            public static object BuildSeparatorPreview(IServiceProvider serviceProvider)
            {
                // A rectangle with no size set, so its extent comes from whatever layout hosts it.
                var Rect = new global::Avalonia.Controls.Shapes.Rectangle();

                // The key is resolved through the given provider at build time. ProvideValue
                // returns an untyped object, which is passed unchanged to the helper that applies
                // it as the rectangle's fill.
                object fill = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("DockSeparatorPreviewColor").ProvideValue(serviceProvider);
                BindingHelpers.ApplyShapeFill(Rect, fill);

                return Rect;
            }

            /// <summary>
            /// Returns a childless Border whose brush, thickness and background all come from the
            /// templated control it is applied to.
            /// </summary>
            public static object BuildBorderTemplate(IServiceProvider serviceProvider)
            {
                var winControl = new global::Avalonia.Controls.Border()
                {
                    [!global::Avalonia.Controls.Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(),
                    [!global::Avalonia.Controls.Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(),
                    [!global::Avalonia.Controls.Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(),
                };

                return winControl;

            }

            /// <summary>
            /// Looks up an INameScope from the provider and registers each control under its own
            /// Name. If the provider is null or offers no name scope, nothing is registered and the
            /// method returns quietly. Controls passed here are expected to have their Name set
            /// beforehand.
            /// </summary>
            private static void RegisterNames(IServiceProvider serviceProvider, params Control[] controls)
            {
                if (serviceProvider?.GetService(typeof(INameScope)) is INameScope nameScope)
                {
                    // Controls are registered in argument order, so the scope receives the
                    // presenter first, then the button panel, then the two buttons.
                    foreach (var control in controls)
                    {
                        nameScope.Register(control.Name, control);
                    }
                }
            }
        }
    }
}
