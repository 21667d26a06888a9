/*
 * Shows workspace import warnings in a modal window: a header, a headline, a summary and optional
 * details that can be expanded. The four-string constructor fills the text blocks, turning null
 * into empty, and starts with details hidden. Toggling flips one flag under a LockManager write
 * lock and calls UpdateDetailsUi, which derives visibility, the button label, resizability and
 * size limits from that flag. ShowDialogWithGuard creates a Win32ModalDialogSyncGuard on Windows
 * before showing the dialog.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using DynamicData;
using LSS;
using FenbeRa.SystemUtils;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia;
using Avalonia.Layout;
using Avalonia.Styling;

namespace LSS.GUI.Tools;

public partial class ImportWarningsDialog : Window
{
    private const string DefaultHeaderText = "Workspace import warnings";

    private bool isDetailsVisible;

    private Win32ModalDialogSyncGuard modalDialogSyncGuard;

    public ImportWarningsDialog()
    {
        ShowInTaskbar = false;
        InitializeComponent();

        headerTextblock.Text = DefaultHeaderText;

        summaryTextBlock.Text = "";
        detailsTextBox.Text = "";
    }

    public ImportWarningsDialog(string windowTitle, string headlineTitle, string summaryMessage,
        string detailsMessage)
    {
        ShowInTaskbar = false;
        InitializeComponent();

        Title = windowTitle ?? "";
        headerTextblock.Text = windowTitle ?? "";
        titleTextBlock.Text = headlineTitle ?? "";
        summaryTextBlock.Text = summaryMessage ?? "";
        detailsTextBox.Text = detailsMessage ?? "";

        // Reads the text back after null coalescing, so null or whitespace-only details hide the
        // toggle and the details can never be opened.
        var hasDetails = !string.IsNullOrWhiteSpace(detailsTextBox.Text);
        toggleDetailsButton.IsVisible = hasDetails;
        // Hidden here; from then on UpdateDetailsUi ties it to the expanded state.
        copyDetailsButton.IsVisible = false;

        isDetailsVisible = false;
        UpdateDetailsUi();
    }

    public void ShowDialogWithGuard(Window ownerWindow)
    {
        // The field keeps the guard referenced; on other platforms it stays null.
        if (OperatingSystem.IsWindows())
            modalDialogSyncGuard = new Win32ModalDialogSyncGuard(this, ownerWindow);

        // The returned task is not awaited, so this method returns while the dialog is still open.
        ShowDialog(ownerWindow);
    }

    private void toggleDetailsButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            isDetailsVisible = !isDetailsVisible;
            UpdateDetailsUi();
        }
    }

    /// <summary>
    /// Returns quietly if no top level or clipboard is found; any failure while copying is
    /// swallowed.
    /// </summary>
    private async void copyDetailsButton_OnClick(object? sender, RoutedEventArgs args)
    {
        try
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard == null)
                return;

            await clipboard.SetTextAsync(detailsTextBox.Text ?? "");
        }
        catch
        {
            // No-op by design.
        }
    }

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    /// <summary>
    /// Collapsed, the width is fixed at 720 and the height is 200 to 260 without resizing;
    /// expanded, the window resizes within 720–1200 by 420–900.
    /// </summary>
    private void UpdateDetailsUi()
    {
        detailsBorder.IsVisible = isDetailsVisible;
        copyDetailsButton.IsVisible = isDetailsVisible;

        toggleDetailsTextBlock.Text = isDetailsVisible ? "▼ Hide details" : "▶ Show details";
        CanResize = isDetailsVisible;
        if (isDetailsVisible)
        {
            MinWidth = 720;
            MinHeight = 420;
            MaxWidth = 1200;
            MaxHeight = 900;
        }
        else
        {
            MinWidth = 720;
            MinHeight = 200;
            MaxWidth = 720;
            MaxHeight = 260;
        }
    }
}
