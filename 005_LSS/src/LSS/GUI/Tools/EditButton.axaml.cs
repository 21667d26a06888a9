using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace LSS.GUI.Tools;

public partial class EditButton : UserControl
{
    public EditButton()
    {
        this.InitializeComponent();
    }


    /// <summary>
    /// ClickEvent is defined with the
    /// Avalonia routed event system
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> ClickEvent =
        RoutedEvent.Register
        <FenbeRa.GUIUtils.DALDARELSlider,
            RoutedEventArgs /* event args*/>("ClickEvent", /* event name*/
            /* this is how far events propagate*/
            RoutingStrategies.Bubble); 

    /// <summary>
    /// This is the registration for the standard event
    /// handling (+= etc.). The above registration
    /// of the event as a routed event easily allows to propagate
    /// this event through the graph - and that is what we
    /// need.
    /// </summary>
    public event EventHandler<RoutedEventArgs> Click
    {
        // Handlers also run for events raised directly on this control, not only for ones bubbling
        // up from inside it.
        add => this.AddHandler(ClickEvent, value
            , RoutingStrategies.Direct | RoutingStrategies.Bubble
            );
        remove => this.RemoveHandler(ClickEvent, value);
    }
    
    /// <summary>
    /// The inner button's click is re-raised from this control as its own bubbling ClickEvent, so
    /// ancestors see the edit button as the source. It is not raised while the inner button is
    /// disabled, because its IsEnabled follows this control.
    /// </summary>
    private void editButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // here we just pass our "click" along as our own event
        this.RaiseEvent(new RoutedEventArgs(ClickEvent));
    }
}
