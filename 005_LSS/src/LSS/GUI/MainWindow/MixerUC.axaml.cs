/*
 * Builds, in code, the Avalonia controls for TimelineUC: a track context menu and three grids of
 * stacked images whose visibility follows player state. Each public builder makes a XamlContext
 * from the service provider and then calls the private helpers. The context keeps a parent stack
 * that the helpers push and pop, so markup extensions and converters resolve against the object
 * being built. A grid's images must be added between BeginGrid and EndGrid to keep that stack
 * balanced.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace LSS.GUI.MainWindow
{
  public partial class TimelineUC : ChildWidget
  {
    private partial class ContextMenuFactory
    {
      /// <summary>
      /// Adds six items in two groups, each group followed by a separator. Every item sends its
      /// clicks to the root control's ContextMenu_Click, so the items differ only by their header
      /// text.
      /// </summary>
      public static object BuildTrackContextMenu(IServiceProvider serviceProvider)
      {
        XamlRuntime.XamlContext<TimelineUC> context = CreateContext(serviceProvider);
        ContextMenu menu = new ContextMenu();
        ((ISupportInitialize)menu).BeginInit();
        AddMenuItem(menu, context, "Delete Track");
        AddSeparator(menu);
        AddMenuItem(menu, context, "Insert Track Above");
        AddMenuItem(menu, context, "Insert Track Bellow");
        AddSeparator(menu);
        AddMenuItem(menu, context, "Select All");
        AddMenuItem(menu, context, "Move Up");
        AddMenuItem(menu, context, "Move Down");
        ((ISupportInitialize)menu).EndInit();
        return menu;
      }

      public static object BuildPlayPauseStopButtons(IServiceProvider serviceProvider)
      {
        XamlRuntime.XamlContext<TimelineUC> context = CreateContext(serviceProvider);
        Grid grid = BeginGrid(context);
        // No row or column is set, so all four images share one cell and their visibility bindings
        // decide which are shown. Each pause image needs two conditions, which CreateAndBinding
        // combines.
        AddImage(grid, context, "/Assets/Timeline/play_off.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsPaused"));
        AddImage(grid, context, "/Assets/Timeline/play_on.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsStoped"));
        AddImage(grid, context, "/Assets/Timeline/pause_off.png",
          () => CreateAndBinding(context, "AppContext.Player.IsPlaying", "AppContext.Player.IsNotPlayingFromHighlightTime"));
        AddImage(grid, context, "/Assets/Timeline/pause_on.png",
          () => CreateAndBinding(context, "AppContext.Player.IsPlaying", "AppContext.Player.IsPlayingFromHighlightTime"));
        return EndGrid(context, grid);
      }

      /// <summary>
      /// Same layout as the grid above: two overlapping images, each bound to one player property.
      /// </summary>
      public static object BuildPlayPauseButtonGrid(IServiceProvider serviceProvider)
      {
        XamlRuntime.XamlContext<TimelineUC> context = CreateContext(serviceProvider);
        Grid grid = BeginGrid(context);
        AddImage(grid, context, "/Assets/Timeline/play_pause_off.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsPlayingFromHighlightTime"));
        AddImage(grid, context, "/Assets/Timeline/play_pause_on.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsNotPlayingFromHighlightTime"));
        return EndGrid(context, grid);
      }

      /// <summary>
      /// Stop button images are bound to the IsStoped and IsNotStoped properties.
      /// </summary>
      public static object BuildStopButtonGrid(IServiceProvider serviceProvider)
      {
        XamlRuntime.XamlContext<TimelineUC> context = CreateContext(serviceProvider);
        Grid grid = BeginGrid(context);
        AddImage(grid, context, "/Assets/Timeline/stop_button_off.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsStoped"));
        AddImage(grid, context, "/Assets/Timeline/stop_button_on.png",
          () => CreatePlayerBinding(context, "AppContext.Player.IsNotStoped"));
        return EndGrid(context, grid);
      }

      private static void AddMenuItem(ContextMenu menu, XamlRuntime.XamlContext<TimelineUC> context, string header)
      {
        MenuItem menuItem = new MenuItem();
        ((ISupportInitialize)menuItem).BeginInit();
        menu.Items.Add(menuItem);
        menuItem.Header = header;
        // Handles the direct and bubbling phases. The final false means clicks already marked
        // handled never reach ContextMenu_Click.
        menuItem.AddHandler(MenuItem.ClickEvent,
          new EventHandler<RoutedEventArgs>(context.Root2.ContextMenu_Click),
          RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        ((ISupportInitialize)menuItem).EndInit();
      }

      private static void AddSeparator(ContextMenu menu)
      {
        Separator separator = new Separator();
        ((ISupportInitialize)separator).BeginInit();
        menu.Items.Add(separator);
        ((ISupportInitialize)separator).EndInit();
      }

      private static Grid BeginGrid(XamlRuntime.XamlContext<TimelineUC> context)
      {
        Grid grid = new Grid();
        // Records the grid on the context before any child is created, so resolution done through
        // the context sees it as the current root.
        context.IntermediateRoot = grid;
        ((ISupportInitialize)grid).BeginInit();
        // Balanced by the PopParent in EndGrid. A builder that skips EndGrid leaves the grid on
        // the parent stack.
        context.PushParent(grid);
        return grid;
      }

      private static object EndGrid(XamlRuntime.XamlContext<TimelineUC> context, Grid grid)
      {
        context.PopParent();
        ((ISupportInitialize)grid).EndInit();
        return grid;
      }

      private static void AddImage(Grid grid, XamlRuntime.XamlContext<TimelineUC> context, string source, Func<IBinding> createIsVisibleBinding)
      {
        Image image = new Image();
        ((ISupportInitialize)image).BeginInit();
        grid.Children.Add(image);
        context.PushParent(image);
        // The binding is created through the delegate only now, while the image is the pushed
        // parent, so the extensions inside it resolve with the image as their parent.
        image.Bind(Visual.IsVisibleProperty, createIsVisibleBinding());
        // The converter receives the context so it can resolve the path as an asset. It uses the
        // invariant culture, so the result does not depend on the user's locale.
        image.Source = (IImage)new BitmapTypeConverter().ConvertFrom(context, CultureInfo.InvariantCulture, source);
        RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.MediumQuality);
        context.PopParent();
        ((ISupportInitialize)image).EndInit();
      }

      private static IBinding CreatePlayerBinding(XamlRuntime.XamlContext<TimelineUC> context, string path)
      {
        ReflectionBindingExtension bindingExtension = new ReflectionBindingExtension();
        // Paths start from the element named selfUC, so "AppContext.Player.IsPaused" is read as
        // selfUC.AppContext.Player.IsPaused.
        bindingExtension.ElementName = "selfUC";
        bindingExtension.Path = path;
        // Sets the target property only for the ProvideValue call and clears it afterwards, so the
        // next call does not see an old target.
        context.targetPropertyValue = Visual.IsVisibleProperty;
        Binding binding = bindingExtension.ProvideValue(context);
        context.targetPropertyValue = null;
        return binding;
      }

      private static IBinding CreateAndBinding(XamlRuntime.XamlContext<TimelineUC> context, string firstPath, string secondPath)
      {
        MultiBinding multiBinding = new MultiBinding();
        context.PushParent(multiBinding);
        // Looks up the BoolAnd resource with the multibinding as the current parent. The cast
        // throws if that resource is not an IMultiValueConverter.
        multiBinding.Converter = (IMultiValueConverter)new StaticResourceExtension("BoolAnd").ProvideValue(context);
        multiBinding.Mode = BindingMode.OneWay;
        // Both parts use the same selfUC binding, so the pause image shows only when the converter
        // reports both player properties true.
        multiBinding.Bindings.Add(CreatePlayerBinding(context, firstPath));
        multiBinding.Bindings.Add(CreatePlayerBinding(context, secondPath));
        context.PopParent();
        return multiBinding;
      }
    }
  }
}
