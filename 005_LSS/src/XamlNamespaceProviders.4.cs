/*
 * Builds two control templates in code, one for a stacked dock group and one for a drop overlay,
 * along with the compass panels they show during a drop. Each template builder creates a root Grid
 * and registers its named parts in the INameScope from the service provider when one is given. It
 * also wires an OverlayWindowBehavior whose open state follows the templated parent's ShowCompass
 * and whose content is that parent passed through ToControlContainerConverter. The overlay's
 * content template calls the matching compass builder, so each template builder is paired with one
 * compass builder.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;
using NP.Ava.Visuals.Converters;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        /// <summary>
        /// Lays out the group as an Auto-height header row above a star-sized row that holds the
        /// overlay holder and the boundary tint.
        /// </summary>
        public static object BuildStackDockGroupTemplate(IServiceProvider serviceProvider)
        {
            INameScope nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

            Grid rootPanel = new Grid { Name = "PART_RootPanel" };
            // When the provider gives no INameScope, parts are still built but not registered, so
            // looking them up by name finds nothing.
            nameScope?.Register("PART_RootPanel", rootPanel);
            rootPanel.RowDefinitions = new RowDefinitions("Auto,*");
            // The alpha byte is zero, so the panel draws nothing while still having a non-null
            // background.
            rootPanel.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);

            TemplatedControl headerControl = new TemplatedControl();
            rootPanel.Children.Add(headerControl);
            headerControl.Name = "HeaderControl";
            nameScope?.Register("HeaderControl", headerControl);
            // The header's own template comes from the group's HeaderControlTemplateProperty, so
            // setting that property restyles only the header.
            headerControl.Bind(
                TemplatedControl.TemplateProperty,
                new TemplateBinding(StackDockGroup.HeaderControlTemplateProperty));

            Grid overlayWindowHolder = new Grid();
            rootPanel.Children.Add(overlayWindowHolder);
            overlayWindowHolder.Name = "PART_OverlayWindowHolder";
            nameScope?.Register("PART_OverlayWindowHolder", overlayWindowHolder);
            overlayWindowHolder.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            // The overlay is aimed at the holder itself, which covers only row 1 and leaves the
            // header out.
            overlayWindowHolder.Bind(
                OverlayWindowBehavior.OverlayedControlProperty,
                new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            overlayWindowHolder.Bind(
                OverlayWindowBehavior.IsOpenProperty,
                new Binding("ShowCompass") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            overlayWindowHolder.Bind(
                OverlayWindowBehavior.ContentProperty,
                new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    Converter = ToControlContainerConverter.Instance
                });
            // This data template accepts any data and builds a fresh compass panel each time
            // content is shown.
            overlayWindowHolder.SetValue(
                OverlayWindowBehavior.ContentTemplateProperty,
                new FuncDataTemplate(_ => true, (_, _) => (Control)BuildCompassLockBindings(serviceProvider)),
                BindingPriority.Template);

            Grid selectGroup = new Grid();
            overlayWindowHolder.Children.Add(selectGroup);
            selectGroup.Name = "SelectGroup";
            nameScope?.Register("SelectGroup", selectGroup);
            // The opaque brush combined with opacity 0.1 gives a faint tint over the group.
            selectGroup.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFF00FFFFu), BindingPriority.Template);
            selectGroup.SetValue(Visual.OpacityProperty, 0.1, BindingPriority.Template);
            // Visibility follows an attached property on the templated parent, and TypeResolver
            // lets the np: prefix in the path resolve through the service provider.
            selectGroup.Bind(
                Visual.IsVisibleProperty,
                new Binding("(np:DockAttachedProperties.ShowGroupBoundaries)")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    TypeResolver = serviceProvider.ResolveType
                });

            return rootPanel;
        }

        /// <summary>
        /// Reads Control.IsGroupLocked from the overlay content. With true, the hull shows and
        /// horizontal and vertical docking are allowed while center docking is refused. With false,
        /// each of those is reversed.
        /// </summary>
        public static object BuildCompassLockBindings(IServiceProvider serviceProvider)
        {
            DropPanelWithCompass dropPanel = new DropPanelWithCompass();

            dropPanel.Bind(
                DropPanelWithCompass.ShowHullProperty,
                new Binding("Control.IsGroupLocked"));

            dropPanel.Bind(
                DropPanelWithCompass.AllowHorizontalDockingProperty,
                new Binding("Control.IsGroupLocked"));

            dropPanel.Bind(
                DropPanelWithCompass.AllowVerticalDockingProperty,
                new Binding("Control.IsGroupLocked"));

            // Only center docking is inverted, which keeps center docking and side docking on
            // opposite sides of the lock state.
            dropPanel.Bind(
                DropPanelWithCompass.AllowCenterDockingProperty,
                new Binding("Control.IsGroupLocked")
                {
                    Converter = NP.Ava.Visuals.Converters.BoolConverters.Not
                });

            return dropPanel;
        }

        /// <summary>
        /// Builds a single Grid that takes its background from the templated control's Background
        /// and opens the center-style compass while ShowCompass is true.
        /// </summary>
        public static object BuildDropOverlayTemplate(IServiceProvider serviceProvider)
        {
            INameScope nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

            Grid rootPanel = new Grid { Name = "PART_RootPanel" };
            nameScope?.Register("PART_RootPanel", rootPanel);
            rootPanel.Bind(
                Panel.BackgroundProperty,
                new TemplateBinding(TemplatedControl.BackgroundProperty));
            rootPanel.Bind(
                OverlayWindowBehavior.IsOpenProperty,
                new Binding("ShowCompass") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            rootPanel.Bind(
                OverlayWindowBehavior.ContentProperty,
                new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                    Converter = ToControlContainerConverter.Instance
                });
            rootPanel.SetValue(
                OverlayWindowBehavior.ContentTemplateProperty,
                new FuncDataTemplate(_ => true, (_, _) => (Control)BuildCompassCenterBindings(serviceProvider)),
                BindingPriority.Template);

            return rootPanel;
        }

        /// <summary>
        /// The hull is always hidden, and the compass stretches to fill the panel.
        /// ShowCompassCenter true allows only center docking. False allows only horizontal and
        /// vertical docking, because the Not converter flips the value for those two.
        /// </summary>
        public static object BuildCompassCenterBindings(IServiceProvider serviceProvider)
        {
            DropPanelWithCompass dropPanel = new DropPanelWithCompass();

            dropPanel.SetValue(DropPanelWithCompass.ShowHullProperty, false, BindingPriority.Template);
            dropPanel.SetValue(DropPanelWithCompass.CompassHorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            dropPanel.SetValue(DropPanelWithCompass.CompassVerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

            dropPanel.Bind(
                DropPanelWithCompass.AllowCenterDockingProperty,
                new Binding("Control.ShowCompassCenter"));

            dropPanel.Bind(
                DropPanelWithCompass.AllowHorizontalDockingProperty,
                new Binding("Control.ShowCompassCenter")
                {
                    Converter = Avalonia.Data.Converters.BoolConverters.Not
                });

            dropPanel.Bind(
                DropPanelWithCompass.AllowVerticalDockingProperty,
                new Binding("Control.ShowCompassCenter")
                {
                    Converter = Avalonia.Data.Converters.BoolConverters.Not
                });

            return dropPanel;
        }
    }
}
