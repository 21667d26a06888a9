// Stand-in for the Avalonia WebView control (AvaloniaWebView.WebView, AvaloniaWebViewBuilder), written from
// the program's callers. No browser engine is here: the control keeps the address it is given and shows it,
// and every navigation ends unsuccessful, so that callers fall back to opening the address elsewhere.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WebViewCore.Events;

namespace AvaloniaWebView
{
    public static class AvaloniaWebViewBuilder
    {
        /// <summary>Sets up the browser engine before any WebView is made; there is none to set up.</summary>
        public static void Initialize(Action configure)
        {
            configure?.Invoke();
        }
    }

    public class WebView : ContentControl
    {
        public static readonly StyledProperty<Uri> UrlProperty =
            AvaloniaProperty.Register<WebView, Uri>(nameof(Url));

        private readonly TextBlock _address = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        public WebView()
        {
            Content = _address;
        }

        public event EventHandler<WebViewUrlLoadingEventArgs> NavigationStarting;

        public event EventHandler<WebViewUrlLoadedEventArgs> NavigationCompleted;

        /// <summary>The address shown; setting it starts a navigation.</summary>
        public Uri Url
        {
            get => GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(ContentControl);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property != UrlProperty)
                return;
            var url = change.GetNewValue<Uri>();
            _address.Text = url?.ToString() ?? string.Empty;
            if (url == null)
                return;
            NavigationStarting?.Invoke(this, new WebViewUrlLoadingEventArgs());
            // Completion is reported after the setter returns, as a browser reports it later.
            Dispatcher.UIThread.Post(() => NavigationCompleted?.Invoke(this,
                new WebViewUrlLoadedEventArgs(isSuccess: false, rawArgs: "no browser engine is available to show " + url)));
        }
    }
}

namespace WebViewCore.Events
{
    public class WebViewUrlLoadingEventArgs : EventArgs
    {
    }

    public class WebViewUrlLoadedEventArgs : EventArgs
    {
        public WebViewUrlLoadedEventArgs(bool isSuccess, object rawArgs)
        {
            IsSuccess = isSuccess;
            RawArgs = rawArgs;
        }

        public bool IsSuccess { get; }

        /// <summary>What the engine said about the navigation.</summary>
        public object RawArgs { get; }
    }
}

namespace Avalonia.WebView.Desktop
{
    public static class AppBuilderExtensions
    {
        /// <summary>Registers the desktop browser engine; there is none, so the builder is returned as it is.</summary>
        public static AppBuilder UseDesktopWebView(this AppBuilder builder, bool isWslDevelop = false) => builder;
    }
}
