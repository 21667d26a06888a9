/*
 * Loads the class's XAML styles when constructed and builds, in code, the visual trees for a dock
 * compass template. BuildDockLayout returns a 3x3 star grid with a centered hull path and five
 * DockSideControl targets at the center, left, top, right and bottom, each tagged with a DockKind.
 * Template bindings to the templated control tie the hull's fill and each target's visibility to
 * its properties. BuildBackgroundGrid returns an empty grid that only mirrors the templated
 * control's Background.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using NP.Ava.UniDock;

namespace LSS.GUI
{
    public partial class DockStyles : Styles
    {
    	/// <summary>
    	/// Loading the XAML here means the style set is complete as soon as the object exists.
    	/// </summary>
    	public DockStyles()
    	{
    		InitializeComponent();
    	}

    	/// <summary>
    	/// AvaloniaXamlLoader.Load fills this Styles instance from its paired XAML.
    	/// </summary>
    	private void InitializeComponent()
    	{
    	    global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    	}

    	private static class DockLayoutBuilder
    	{
    	    public static object BuildDockLayout(IServiceProvider serviceProvider)
    	    {
    	        // nameScope is null when no provider or scope is available, and the Register call
    	        // below is then skipped through the null-conditional.
    	        var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

    	        var grid = new Grid();
    	        // Each element is built inside BeginInit/EndInit, so its properties are set as one
    	        // initialization batch.
    	        grid.BeginInit();
    	        // Three equal star rows and columns make index 1 the middle cell and indexes 0 and
    	        // 2 the outer edges.
    	        grid.RowDefinitions = new RowDefinitions("*,*,*");
    	        grid.ColumnDefinitions = new ColumnDefinitions("*,*,*");

    	        var hull = new Avalonia.Controls.Shapes.Path();
    	        hull.BeginInit();
    	        grid.Children.Add(hull);
    	        // The path data comes from the DockPaneEmpty resource. The cast with as yields
    	        // null when that resource is not a Geometry.
    	        var hullData = new StaticResourceExtension("DockPaneEmpty").ProvideValue(serviceProvider);
    	        // BindingPriority.Template ranks these values as template-set, so local values on
    	        // the element can override them.
    	        hull.SetValue(Avalonia.Controls.Shapes.Path.DataProperty, hullData as Geometry, BindingPriority.Template);
    	        hull.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
    	        hull.SetValue(Shape.StretchProperty, Stretch.Fill, BindingPriority.Template);
    	        // Spanning all three rows and columns centers the hull on the whole grid. The
    	        // fixed 120x120 size, together with Stretch.Fill, scales the geometry into that
    	        // box.
    	        hull.SetValue(Grid.RowSpanProperty, 3, BindingPriority.Template);
    	        hull.SetValue(Grid.ColumnSpanProperty, 3, BindingPriority.Template);
    	        hull.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
    	        hull.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
    	        hull.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.ShowHullProperty));
    	        hull.SetValue(Layoutable.WidthProperty, 120d, BindingPriority.Template);
    	        hull.SetValue(Layoutable.HeightProperty, 120d, BindingPriority.Template);
    	        hull.EndInit();

    	        var center = new DockSideControl();
    	        center.BeginInit();
    	        grid.Children.Add(center);
    	        // Only the center target gets a name, and it is registered so lookups for
    	        // "CenterControl" in the template scope can find it.
    	        center.Name = "CenterControl";
    	        nameScope?.Register("CenterControl", center);
    	        center.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
    	        center.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
    	        // Each target stores its DockKind as a nullable value on the DockSide attached
    	        // property.
    	        center.SetValue(DockAttachedProperties.DockSideProperty, (DockKind?)DockKind.Tabs, BindingPriority.Template);
    	        center.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.AllowCenterDockingProperty));
    	        center.EndInit();

    	        var left = new DockSideControl();
    	        left.BeginInit();
    	        grid.Children.Add(left);
    	        // No column is set, so the left target sits in column 0 of row 1.
    	        left.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
    	        left.SetValue(DockAttachedProperties.DockSideProperty, (DockKind?)DockKind.DockLeft, BindingPriority.Template);
    	        // The left and right targets both bind to AllowHorizontalDocking, so they show and
    	        // hide together. The top and bottom targets do the same with AllowVerticalDocking.
    	        left.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.AllowHorizontalDockingProperty));
    	        // Edge alignment pushes each side target against the outer border of its cell.
    	        left.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
    	        left.EndInit();

    	        var top = new DockSideControl();
    	        top.BeginInit();
    	        grid.Children.Add(top);
    	        // No row is set, so the top target sits in row 0 of column 1.
    	        top.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
    	        top.SetValue(DockAttachedProperties.DockSideProperty, (DockKind?)DockKind.DockTop, BindingPriority.Template);
    	        top.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.AllowVerticalDockingProperty));
    	        top.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
    	        top.EndInit();

    	        var right = new DockSideControl();
    	        right.BeginInit();
    	        grid.Children.Add(right);
    	        right.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
    	        right.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);
    	        right.SetValue(DockAttachedProperties.DockSideProperty, (DockKind?)DockKind.DockRight, BindingPriority.Template);
    	        right.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.AllowHorizontalDockingProperty));
    	        right.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
    	        right.EndInit();

    	        var bottom = new DockSideControl();
    	        bottom.BeginInit();
    	        grid.Children.Add(bottom);
    	        bottom.SetValue(Grid.RowProperty, 2, BindingPriority.Template);
    	        bottom.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
    	        bottom.SetValue(DockAttachedProperties.DockSideProperty, (DockKind?)DockKind.DockBottom, BindingPriority.Template);
    	        bottom.Bind(Visual.IsVisibleProperty, new TemplateBinding(DockCompass.AllowVerticalDockingProperty));
    	        bottom.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom, BindingPriority.Template);
    	        bottom.EndInit();

    	        // The grid ends its initialization only after all its children have ended theirs.
    	        grid.EndInit();
    	        return grid;
    	    }

    	    public static object BuildBackgroundGrid(IServiceProvider serviceProvider)
    	    {
    	        var grid = new Grid();
    	        grid.BeginInit();
    	        // The grid's Background follows the templated control's Background through a
    	        // template binding.
    	        grid.Bind(Panel.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
    	        grid.EndInit();
    	        return grid;
    	    }
    	}
    }
}
