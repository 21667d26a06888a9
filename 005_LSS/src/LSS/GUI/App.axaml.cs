/*
 * Builds in code the control trees for a dock group's template and for a drop-target overlay, in
 * place of markup. Both template builders create a root Grid, register their named parts in the
 * given name scope, and attach an overlay that opens whenever the templated parent's ShowCompass
 * is true. The overlay's content is the templated parent wrapped by ToControlContainerConverter. A
 * FuncDataTemplate then calls one of the two drop-panel builders to give that content a new
 * DropPanelWithCompass, whose docking options are bound to the wrapped control's state. Values are
 * set at Template priority, so local values on the same controls still take precedence.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.IO;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using NP.Ava.UniDock;
using NP.Ava.Visuals;
using NP.Ava.Visuals.Behaviors;
using NP.Ava.Visuals.Converters;

namespace LSS.GUI
{
    public partial class DockStyles : Avalonia.Styling.Styles
    {
        private partial class DockLayoutBuilder
        {
            /// <summary>
            /// Returns a two-row Grid: the header sits in the auto-sized row and the overlay holder
            /// fills the rest. When scope is null, the parts are built but not registered by name.
            /// </summary>
            public static Control BuildDockGroupTemplate(INameScope scope)
            {
                var rootPanel = new Grid();
                rootPanel.Name = "PART_RootPanel";
                scope?.Register("PART_RootPanel", rootPanel);
                rootPanel.RowDefinitions = new RowDefinitions("Auto,*");
                // The brush has zero alpha, so the panel is invisible but still hit-testable,
                // unlike a null background.
                rootPanel.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);

                var headerControl = new TemplatedControl();
                rootPanel.Children.Add(headerControl);
                headerControl.Name = "HeaderControl";
                scope?.Register("HeaderControl", headerControl);
                // The header's look comes entirely from the group's HeaderControlTemplate, so
                // changing that property restyles the header without rebuilding this tree.
                headerControl.Bind(TemplatedControl.TemplateProperty, new TemplateBinding(StackDockGroup.HeaderControlTemplateProperty));

                var overlayHolder = new Grid();
                rootPanel.Children.Add(overlayHolder);
                overlayHolder.Name = "PART_OverlayWindowHolder";
                scope?.Register("PART_OverlayWindowHolder", overlayHolder);
                overlayHolder.SetValue(Grid.RowProperty, 1, BindingPriority.Template);

                // The overlay is sized and placed over the holder itself, covering the whole
                // content area below the header.
                overlayHolder.Bind(OverlayWindowBehavior.OverlayedControlProperty, new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                });

                overlayHolder.Bind(OverlayWindowBehavior.IsOpenProperty, new Binding
                {
                    Path = "ShowCompass",
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });

                // The data template set below receives this converted parent, so the drop panel's
                // source-less bindings read their Control paths from it.
                BindingHelpers.SetOverlayContent(overlayHolder, BindingPriority.Template, new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    Converter = ToControlContainerConverter.Instance
                });

                // The item and templateScope arguments are ignored, and each time the template is
                // applied a separate drop panel is built.
                overlayHolder.SetValue(
                    OverlayWindowBehavior.ContentTemplateProperty,
                    new FuncDataTemplate<object>((item, templateScope) => BuildDropPanelBindings()),
                    BindingPriority.Template);

                var selectGroup = new Grid();
                overlayHolder.Children.Add(selectGroup);
                selectGroup.Name = "SelectGroup";
                scope?.Register("SelectGroup", selectGroup);
                // With opacity 0.1 the opaque fill shows only as a faint tint marking the group's
                // extent.
                selectGroup.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFF00FFFFu), BindingPriority.Template);
                selectGroup.SetValue(Visual.OpacityProperty, 0.1, BindingPriority.Template);
                // TypeResolver maps only the name DockAttachedProperties to a type, returning null
                // for anything else, so the np prefix in the path resolves without a XAML
                // namespace.
                selectGroup.Bind(Visual.IsVisibleProperty, new Binding
                {
                    Path = "(np:DockAttachedProperties.ShowGroupBoundaries)",
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    TypeResolver = (prefix, name) => name == "DockAttachedProperties" ? typeof(DockAttachedProperties) : null
                });

                return rootPanel;
            }

            public static Control BuildDropPanelBindings()
            {
                var dropPanel = new DropPanelWithCompass();

                // All four options follow IsGroupLocked. When it is true, the hull plus horizontal
                // and vertical docking are on and center docking is off. When it is false, only
                // center docking is allowed.
                dropPanel.Bind(DropPanelWithCompass.ShowHullProperty, new Binding("Control.IsGroupLocked"));
                dropPanel.Bind(DropPanelWithCompass.AllowHorizontalDockingProperty, new Binding("Control.IsGroupLocked"));
                dropPanel.Bind(DropPanelWithCompass.AllowVerticalDockingProperty, new Binding("Control.IsGroupLocked"));
                dropPanel.Bind(DropPanelWithCompass.AllowCenterDockingProperty, new Binding("Control.IsGroupLocked")
                {
                    Converter = NP.Ava.Visuals.Converters.BoolConverters.Not
                });

                return dropPanel;
            }

            /// <summary>
            /// Unlike the group template, this root has no header and no named child parts, and its
            /// background follows the templated control's Background.
            /// </summary>
            public static Control BuildOverlayRootTemplate(INameScope scope)
            {
                var rootPanel = new Grid();
                rootPanel.Name = "PART_RootPanel";
                scope?.Register("PART_RootPanel", rootPanel);
                rootPanel.Bind(Panel.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

                rootPanel.Bind(OverlayWindowBehavior.IsOpenProperty, new Binding
                {
                    Path = "ShowCompass",
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });

                BindingHelpers.SetOverlayContent(rootPanel, BindingPriority.Template, new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    Converter = ToControlContainerConverter.Instance
                });

                rootPanel.SetValue(
                    OverlayWindowBehavior.ContentTemplateProperty,
                    new FuncDataTemplate<object>((item, templateScope) => BuildCompassDropPanel()),
                    BindingPriority.Template);

                return rootPanel;
            }

            public static Control BuildCompassDropPanel()
            {
                var dropPanel = new DropPanelWithCompass();
                // The hull is hidden and the compass stretches to fill the whole overlay rather
                // than sitting at a fixed spot.
                dropPanel.SetValue(DropPanelWithCompass.ShowHullProperty, false, BindingPriority.Template);
                dropPanel.SetValue(DropPanelWithCompass.CompassHorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                dropPanel.SetValue(DropPanelWithCompass.CompassVerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

                // The three options read one flag. With ShowCompassCenter true only center docking
                // is offered, and with it false only horizontal and vertical docking are offered,
                // so the two modes never mix.
                dropPanel.Bind(DropPanelWithCompass.AllowCenterDockingProperty, new Binding
                {
                    Path = "Control.ShowCompassCenter"
                });
                dropPanel.Bind(DropPanelWithCompass.AllowHorizontalDockingProperty, new Binding
                {
                    Path = "Control.ShowCompassCenter",
                    Converter = Avalonia.Data.Converters.BoolConverters.Not
                });
                dropPanel.Bind(DropPanelWithCompass.AllowVerticalDockingProperty, new Binding
                {
                    Path = "Control.ShowCompassCenter",
                    Converter = Avalonia.Data.Converters.BoolConverters.Not
                });

                return dropPanel;
            }
        }
    }
}
