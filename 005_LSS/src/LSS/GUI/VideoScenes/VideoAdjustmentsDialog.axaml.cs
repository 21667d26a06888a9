/*
 * Hosts a video colour-adjustment window whose edits are tracked in WindowContext and, on close,
 * reverted and handed to Saved subscribers as one combined command. OK and Cancel set a flag and
 * close. Closing any other way with pending changes asks Yes/No/Cancel: Yes acts like OK, No acts
 * like Cancel, and Cancel keeps the window open. Whichever flag is set by then decides in OnClosed
 * whether Saved fires.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using NP.Ava.UniDock;
using System;
using FenbeRa.SystemUtils;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Base;
using MsBox.Avalonia;
using System.Threading.Tasks;

namespace LSS.GUI.VideoScenes;

public partial class VideoAdjustmentsDialog : LSSWindow
{
  public delegate void SavedEventHandler(IEditCommand cmd);

  public event SavedEventHandler? Saved;

  /// <summary>
  /// Set by the OK button or a Yes answer, and the only case in which OnClosed raises Saved.
  /// </summary>
  bool okClickPressed = false;

  /// <summary>
  /// Set by the Cancel button or a No answer, which stops OnClosing from prompting.
  /// </summary>
  bool cancelClickPressed = false;
  public VideoAdjustmentsDialog()
  {
    this.Init();
    InitializeComponent();
  }

  public VideoAdjustmentsDialog(ColorAdjustment videoAdjustments)
  {
    this.Init();
    InitializeComponent();
    // Hands the starting adjustments to the embedded adjustments dock window.
    adjustmentsDockWindow.VideoAdjustments = videoAdjustments;
  }

  public override RootDockGroup RootDockGroup => null;

  protected override async Task<bool> OnClosing()
  {
    bool proceedWithClosing = true;

    // With no Saved subscribers there is nothing to save, so closing never prompts.
    if (Saved != null &&
         ! this.okClickPressed && ! this.cancelClickPressed)
    {
      bool changesDetected = false;

      using (var l = LockManager.Instance.WriteLock())
        changesDetected = WindowContext.ChangesDetected;

      if (changesDetected)
        proceedWithClosing = await this.ShowMsgBoxOfSomethingHasBeenChanged();
    }

    return proceedWithClosing;
  }

  async Task<bool> ShowMsgBoxOfSomethingHasBeenChanged()
  {
    var msgBoxParams =
        new MessageBoxStandardParams
          {
              ContentTitle = "",
              ContentMessage =
                "Something has been changed.\n" +
                "Do you really want to save it?",
              ButtonDefinitions = ButtonEnum.YesNoCancel,
              Icon = MsBox.Avalonia.Enums.Icon.None,
              WindowStartupLocation =
              WindowStartupLocation.CenterOwner,
              WindowIcon = new WindowIcon(
                AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
          };

    var msgBox = MessageBoxManager.GetMessageBoxStandard(msgBoxParams);

    var result = await msgBox.ShowWindowDialogAsync(this);

    ButtonResult btnResult = result;

    using (var l = LockManager.Instance.WriteLock())
    {
      var scene = AppContext.SceneForEdit;

      if (btnResult == ButtonResult.Yes)
      {
        okClickPressed = true;
      }
      else if (btnResult == ButtonResult.No)
      {
        cancelClickPressed = true;
      }
      else if (btnResult == ButtonResult.Cancel)
      {
        // Cancel vetoes the close; any other result, including dismissing the box, lets it
        // proceed.
        return false;
      }
    }

    return true;
  }

  protected override void OnClosed()
  {
    if (Saved == null)
    {
      base.OnClosed();
      return;
    }

    // Built before UndoAll reverts the edits that were applied live while the dialog was open.
    CompositeCommand MultiCommand =
        WindowContext.GenerateAllCommandsToOneMultiCommand();

    WindowContext.UndoAll();

    if (okClickPressed)
    {
      // An empty command is not reported, so OK with no edits raises nothing.
      if (MultiCommand.Commands.Count > 0)
        Saved(MultiCommand);
    }

    base.OnClosed();
  }

  void okButton_OnClick(object? sender, RoutedEventArgs args)
  {
    this.okClickPressed = true;
    Close();
  }

  void cancelButton_OnClick(object? sender, RoutedEventArgs args)
  {
    this.cancelClickPressed = true;
    Close();
  }
}
