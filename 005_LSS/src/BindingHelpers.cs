using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Media;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;
using NP.Ava.Visuals.Controls;

/// <summary>
/// The property settings of the hand-built templates and views: each one sets one property of a
/// control, binding it when the value is a binding (a template binding too) and otherwise setting
/// the value (a resource, a brush, a geometry) at the given priority.
/// </summary>
public static class BindingHelpers
{
    private static void Apply(AvaloniaObject target, AvaloniaProperty property, BindingPriority priority, object? value)
    {
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value, priority);
    }

    public static void SetPanelBackground(Panel panel, BindingPriority priority, object? value) => Apply(panel, Panel.BackgroundProperty, priority, value);

    // A colour resource paints as its brush, as markup converts it.
    public static void ApplyPanelBackground(Panel panel, object? value) => Apply(panel, Panel.BackgroundProperty, BindingPriority.LocalValue, value is Color color ? new SolidColorBrush(color) : value);

    public static void SetPresenterContent(ContentPresenter presenter, BindingPriority priority, object? value) => Apply(presenter, ContentPresenter.ContentProperty, priority, value);

    public static void SetPresenterContentBinding(ContentPresenter presenter, BindingPriority priority, object? value) => Apply(presenter, ContentPresenter.ContentProperty, priority, value);

    public static void SetContentControlContentBinding(ContentControl control, BindingPriority priority, object? value) => Apply(control, ContentControl.ContentProperty, priority, value);

    public static void BindContent(ContentControl control, IBinding binding) => control.Bind(ContentControl.ContentProperty, binding);

    public static void BindSelectedItem(SelectingItemsControl control, IBinding binding) => control.Bind(SelectingItemsControl.SelectedItemProperty, binding);

    public static void ApplyPathData(Path path, BindingPriority priority, object? value) => Apply(path, Path.DataProperty, priority, value);

    public static void ApplyShapeFill(Shape shape, object? value) => Apply(shape, Shape.FillProperty, BindingPriority.LocalValue, value);

    public static void ApplySolidColorBrushColor(SolidColorBrush brush, object? value) => Apply(brush, SolidColorBrush.ColorProperty, BindingPriority.LocalValue, value);

    public static void ApplyColor(SolidColorBrush brush, object? value) => ApplySolidColorBrushColor(brush, value);

    public static void ApplyControlTemplate(TemplatedControl control, BindingPriority priority, object? value) => Apply(control, TemplatedControl.TemplateProperty, priority, value);

    public static void ApplyIconData(Control control, BindingPriority priority, object? value) => Apply(control, AttachedProperties.IconDataProperty, priority, value);

    public static void SetPrimaryIconData(Control control, BindingPriority priority, object? value) => Apply(control, AttachedProperties.PrimaryIconDataProperty, priority, value);

    public static void SetAlternateIconData(Control control, BindingPriority priority, object? value) => Apply(control, AttachedProperties.AlternateIconDataProperty, priority, value);

    public static void SetOverlayContent(Control control, BindingPriority priority, object? value) => Apply(control, OverlayWindowBehavior.ContentProperty, priority, value);

    public static void SetPopupPlacementTarget(Popup popup, BindingPriority priority, Control target) => popup.SetValue(Popup.PlacementTargetProperty, target, priority);

    public static void ApplyTheDockManager(AvaloniaObject target, object? value) => Apply(target, DockAttachedProperties.TheDockManagerProperty, BindingPriority.LocalValue, value);
}
