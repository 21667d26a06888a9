/*
 * Builds, in code, the header content for a stack dock group: a horizontal panel holding a dock-id
 * label, a lock toggle, an anchor icon, a locked indicator and a help button. Values set directly
 * use template priority. Most other values come from bindings that walk up the visual tree to the
 * enclosing dock group, so the header follows that group's id, lock state and editable state.
 * Resources and bindings are all resolved through the service provider passed in.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using NP.Ava.Visuals.Behaviors;
using NP.Ava.Visuals.Controls;

public sealed partial class DockTemplateBuilders
{
    private sealed partial class HeaderTemplateBuilder
    {
        /// <summary>
        /// The provider a supplies the context for every resource lookup and binding below, so it
        /// must carry the resources named here.
        /// </summary>
        public static object BuildHeader(IServiceProvider a)
        {
            // These helpers wrap the markup extensions so that static resources and reflection
            // bindings resolve against the same provider.
            object FindResource(string key) => new StaticResourceExtension(key).ProvideValue(a);
            Binding CreateBinding(string path) => new ReflectionBindingExtension(path).ProvideValue(a);

            var panel = new StackPanel();
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            // Names pointer-pressed as the event that HandleEventBehavior handles for this panel.
            panel.SetValue(HandleEventBehavior.TheEventProperty, InputElement.PointerPressedEvent, BindingPriority.Template);

            var dockIdText = new TextBlock();
            panel.Children.Add(dockIdText);
            // StringFormat wraps the group's DockId, so an id of 7 shows as "DockId:7". The next
            // binding keeps the label visible only while the group is in its editable state.
            var dockIdBinding = new ReflectionBindingExtension("$parent[local:IDockGroup].DockId")
            {
                StringFormat = "DockId:{0}"
            }.ProvideValue(a);
            dockIdText.Bind(TextBlock.TextProperty, dockIdBinding);
            dockIdText.Bind(Visual.IsVisibleProperty, CreateBinding("$parent[local:IDockGroup].(local:DockAttachedProperties.IsInDockEditableState)"));
            dockIdText.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 5, 0), BindingPriority.Template);

            var lockToggle = new ToggleButton();
            panel.Children.Add(lockToggle);
            lockToggle.Classes.Add("HeaderIconButton");
            lockToggle.Classes.Add("IconButton");
            lockToggle.Classes.Add("IconToggleButton");
            lockToggle.Classes.Add("AlternateIconToggleButton");
            // LockOpen is set as the primary icon data and LockClosed as the alternate icon data.
            BindingHelpers.SetPrimaryIconData(lockToggle, BindingPriority.Template, FindResource("LockOpen"));
            BindingHelpers.SetAlternateIconData(lockToggle, BindingPriority.Template, FindResource("LockClosed"));
            lockToggle.SetValue(ToolTip.TipProperty, "Lock/Unlock", BindingPriority.Template);
            lockToggle.Bind(Visual.IsVisibleProperty, CreateBinding("$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)"));
            lockToggle.SetValue(AttachedProperties.IconMarginProperty, new Thickness(1.5, 1.5, 1.5, 1.5), BindingPriority.Template);
            lockToggle.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 5, 0), BindingPriority.Template);
            // The binding is two-way, so clicking the toggle writes IsGroupLocked back to the
            // group, and changes on the group update the toggle.
            var isLockedBinding = new ReflectionBindingExtension("$parent[np:StackDockGroup].IsGroupLocked")
            {
                Mode = BindingMode.TwoWay
            }.ProvideValue(a);
            lockToggle.Bind(ToggleButton.IsCheckedProperty, isLockedBinding);

            var anchorIcon = new TemplatedControl();
            panel.Children.Add(anchorIcon);
            BindingHelpers.ApplyControlTemplate(anchorIcon, BindingPriority.Template, FindResource("AncorIconTemplate"));

            var lockedIndicator = new Grid();
            panel.Children.Add(lockedIndicator);
            lockedIndicator.SetValue(Panel.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(16777215u), BindingPriority.Template);
            lockedIndicator.SetValue(ToolTip.TipProperty, "Locked", BindingPriority.Template);

            var lockedIcon = new Path();
            lockedIndicator.Children.Add(lockedIcon);
            BindingHelpers.ApplyPathData(lockedIcon, BindingPriority.Template, FindResource("LockClosed"));
            lockedIcon.Classes.Add("DockIndicatorIcon");
            // The closed-lock icon is visible only when both inputs are true: the group is locked
            // and, through the Not converter, is not in its editable state. For example, a locked
            // group in editable state gives true and false, so the icon is hidden and the lock
            // toggle is shown instead.
            var lockedVisibility = new MultiBinding
            {
                Converter = NP.Ava.Visuals.Converters.BoolConverters.And
            };
            lockedVisibility.Bindings.Add(CreateBinding("$parent[np:StackDockGroup].IsGroupLocked"));
            var notEditable = new ReflectionBindingExtension("$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)")
            {
                Converter = NP.Ava.Visuals.Converters.BoolConverters.Not
            }.ProvideValue(a);
            lockedVisibility.Bindings.Add(notEditable);
            lockedIcon.Bind(Visual.IsVisibleProperty, lockedVisibility);

            var helpButton = new Button();
            panel.Children.Add(helpButton);
            // When the provider has a name scope, the button is registered there under the same
            // name, so it can be found by that name.
            helpButton.Name = "StackGroupCustomButton";
            (a.GetService(typeof(INameScope)) as INameScope)?.Register("StackGroupCustomButton", helpButton);
            helpButton.SetValue(ToolTip.TipProperty, "Help", BindingPriority.Template);
            helpButton.Classes.Add("HelpButton");

            return panel;
        }
    }
}
