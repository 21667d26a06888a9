// Stand-in for MsBox.Avalonia's MessageBoxManager and its message box, written from the program's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using MsBox.Avalonia.Windows;

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static IMsBox<ButtonResult> GetMessageBoxStandard(string title, string text,
            ButtonEnum @enum = ButtonEnum.Ok, Icon icon = Icon.None)
        {
            return GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = text,
                ButtonDefinitions = @enum,
                Icon = icon
            });
        }

        public static IMsBox<ButtonResult> GetMessageBoxStandard(MessageBoxStandardParams @params)
        {
            return new MsBox<ButtonResult>(@params, StandardButtons(@params.ButtonDefinitions), ButtonResult.None);
        }

        /// <summary>A box with the caller's buttons; it answers with the pressed button's Name, null when closed otherwise.</summary>
        public static IMsBox<string> GetMessageBoxCustom(MessageBoxCustomParams @params)
        {
            var buttons = (@params.ButtonDefinitions ?? Enumerable.Empty<ButtonDefinition>())
                .Select(b => new MsBoxButton<string>(b.Name, b.Name, b.IsDefault, b.IsCancel, b.ShowAsPrimary))
                .ToList();
            return new MsBox<string>(@params, buttons, null);
        }

        private static IReadOnlyList<MsBoxButton<ButtonResult>> StandardButtons(ButtonEnum set)
        {
            MsBoxButton<ButtonResult> B(string text, ButtonResult r, bool isDefault = false, bool isCancel = false)
                => new(text, r, isDefault, isCancel, isDefault);

            return set switch
            {
                ButtonEnum.OkAbort => [B("Ok", ButtonResult.Ok, isDefault: true), B("Abort", ButtonResult.Abort, isCancel: true)],
                ButtonEnum.YesNo => [B("Yes", ButtonResult.Yes, isDefault: true), B("No", ButtonResult.No, isCancel: true)],
                ButtonEnum.YesNoCancel => [B("Yes", ButtonResult.Yes, isDefault: true), B("No", ButtonResult.No), B("Cancel", ButtonResult.Cancel, isCancel: true)],
                ButtonEnum.YesCancel => [B("Yes", ButtonResult.Yes, isDefault: true), B("Cancel", ButtonResult.Cancel, isCancel: true)],
                _ => [B("Ok", ButtonResult.Ok, isDefault: true, isCancel: true)]
            };
        }
    }

    /// <summary>A message box: every Show opens a new MsBoxWindow and completes with its answer once it closes.</summary>
    internal sealed class MsBox<T> : IMsBox<T>
    {
        private readonly AbstractMessageBoxParams _params;
        private readonly IReadOnlyList<MsBoxButton<T>> _buttons;
        private readonly T _closedResult;

        public MsBox(AbstractMessageBoxParams @params, IReadOnlyList<MsBoxButton<T>> buttons, T closedResult)
        {
            _params = @params;
            _buttons = buttons;
            _closedResult = closedResult;
        }

        public Task<T> ShowAsync()
        {
            var owner = _params.Parent ?? (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            return owner != null && owner.IsVisible ? ShowWindowDialogAsync(owner) : ShowWindowAsync();
        }

        public Task<T> ShowWindowAsync()
        {
            var (window, view) = Build();
            var done = new TaskCompletionSource<T>();
            window.Closed += (_, _) => done.TrySetResult(view.GetButtonResult());
            window.Show();
            return done.Task;
        }

        public async Task<T> ShowWindowDialogAsync(Window owner)
        {
            var (window, view) = Build();
            await window.ShowDialog(owner);
            return view.GetButtonResult();
        }

        private (MsBoxWindow, MsBoxView<T>) Build()
        {
            var p = _params;
            var view = new MsBoxView<T>(p, _buttons, _closedResult);
            var window = new MsBoxWindow
            {
                Title = p.ContentTitle ?? string.Empty,
                Content = view,
                WindowStartupLocation = p.ShowInCenter && p.WindowStartupLocation == WindowStartupLocation.Manual
                    ? WindowStartupLocation.CenterScreen
                    : p.WindowStartupLocation,
                Topmost = p.Topmost,
                CanResize = p.CanResize,
                SizeToContent = p.SizeToContent,
                SystemDecorations = p.SystemDecorations,
                Width = p.Width,
                MinWidth = p.MinWidth,
                MinHeight = p.MinHeight,
                MaxWidth = p.MaxWidth,
                MaxHeight = p.MaxHeight
            };
            window.Opened += (_, _) => view.Focus();
            if (p.WindowIcon != null)
                window.Icon = p.WindowIcon;
            return (window, view);
        }
    }
}
