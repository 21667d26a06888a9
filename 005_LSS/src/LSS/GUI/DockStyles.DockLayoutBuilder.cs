#pragma warning disable CA1416 // Validate platform compatibility

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Utilities;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using System.ComponentModel.Design;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using NP.Ava.Visuals.Behaviors;
using NpAttachedProperties = NP.Ava.Visuals.Controls.AttachedProperties;
using NpBoolConverters = NP.Ava.Visuals.Converters.BoolConverters;

namespace LSS.GUI
{
    public partial class DockStyles : Styles
    {
        private partial class DockLayoutBuilder
        {
            private static XamlRuntime.XamlContext<DockStyles> CreateContext(IServiceProvider serviceProvider) => new(serviceProvider);

            // Builds the header strip of a dock group: id text, lock toggle,
            // anchor icon, lock indicator, help and close buttons.
            public static object BuildContent(IServiceProvider serviceProvider)
            {
                XamlRuntime.XamlContext<DockStyles> context = CreateContext(serviceProvider);

                StackPanel header = new StackPanel();
                // The header is set as the intermediate root before any children are built, so
                // providers called while building them resolve against this root.
                context.IntermediateRoot = header;
                header.BeginInit();
                // Every PushParent below is matched by a PopParent before the matching EndInit;
                // the help and close buttons push nothing and so pop nothing.
                context.PushParent(header);
                header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                // The event the header's HandleEventBehavior handles is PointerPressed, set at
                // template priority like the other values here.
                header.SetValue<RoutedEvent>(HandleEventBehavior.TheEventProperty, InputElement.PointerPressedEvent, BindingPriority.Template);

                // Dock id text, visible only while the layout is editable
                TextBlock dockIdText = new TextBlock();
                dockIdText.BeginInit();
                header.Children.Add(dockIdText);
                context.PushParent(dockIdText);
                ReflectionBindingExtension dockIdBinding = new ReflectionBindingExtension();
                dockIdBinding.Path = "$parent[local:IDockGroup].DockId";
                dockIdBinding.StringFormat = "DockId:{0}";
                dockIdText.Bind(TextBlock.TextProperty, ProvideBinding(context, TextBlock.TextProperty, dockIdBinding));
                ReflectionBindingExtension dockIdVisibleBinding = new ReflectionBindingExtension();
                // The text is visible only while the group's editable-state attached property is
                // true.
                dockIdVisibleBinding.Path = "$parent[local:IDockGroup].(local:DockAttachedProperties.IsInDockEditableState)";
                dockIdText.Bind(Visual.IsVisibleProperty, ProvideBinding(context, Visual.IsVisibleProperty, dockIdVisibleBinding));
                dockIdText.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 5, 0), BindingPriority.Template);
                context.PopParent();
                dockIdText.EndInit();

                // Lock / unlock toggle
                ToggleButton lockToggle = new ToggleButton();
                lockToggle.BeginInit();
                header.Children.Add(lockToggle);
                context.PushParent(lockToggle);
                lockToggle.Classes.Add("HeaderIconButton");
                lockToggle.Classes.Add("IconButton");
                lockToggle.Classes.Add("IconToggleButton");
                lockToggle.Classes.Add("AlternateIconToggleButton");
                BindingHelpers.SetPrimaryIconData(lockToggle, BindingPriority.Template,
                    ProvideResource(context, NpAttachedProperties.PrimaryIconDataProperty, "LockOpen"));
                BindingHelpers.SetAlternateIconData(lockToggle, BindingPriority.Template,
                    ProvideResource(context, NpAttachedProperties.AlternateIconDataProperty, "LockClosed"));
                lockToggle.SetValue(ToolTip.TipProperty, "Lock/Unlock", BindingPriority.Template);
                ReflectionBindingExtension lockVisibleBinding = new ReflectionBindingExtension("$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)");
                lockToggle.Bind(Visual.IsVisibleProperty, ProvideBinding(context, Visual.IsVisibleProperty, lockVisibleBinding));
                lockToggle.SetValue(NpAttachedProperties.IconMarginProperty, new Thickness(1.5, 1.5, 1.5, 1.5), BindingPriority.Template);
                lockToggle.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 5, 0), BindingPriority.Template);
                ReflectionBindingExtension lockCheckedBinding = new ReflectionBindingExtension("$parent[np:StackDockGroup].IsGroupLocked");
                // TwoWay lets clicking the toggle write IsGroupLocked back to the group, not just
                // reflect it.
                lockCheckedBinding.Mode = BindingMode.TwoWay;
                lockToggle.Bind(ToggleButton.IsCheckedProperty, ProvideBinding(context, ToggleButton.IsCheckedProperty, lockCheckedBinding));
                context.PopParent();
                lockToggle.EndInit();

                // Anchor icon
                TemplatedControl anchorIcon = new TemplatedControl();
                anchorIcon.BeginInit();
                header.Children.Add(anchorIcon);
                context.PushParent(anchorIcon);
                BindingHelpers.ApplyControlTemplate(anchorIcon, BindingPriority.Template,
                    ProvideResource(context, TemplatedControl.TemplateProperty, "AncorIconTemplate"));
                context.PopParent();
                anchorIcon.EndInit();

                // Lock indicator, shown when the group is locked and not being edited
                Grid lockIndicator = new Grid();
                lockIndicator.BeginInit();
                header.Children.Add(lockIndicator);
                context.PushParent(lockIndicator);
                // The brush has zero alpha, so the indicator is still drawn as a hit-testable
                // background across its whole area and the "Locked" tooltip appears there, not
                // only over the icon's stroked pixels.
                lockIndicator.SetValue<IBrush>(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
                lockIndicator.SetValue(ToolTip.TipProperty, "Locked", BindingPriority.Template);

                Path lockIcon = new Path();
                lockIcon.BeginInit();
                lockIndicator.Children.Add(lockIcon);
                context.PushParent(lockIcon);
                BindingHelpers.ApplyPathData(lockIcon, BindingPriority.Template,
                    ProvideResource(context, Path.DataProperty, "LockClosed"));
                lockIcon.Classes.Add("DockIndicatorIcon");

                MultiBinding lockIconVisibleBinding = new MultiBinding();
                // The multi-binding becomes the current parent so the two reflection bindings
                // below are provided against it rather than against the icon; it is popped before
                // being attached to the icon.
                context.PushParent(lockIconVisibleBinding);
                lockIconVisibleBinding.Converter = NpBoolConverters.And;
                ReflectionBindingExtension lockedBinding = new ReflectionBindingExtension();
                lockedBinding.Path = "$parent[np:StackDockGroup].IsGroupLocked";
                // The icon shows only when both inputs are true: the group is locked and, through
                // the Not converter below, the layout is not in editable state.
                lockIconVisibleBinding.Bindings.Add(ProvideBinding(context, PropertyInfoFactory.GetBindingsProperty(), lockedBinding));
                ReflectionBindingExtension notEditableBinding = new ReflectionBindingExtension();
                notEditableBinding.Path = "$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)";
                notEditableBinding.Converter = NpBoolConverters.Not;
                lockIconVisibleBinding.Bindings.Add(ProvideBinding(context, PropertyInfoFactory.GetBindingsProperty(), notEditableBinding));
                context.PopParent();
                lockIcon.Bind(Visual.IsVisibleProperty, lockIconVisibleBinding);
                context.PopParent();
                lockIcon.EndInit();
                context.PopParent();
                lockIndicator.EndInit();

                // Help button
                Button helpButton = new Button();
                helpButton.BeginInit();
                header.Children.Add(helpButton);
                helpButton.Name = "StackGroupCustomButton";
                // The registered name must match the Name set above, because lookups in the name
                // scope use the registered string.
                context.NameScope.Register("StackGroupCustomButton", helpButton);
                helpButton.SetValue(ToolTip.TipProperty, "Help", BindingPriority.Template);
                helpButton.Classes.Add("HelpButton");
                helpButton.EndInit();

                // Close button
                Button closeButton = new Button();
                closeButton.BeginInit();
                header.Children.Add(closeButton);
                closeButton.Name = "CloseButton";
                // Registered under the same string as its Name so it can be found in the scope by
                // that name.
                context.NameScope.Register("CloseButton", closeButton);
                closeButton.Classes.Add("CloseButton");
                closeButton.EndInit();

                // This pop balances the header push; the parent stack is back at its starting
                // depth before returning.
                context.PopParent();
                header.EndInit();
                return header;
            }

            /// <summary>
            /// Turns a reflection binding extension into a Binding for the given target property,
            /// using the shared context.
            /// </summary>
            private static Binding ProvideBinding(XamlRuntime.XamlContext<DockStyles> context, object targetProperty, ReflectionBindingExtension extension)
            {
                // The target property is set only for this one ProvideValue call and cleared
                // afterwards, so a later extension never resolves against a stale target.
                context.ProvideTargetProperty = targetProperty;
                Binding binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return binding;
            }

            /// <summary>
            /// Resolves a static resource by key for the given target property, using the shared
            /// context.
            /// </summary>
            private static object ProvideResource(XamlRuntime.XamlContext<DockStyles> context, object targetProperty, string resourceKey)
            {
                StaticResourceExtension extension = new StaticResourceExtension(resourceKey);
                // Same pattern as ProvideBinding: the target is cleared after the lookup so it
                // does not leak into the next provider call.
                context.ProvideTargetProperty = targetProperty;
                object value = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }
        }
    }
}
