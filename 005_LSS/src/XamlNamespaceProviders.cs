/*
 * Builds the Avalonia objects behind a set of dock-related XAML resources: a path geometry, four
 * solid brushes, three control templates, a horizontal header panel with a help button, and an
 * edit toggle button. Each factory first calls LoadMacOsDockStyles to get a fresh service context
 * wrapping the incoming provider, with the enclosing Styles as its root object when the provider
 * can supply one. Resource lookups set the context's CurrentProperty just before ProvideValue and
 * clear it right after. Templates never build their controls directly; they hand the context to a
 * deferred factory that builds the content later.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using NP.Ava.Visuals.Controls;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        /// <summary>
        /// The path text is parsed on every call, so each caller gets its own Geometry instance.
        /// </summary>
        public static object CreatePinIconGeometry(IServiceProvider serviceProvider)
        {
            LoadMacOsDockStyles(serviceProvider);
            return Geometry.Parse("\n\t\t\tM7,4\n\t\t\tC7,2.9 8,2 9.5,2\n\t\t\tC11,2 12,3 12,4.2\n\t\t\tC12,5.1 11.5,5.8 10.8,6.3\n\t\t\tC9.9,6.9 9.5,7.3 9.5,8.3\n\t\t\tL9.5,9 H8 L8,8.3\n\t\t\tC8,7.2 8.7,6.6 9.5,6.2\n\t\t\tC10.2,5.8 10.6,5.4 10.6,4.6\n\t\t\tC10.6,3.8 9.9,3.2 9,3.2\n\t\t\tC8.1,3.2 7.5,3.7 7.4,4.5\n\t\t\tZ\n\t\t\tM9,12\n\t\t\tA1,1 0 1,1 9,10\n\t\t\tA1,1 0 1,1 9,12\n\t\t");
        }

        /// <summary>
        /// A null provider is accepted: the context is still built with DockResourceKeys.Instance
        /// as its only initial parent, but RootObjectValue stays unset.
        /// </summary>
        public static XamlParentStackHost.XamlServiceContext<Styles> LoadMacOsDockStyles(IServiceProvider serviceProvider)
        {
            var context = new XamlParentStackHost.XamlServiceContext<Styles>(serviceProvider, new object[] { DockResourceKeys.Instance }, "avares://LSS4/GUI/MacOSDockStyles.axaml");
            if (serviceProvider != null)
            {
                object rootObjectProvider = serviceProvider.GetService(typeof(IRootObjectProvider));
                if (rootObjectProvider != null)
                {
                    // The cast assumes the root object is Styles; any other root type throws
                    // InvalidCastException here.
                    context.RootObjectValue = (Styles)((IRootObjectProvider)rootObjectProvider).RootObject;
                }
            }
            return context;
        }

        public static object CreateMouseOverBrush(IServiceProvider serviceProvider)
        {
            return CreateDockBrush(serviceProvider, "DockMouseOverColor");
        }

        public static object CreateSelectedBrush(IServiceProvider serviceProvider)
        {
            return CreateDockBrush(serviceProvider, "DockSelectedColor");
        }

        public static object CreateHeaderBrush(IServiceProvider serviceProvider)
        {
            return CreateDockBrush(serviceProvider, "DockHeaderColor");
        }

        public static object CreateSeparatorBrush(IServiceProvider serviceProvider)
        {
            return CreateDockBrush(serviceProvider, "DockSeparatorColor");
        }

        /// <summary>
        /// Shared by the four brush factories. For example, CreateHeaderBrush passes
        /// "DockHeaderColor", which is resolved as a static resource and applied to a new brush.
        /// </summary>
        private static object CreateDockBrush(IServiceProvider serviceProvider, string colorKey)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            var brush = new SolidColorBrush();
            // The brush stays on the parent stack only while the color is resolved; the push and
            // pop must stay paired so the stack is balanced when the brush is returned.
            context.PushParent(brush);
            var colorResource = new StaticResourceExtension(colorKey);
            // The target property is reset to null after ProvideValue so later lookups on the same
            // context don't see a stale target.
            context.CurrentProperty = SolidColorBrush.ColorProperty;
            object color = colorResource.ProvideValue(context);
            context.CurrentProperty = null;
            BindingHelpers.ApplyColor(brush, color);
            context.PopParent();
            return brush;
        }

        /// <summary>
        /// Content is a factory rather than a control, so CreateCustomHeaderPanel runs each time
        /// the template is applied and every templated control gets its own panel.
        /// </summary>
        public static object CreateDockTemplate(IServiceProvider serviceProvider)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            return new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(CreateCustomHeaderPanel, context)
            };
        }

        public static object CreateCustomHeaderPanel(IServiceProvider serviceProvider)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            // The panel is recorded as the context's intermediate root before any child is
            // created.
            context.IntermediateRootValue = new StackPanel();
            var panel = (StackPanel)context.IntermediateRootValue;
            ((ISupportInitialize)panel).BeginInit();
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);

            // BeginInit and EndInit on the button nest inside the panel's pair, so the button
            // finishes initializing before the panel does.
            var helpButton = new Button();
            ((ISupportInitialize)helpButton).BeginInit();
            panel.Children.Add(helpButton);
            helpButton.Name = "CustomHeaderButton";
            // Setting Name alone doesn't register it; the explicit NameScope registration is what
            // lets lookups by "CustomHeaderButton" find this button.
            context.NameScope.Register("CustomHeaderButton", helpButton);
            helpButton.SetValue(ToolTip.TipProperty, "Help", BindingPriority.Template);
            helpButton.Classes.Add("HelpButton");
            ((ISupportInitialize)helpButton).EndInit();

            ((ISupportInitialize)panel).EndInit();
            return panel;
        }

        /// <summary>
        /// Unlike CreateDockTemplate, the template itself is pushed as a parent while its deferred
        /// content factory is created.
        /// </summary>
        public static object CreateToggleTemplate(IServiceProvider serviceProvider)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            var template = new ControlTemplate();
            context.PushParent(template);
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(CreateEditToggleButton, context);
            context.PopParent();
            return template;
        }

        public static object CreateEditToggleButton(IServiceProvider serviceProvider)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            context.IntermediateRootValue = new ToggleButton();
            var toggle = (ToggleButton)context.IntermediateRootValue;
            ((ISupportInitialize)toggle).BeginInit();
            // Pushed after BeginInit and popped before EndInit, so every resource and binding
            // lookup below runs with the toggle as the current parent.
            context.PushParent(toggle);

            toggle.Classes.Add("WindowIconButton");
            toggle.Classes.Add("IconButton");
            toggle.Classes.Add("IconToggleButton");

            var iconResource = new StaticResourceExtension("Pencil");
            context.CurrentProperty = AttachedProperties.IconDataProperty;
            object icon = iconResource.ProvideValue(context);
            context.CurrentProperty = null;
            BindingHelpers.ApplyIconData(toggle, BindingPriority.Template, icon);

            toggle.SetValue(ToolTip.TipProperty, "Edit", BindingPriority.Template);

            // Walks up to the nearest Window ancestor and reads IsInEditableState from its
            // attached TheDockManager, so the toggle is shown only when that value is true.
            var visibilityBinding = new ReflectionBindingExtension("$parent[Window].(np:DockAttachedProperties.TheDockManager).IsInEditableState");
            context.CurrentProperty = Visual.IsVisibleProperty;
            Binding visibility = visibilityBinding.ProvideValue(context);
            context.CurrentProperty = null;
            AvaloniaObjectExtensions.Bind(toggle, Visual.IsVisibleProperty, visibility, null);

            var editStateBinding = new ReflectionBindingExtension("$parent[Window].(np:DockAttachedProperties.IsInDockEditableState)");
            // TwoWay, so checking the toggle writes back to the window's attached
            // IsInDockEditableState, and changes there update IsChecked.
            editStateBinding.Mode = BindingMode.TwoWay;
            context.CurrentProperty = ToggleButton.IsCheckedProperty;
            Binding editState = editStateBinding.ProvideValue(context);
            context.CurrentProperty = null;
            AvaloniaObjectExtensions.Bind(toggle, ToggleButton.IsCheckedProperty, editState, null);

            context.PopParent();
            ((ISupportInitialize)toggle).EndInit();
            return toggle;
        }

        /// <summary>
        /// Same pattern as CreateToggleTemplate, but the deferred content comes from
        /// CreateButtonTemplateContent.
        /// </summary>
        public static object CreateButtonTemplate(IServiceProvider serviceProvider)
        {
            var context = LoadMacOsDockStyles(serviceProvider);
            var template = new ControlTemplate();
            context.PushParent(template);
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(CreateButtonTemplateContent, context);
            context.PopParent();
            return template;
        }
    }
}
