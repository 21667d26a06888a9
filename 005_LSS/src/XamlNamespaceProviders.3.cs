/*
 * Builds a horizontal header row for a dock group. It holds a dock id label, a lock toggle, an
 * anchor icon, a locked indicator and a help button. The row is assembled against the service
 * context returned by LoadMacOsDockStyles. Each control is added to its parent's Children and then
 * pushed onto the context's parent stack. Every push has a matching PopParent, so the stack is
 * balanced again when the method returns. Each markup extension is resolved with
 * context.CurrentProperty set to its target property, and the property is cleared right after.
 * Each control's BeginInit/EndInit pair brackets all of its property setup.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using NP.Ava.Visuals.Behaviors;
using NP.Ava.Visuals.Controls;
using NP.Ava.Visuals.Converters;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        /// <summary>
        /// Returns the finished root StackPanel. Resource lookups and reflection bindings are
        /// resolved through the context, and the help button's name is registered in the context's
        /// name scope.
        /// </summary>
        public static object Build(IServiceProvider serviceProvider)
        {
            XamlParentStackHost.XamlServiceContext<Styles> context = LoadMacOsDockStyles(serviceProvider);
            // The root is stored on the context as its intermediate root value and read back from
            // there, so the context and the returned object are the same instance.
            context.IntermediateRootValue = new StackPanel();
            object root = context.IntermediateRootValue;
            ((ISupportInitialize)root).BeginInit();

            StackPanel header = (StackPanel)root;
            // The header is the outermost parent. It is pushed here and popped only at the end of
            // the method, after all five children have been built.
            context.PushParent(header);
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            // Attaches the PointerPressed routed event to HandleEventBehavior.TheEventProperty on
            // the header itself.
            header.SetValue(HandleEventBehavior.TheEventProperty, (RoutedEvent)InputElement.PointerPressedEvent, BindingPriority.Template);

            // Dock id text
            TextBlock dockIdText = new TextBlock();
            ((ISupportInitialize)dockIdText).BeginInit();
            header.Children.Add(dockIdText);
            // Each child is pushed only after it is added to its parent's Children, so the parent
            // stack mirrors the visual tree while that child's extensions resolve.
            context.PushParent(dockIdText);

            ReflectionBindingExtension dockIdBinding = new ReflectionBindingExtension();
            // Resolves to the nearest ancestor of type IDockGroup. With StringFormat, a DockId of
            // 3 is shown as "DockId:3".
            dockIdBinding.Path = "$parent[local:IDockGroup].DockId";
            dockIdBinding.StringFormat = "DockId:{0}";
            // CurrentProperty is set just before ProvideValue and reset to null just after, so the
            // next extension never sees a stale target property.
            context.CurrentProperty = TextBlock.TextProperty;
            Binding dockIdValue = dockIdBinding.ProvideValue(context);
            context.CurrentProperty = null;
            dockIdText.Bind(TextBlock.TextProperty, dockIdValue, null);

            ReflectionBindingExtension dockIdVisibleBinding = new ReflectionBindingExtension();
            // The dock id label is shown only while the ancestor's attached IsInDockEditableState
            // is true.
            dockIdVisibleBinding.Path = "$parent[local:IDockGroup].(local:DockAttachedProperties.IsInDockEditableState)";
            context.CurrentProperty = Visual.IsVisibleProperty;
            Binding dockIdVisibleValue = dockIdVisibleBinding.ProvideValue(context);
            context.CurrentProperty = null;
            dockIdText.Bind(Visual.IsVisibleProperty, dockIdVisibleValue, null);

            dockIdText.SetValue(Layoutable.MarginProperty, new Thickness(5.0, 0.0, 5.0, 0.0), BindingPriority.Template);
            context.PopParent();
            ((ISupportInitialize)dockIdText).EndInit();

            // Lock/unlock toggle
            ToggleButton lockToggle = new ToggleButton();
            ((ISupportInitialize)lockToggle).BeginInit();
            header.Children.Add(lockToggle);
            context.PushParent(lockToggle);
            lockToggle.Classes.Add("HeaderIconButton");
            lockToggle.Classes.Add("IconButton");
            lockToggle.Classes.Add("IconToggleButton");
            lockToggle.Classes.Add("AlternateIconToggleButton");

            // The toggle gets two icons: "LockOpen" as the primary icon and "LockClosed" as the
            // alternate.
            StaticResourceExtension lockOpenResource = new StaticResourceExtension((object)"LockOpen");
            context.CurrentProperty = AttachedProperties.PrimaryIconDataProperty;
            object lockOpenIcon = lockOpenResource.ProvideValue(context);
            context.CurrentProperty = null;
            lockToggle.SetValue(AttachedProperties.PrimaryIconDataProperty, lockOpenIcon, BindingPriority.Template);

            StaticResourceExtension lockClosedResource = new StaticResourceExtension((object)"LockClosed");
            context.CurrentProperty = AttachedProperties.AlternateIconDataProperty;
            object lockClosedIcon = lockClosedResource.ProvideValue(context);
            context.CurrentProperty = null;
            lockToggle.SetValue(AttachedProperties.AlternateIconDataProperty, lockClosedIcon, BindingPriority.Template);

            lockToggle.SetValue(ToolTip.TipProperty, (object)"Lock/Unlock", BindingPriority.Template);

            // This binding and the ones below look up the nearest StackDockGroup with the np
            // prefix. The dock id label instead used IDockGroup with the local prefix.
            ReflectionBindingExtension lockVisibleBinding = new ReflectionBindingExtension("$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)");
            context.CurrentProperty = Visual.IsVisibleProperty;
            Binding lockVisibleValue = lockVisibleBinding.ProvideValue(context);
            context.CurrentProperty = null;
            lockToggle.Bind(Visual.IsVisibleProperty, lockVisibleValue, null);

            lockToggle.SetValue(AttachedProperties.IconMarginProperty, new Thickness(1.5, 1.5, 1.5, 1.5), BindingPriority.Template);
            lockToggle.SetValue(Layoutable.MarginProperty, new Thickness(5.0, 0.0, 5.0, 0.0), BindingPriority.Template);

            // TwoWay, so clicking the toggle writes IsGroupLocked back to the StackDockGroup, and
            // external changes to the lock update the toggle's check state.
            ReflectionBindingExtension lockedBinding = new ReflectionBindingExtension("$parent[np:StackDockGroup].IsGroupLocked");
            lockedBinding.Mode = BindingMode.TwoWay;
            context.CurrentProperty = ToggleButton.IsCheckedProperty;
            Binding lockedValue = lockedBinding.ProvideValue(context);
            context.CurrentProperty = null;
            lockToggle.Bind(ToggleButton.IsCheckedProperty, lockedValue, null);
            context.PopParent();
            ((ISupportInitialize)lockToggle).EndInit();

            // Anchor icon
            TemplatedControl anchorIcon = new TemplatedControl();
            ((ISupportInitialize)anchorIcon).BeginInit();
            header.Children.Add(anchorIcon);
            context.PushParent(anchorIcon);
            // The control has no content of its own. It draws only the template fetched from the
            // resource keyed "AncorIconTemplate".
            StaticResourceExtension anchorTemplateResource = new StaticResourceExtension((object)"AncorIconTemplate");
            context.CurrentProperty = TemplatedControl.TemplateProperty;
            object anchorTemplate = anchorTemplateResource.ProvideValue(context);
            context.CurrentProperty = null;
            anchorIcon.SetValue(TemplatedControl.TemplateProperty, anchorTemplate, BindingPriority.Template);
            context.PopParent();
            ((ISupportInitialize)anchorIcon).EndInit();

            // Locked indicator
            Grid lockedIndicator = new Grid();
            ((ISupportInitialize)lockedIndicator).BeginInit();
            header.Children.Add(lockedIndicator);
            context.PushParent(lockedIndicator);
            lockedIndicator.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(16777215u), BindingPriority.Template);
            lockedIndicator.SetValue(ToolTip.TipProperty, (object)"Locked", BindingPriority.Template);

            Path lockedPath = new Path();
            ((ISupportInitialize)lockedPath).BeginInit();
            lockedIndicator.Children.Add(lockedPath);
            context.PushParent(lockedPath);

            StaticResourceExtension lockedPathResource = new StaticResourceExtension((object)"LockClosed");
            context.CurrentProperty = Path.DataProperty;
            object lockedPathData = lockedPathResource.ProvideValue(context);
            context.CurrentProperty = null;
            lockedPath.SetValue(Path.DataProperty, lockedPathData, BindingPriority.Template);
            lockedPath.Classes.Add("DockIndicatorIcon");

            // The icon is visible only when the group is locked and the dock is not in editable
            // state. For example, locked=true and editable=false gives true AND NOT false =
            // visible, while editable=true hides it. The lock toggle shows only in editable state,
            // so at most one of the toggle and this indicator is visible at a time.
            MultiBinding lockedVisibleBinding = new MultiBinding();
            // The MultiBinding itself is pushed as a parent, so the two inner reflection bindings
            // resolve with it as their owner. Their target is the Bindings property returned by
            // BindingPropertyCache.
            context.PushParent(lockedVisibleBinding);
            lockedVisibleBinding.Converter = BoolConverters.And;

            ReflectionBindingExtension groupLockedBinding = new ReflectionBindingExtension();
            groupLockedBinding.Path = "$parent[np:StackDockGroup].IsGroupLocked";
            context.CurrentProperty = BindingPropertyCache.GetBindingsProperty();
            Binding groupLockedValue = groupLockedBinding.ProvideValue(context);
            context.CurrentProperty = null;
            lockedVisibleBinding.Bindings.Add(groupLockedValue);

            ReflectionBindingExtension notEditableBinding = new ReflectionBindingExtension();
            notEditableBinding.Path = "$parent[np:StackDockGroup].(np:DockAttachedProperties.IsInDockEditableState)";
            // BoolConverters.Not inverts the editable flag before it reaches the And converter.
            notEditableBinding.Converter = BoolConverters.Not;
            context.CurrentProperty = BindingPropertyCache.GetBindingsProperty();
            Binding notEditableValue = notEditableBinding.ProvideValue(context);
            context.CurrentProperty = null;
            lockedVisibleBinding.Bindings.Add(notEditableValue);
            context.PopParent();

            // The MultiBinding is popped first and then bound, so it is applied to the path only
            // once both inner bindings have been added.
            lockedPath.Bind(Visual.IsVisibleProperty, lockedVisibleBinding, null);
            context.PopParent();
            ((ISupportInitialize)lockedPath).EndInit();
            // Pops the Grid that was pushed for the locked indicator.
            context.PopParent();
            ((ISupportInitialize)lockedIndicator).EndInit();

            // Help button
            Button helpButton = new Button();
            ((ISupportInitialize)helpButton).BeginInit();
            header.Children.Add(helpButton);
            // The name is registered in the context's NameScope, so a name lookup for
            // "StackGroupCustomButton" finds this button.
            helpButton.Name = "StackGroupCustomButton";
            context.NameScope.Register("StackGroupCustomButton", helpButton);
            // The help button is never pushed onto the parent stack. It resolves no markup
            // extensions and only sets literal values.
            helpButton.SetValue(ToolTip.TipProperty, (object)"Help", BindingPriority.Template);
            helpButton.Classes.Add("HelpButton");
            ((ISupportInitialize)helpButton).EndInit();

            // Pops the header pushed at the start, returning the parent stack to the depth it had
            // before Build.
            context.PopParent();
            ((ISupportInitialize)root).EndInit();
            // The root is returned only after its EndInit, so callers receive a fully initialized
            // panel.
            return root;
        }
    }
}
