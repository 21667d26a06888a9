/*
 * Represents one animation library entry as a control. It shows a preview image, adds the
 * animation to the selected strips or to the selected video element, and opens the edit and
 * shortcut dialogs. It also deletes the entry after confirmation and starts a drag carrying the
 * entry's library address. Model access is wrapped in the global LockManager write lock, which is
 * released before any await on a message box. Previews are cached in ALPreviewManager by library
 * address. The open edit dialog lives in the static AnimationLibraryUC.EditLibAnimDialog slot,
 * which this control sets, refreshes and clears.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using System;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using LSS.Data.Scenes;
using SkiaSharp;
using System.Diagnostics.CodeAnalysis;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.AnimationLibrary;

public partial class ALAnimationUC : ChildWidget
{

    /// <summary>
    /// Reactive holder for an IsEnabled flag, created once in the constructor before the XAML is
    /// loaded.
    /// </summary>
    private readonly Context_ Context;

    /// <summary>
    /// Set when the pointer is pressed and cleared when it is released.
    /// </summary>
    private bool isDragging = true;

    public ALAnimationUC()
    {
        this.Context = new Context_();
        InitializeComponent();
        // Forwards to the shared edit dialog if one is open.
        UpdateControls();
    }
    
    /// <summary>
    /// When set through the property system, the value is assigned under the write lock, because
    /// the CLR setter below looks up the animation in the library.
    /// </summary>
    public static readonly DirectProperty<ALAnimationUC, AnimationLibraryUC.PresentedAnimation> LibraryAnimationProperty =
        AvaloniaProperty.RegisterDirect<ALAnimationUC, AnimationLibraryUC.PresentedAnimation>(
            nameof(LibraryAnimation), o => o.LibraryAnimation, (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    o.LibraryAnimation = v;
                }
            });
    
    private AnimationLibraryUC.PresentedAnimation libraryAnim;
    public AnimationLibraryUC.PresentedAnimation LibraryAnimation
    {
        get => this.libraryAnim;
        set
        {
            // Rebinding the same presented animation returns early, so no preview lookup or
            // generation happens.
            if (libraryAnim == value)
                return;

            SetAndRaise(LibraryAnimationProperty, ref libraryAnim, value);
            if (libraryAnim != null)
            {
                // A cache hit reuses the stored image. On a miss a preview is rendered and stored,
                // so later lookups for the same address skip rendering.
                AddressKind ami = AppContext.Library.LocateAnimation(libraryAnim.Animation);
                SKImage ? skImage = ALPreviewManager.GetPreview(ami);
                if (skImage != null)
                    Preview = skImage;
                else
                {
                    RefreshPreview();
                    ALPreviewManager.UpdatePreview(ami, Preview);
                }
            }
            else
                Preview = null;
        }
    }

    /// <summary>
    /// Like LibraryAnimationProperty, assignments coming through the property system take the write
    /// lock first.
    /// </summary>
    public static readonly DirectProperty<ALAnimationUC, SKImage> PreviewProperty =
        AvaloniaProperty.RegisterDirect<ALAnimationUC, SKImage>(
            nameof(Preview), o => o.Preview, (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    o.Preview = v;
                }
            });

    private SKImage preview;
    public SKImage Preview
    {
        get => this.preview;
        set => SetAndRaise(PreviewProperty, ref preview, value);
    }

    /// <summary>
    /// Clearing LibraryAnimation also takes the else branch of its setter, which sets Preview to
    /// null a second time.
    /// </summary>
    protected override void OnDispose()
    {
        Preview = null;
        LibraryAnimation = null;
    }

    /// <summary>
    /// Requires LibraryAnimation to be set, since it dereferences libraryAnim directly. It renders
    /// at the preview manager's fixed size, wraps the bitmap as an SKImage and raises
    /// PreviewProperty.
    /// </summary>
    public void RefreshPreview()
    {
        StripAnimation animation = libraryAnim.Animation.Animation;
        var bmp = animation.GenerateGuiControlPreview(ALPreviewManager.PreviewWidth, ALPreviewManager.PreviewHeight);
        var image = SKImage.FromBitmap(bmp);
        SetAndRaise(PreviewProperty, ref this.preview, image);
    }
    
    /// <summary>
    /// This control has nothing of its own to refresh, so only the shared edit dialog, when open,
    /// is updated.
    /// </summary>
    public override void UpdateControls()
    {
        if(AnimationLibraryUC.EditLibAnimDialog != null)
            AnimationLibraryUC.EditLibAnimDialog.UpdateControls();
    }

    /// <summary>
    /// ShowDialog is not awaited, so CenterDialogInParent runs right after the dialog opens, still
    /// under the lock.
    /// </summary>
    private void shortcutButton_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            ALShortcutDialog shortcut = new ALShortcutDialog(libraryAnim.Animation);
            LSSWindow parentWindow = AppContext.LastOpenedWindow;
            GUIUtils.GetScreenBounds(this);
            shortcut.ShowDialog(parentWindow);
            CenterDialogInParent(shortcut);
        }
    }

    /// <summary>
    /// A strip selection takes precedence over a video element, and an index of -1 means no video
    /// element is selected. AddAnimationsToStripScene is async void, so it returns at its first
    /// await. The lock taken here is then released while its message boxes are open, and it takes
    /// its own locks afterwards.
    /// </summary>
    private async void addButton_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (AppContext.SelStripIndexes.Count > 0)
                AddAnimationsToStripScene();
            else if (AppContext.SelVideoElementIndex != -1)
            {
                AddAnimationsToVideoSceneLayer();
            }
        }
    }

    /// <summary>
    /// Works in three phases: read the selection state under the lock, ask the user without holding
    /// the lock, then build one composite command under the lock and execute it once.
    /// </summary>
    private async void AddAnimationsToStripScene()
    {
        bool doReplace = false;
        SplitMode animSplitMode = SplitMode.Normal;

        using (LockManager.Instance.WriteLock())
        {
            SceneAddress fsa = AppContext.SceneForEditAddr;
            StripAnimation? currAnim = null;
            // In replace mode, doReplace becomes true if any selected strip already has an
            // animation. The loop does not stop early.
            if (ApplicationController.GetInstance().Context.ReplacingAnimationMode == ReplaceMode.Replace)
            {
                foreach (int selStripIndex in AppContext.SelStripIndexes)
                {
                    currAnim = ApplicationController.GetInstance().Context.Workspace.GetLayerAnimation(new StripPosition(fsa, selStripIndex));
                    if (currAnim != null)
                        doReplace = true;
                }
            }

            // With a single selected strip the split mode stays Normal, so the split prompt never
            // appears.
            if (AppContext.SelStripIndexes.Count > 1)
                animSplitMode = ApplicationController.GetInstance().Context.SplitAnimationMode;
        }

        // The replace prompt is awaited outside the lock. Answering No cancels the whole
        // operation.
        if (doReplace)
        {
            var smb = MessageBoxManager
                .GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to replace animation(s)?",
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                });
            
            var res = await smb.ShowWindowDialogAsync(this.ParentWindow);
            if (res != ButtonResult.Yes)
                return;
        }

        // Only the Split mode prompts. Yes turns it into Stretch and No into Normal. Any other
        // configured mode passes through to the branches below unchanged.
        if (animSplitMode == SplitMode.Split)
        {
            var smb2 = MessageBoxManager
                .GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to split animation(s)?",
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                });
            
            var res2 = await smb2.ShowWindowDialogAsync(this.ParentWindow);
            if (res2 == ButtonResult.Yes)
                animSplitMode = SplitMode.Stretch;
            else
                animSplitMode = SplitMode.Normal;
        }

        // Normal mode gives every selected strip its own copy of the whole animation, converted to
        // match the strip's type.
        if (animSplitMode == SplitMode.Normal)
        {
            using (LockManager.Instance.WriteLock())
            {
                SceneAddress sceneAddr = AppContext.SceneForEditAddr;
                StripCollection strips = AppContext.WEStrips;

                CompositeCommand cc = new CompositeCommand(new ChangeIndexCommand(-1), new CommandTarget(FrameAddress.Default), true, "Add animation for strip");
                foreach (int selStripIndex in AppContext.SelStripIndexes)
                {
                    LedStrip strip = strips.LEDStrips[selStripIndex];
                    StripAnimation? libAnim = libraryAnim.Animation.Animation;
                    StripAnimation? newAnim = null;
                    // The analog/digital kind of the library animation is matched to the strip.
                    // When it already matches, the animation is cloned, so the library entry is
                    // never shared with the scene.
                    if (libAnim.IsAnalog && strip.IsDigital)
                    {
                        AnalogAnim analogAnim = (AnalogAnim)libAnim;
                        newAnim = analogAnim.ConvertToDigital();
                    }
                    else if (libAnim.IsDigital && strip.IsAnalog)
                    {
                        DigitalAnim digitalAnim = (DigitalAnim)libAnim;
                        AnalogAnim converted = digitalAnim.ConvertToAnalog();
                        // A digital-to-analog conversion that yields IsNone leaves newAnim null,
                        // and that null is what goes into the AnimationChange.
                        if (!converted.IsNone)
                            newAnim = converted;
                    }
                    else 
                        newAnim = libAnim.Clone();
                    cc.Commands.Add(new AnimationChange(new StripPosition(sceneAddr, selStripIndex), newAnim, ""));
                }

                WindowContext.ExecuteCommand(cc, true);
            }
        }
        else if (animSplitMode == SplitMode.Stretch)
        {
            using (LockManager.Instance.WriteLock())
            {
                SceneAddress sceneAddr = AppContext.SceneForEditAddr;
                StripCollection strips = AppContext.WEStrips;

                CompositeCommand cc = new CompositeCommand(new ChangeIndexCommand(-1), new CommandTarget(FrameAddress.Default), true, "Add animation for strip");
                // The LED count across all selected strips is the denominator for every strip's
                // fraction.
                int totalLeds = 0;
                foreach (int selStripIndex in AppContext.SelStripIndexes)
                {
                    LedStrip strip = strips.LEDStrips[selStripIndex];
                    totalLeds += strip.NumOfLEDs;
                }

                int ledOffset = 0;
                foreach (int selStripIndex in AppContext.SelStripIndexes)
                {
                    LedStrip strip = strips.LEDStrips[selStripIndex];
                    StripAnimation? libAnim = libraryAnim.Animation.Animation;
                    // Example: strips of 30 and 70 LEDs give 0 to 0.3 for the first and 0.3 to 1.0
                    // for the second.
                    float partStart = ledOffset / (float)totalLeds;
                    float partEnd = (ledOffset + strip.NumOfLEDs) / (float)totalLeds;
                    
                    StripAnimation? newAnim = null;
                    if(strip.IsDigital)
                    {
                        if (libAnim.IsDigital)
                        {
                            newAnim = libAnim.Clone() as DigitalAnim;
                            DigitalAnim digitalAnim = (DigitalAnim)newAnim;
                            // The strip's fraction is mapped into the animation's existing palette
                            // window rather than the full palette. With a window of 0.2 to 0.6 and
                            // a fraction of 0.3 to 1.0, the result is 0.2 + 0.4 × 0.3 = 0.32 to
                            // 0.2 + 0.4 × 1.0 = 0.6.
                            partStart = digitalAnim.UsePalettePartStart + (digitalAnim.UsePalettePartEnd - digitalAnim.UsePalettePartStart) * partStart;
                            partEnd = digitalAnim.UsePalettePartStart + (digitalAnim.UsePalettePartEnd - digitalAnim.UsePalettePartStart) * partEnd;
                            digitalAnim.UsePalettePartStart = partStart;
                            digitalAnim.UsePalettePartEnd = partEnd;
                        }
                        else if(libAnim.IsAnalog)
                        {
                            // An analog source is shifted by the strip's start fraction before
                            // conversion, so the digital result keeps this strip's position within
                            // the whole.
                            AnalogAnim analogAnim = libAnim.Clone() as AnalogAnim;
                            analogAnim.ApplyOffset(partStart);
                            newAnim = analogAnim.ConvertToDigital() as DigitalAnim;
                        }
                    }
                    else if(strip.IsAnalog)
                    {
                        if (libAnim.IsDigital)
                        {
                            // The digital source is converted to analog, then cloned and shifted
                            // by the strip's start fraction. An IsNone conversion leaves newAnim
                            // null.
                            DigitalAnim digitalAnim = (DigitalAnim)libAnim;
                            AnalogAnim converted = digitalAnim.ConvertToAnalog();
                            if (!converted.IsNone)
                            {
                                AnalogAnim shifted = converted.Clone() as AnalogAnim;
                                shifted.ApplyOffset(partStart);
                                newAnim = shifted;
                            }
                        }
                        else if (libAnim.IsAnalog)
                            newAnim = libAnim.Clone() as AnalogAnim;
                        
                        // For an analog source, the clone receives its start-fraction offset here.
                        // A null newAnim is skipped by the null-conditional call.
                        AnalogAnim offsetAnim = newAnim as AnalogAnim;
                        offsetAnim?.ApplyOffset(partStart);
                    }
                    // The offset advances only after this strip's fractions are computed, so the
                    // next strip starts where this one ended.
                    ledOffset += strip.NumOfLEDs;
                    cc.Commands.Add(new AnimationChange(new StripPosition(sceneAddr, selStripIndex), newAnim, ""));
                }
                
                WindowContext.ExecuteCommand(cc, true);
            }
        }
    }

    /// <summary>
    /// Called from addButton_OnClick while the lock is held. Video elements receive digital
    /// animations only, so an analog source is converted and a digital one is cloned. The change is
    /// addressed through the selected video element index.
    /// </summary>
    private void AddAnimationsToVideoSceneLayer()
    {
        SceneAddress sceneAddr = AppContext.SceneForEditAddr;
        
        StripAnimation? libAnim = libraryAnim.Animation.Animation;
        StripAnimation? newAnim = null;
        if(libAnim.IsAnalog)
        {
            AnalogAnim analogAnim = (AnalogAnim)libAnim;
            newAnim = analogAnim.ConvertToDigital();
        }
        else
            newAnim = libAnim.Clone();
        CompositeCommand command = new CompositeCommand(
            new ChangeIndexCommand(-1),
            new CommandTarget(FrameAddress.Default),
            new AnimationChange(new AnimationAddress(new VideoElementRef(sceneAddr, AppContext.SelVideoElementIndex)), newAnim, ""),
            true, "Add animation for color effect");
        
        WindowContext.ExecuteCommand(command, true);
    }
    
    /// <summary>
    /// The dialog goes into the static slot so that UpdateControls on any entry reaches it.
    /// Handlers are attached before the dialog is shown, and ShowDialog is not awaited.
    /// </summary>
    private void editButton_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            ALEditAnimationDialog edit = new ALEditAnimationDialog(libraryAnim.Animation);
            AnimationLibraryUC.EditLibAnimDialog = edit;

            AnimationLibraryUC.EditLibAnimDialog.Confirmed += EditLibAnimDialog_Confirmed;
            AnimationLibraryUC.EditLibAnimDialog.Closed += EditLibAnimDialog_Closed;
            LSSWindow parentWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;
            AnimationLibraryUC.EditLibAnimDialog.ShowDialog(parentWindow);
            CenterDialogInParent(AnimationLibraryUC.EditLibAnimDialog);
        }
    }

    /// <summary>
    /// After an edit the preview is re-rendered and the cache entry overwritten, so later lookups
    /// by address get the edited image.
    /// </summary>
    private void EditLibAnimDialog_Confirmed(object sender, EventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            AddressKind animAddr = AppContext.Library.LocateAnimation(libraryAnim.Animation);
            RefreshPreview();
            ALPreviewManager.UpdatePreview(animAddr, Preview);
        }
    }

    /// <summary>
    /// Clearing the static slot stops UpdateControls from forwarding to a closed dialog. The frames
    /// preview is then rendered again.
    /// </summary>
    private void EditLibAnimDialog_Closed(object sender, EventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            AnimationLibraryUC.EditLibAnimDialog = null;
            stripAnimFramesPreview.Render();
        }
    }

    /// <summary>
    /// The name is read under the lock, which is released before the confirmation is awaited. The
    /// lock is then taken again, and the address is located at deletion time.
    /// </summary>
    private async void removeButton_OnClick(object sender, RoutedEventArgs args)
    {
        string s;
        using (LockManager.Instance.WriteLock())
        {
            s = libraryAnim.Animation.Name;
        }
        
        var smb = MessageBoxManager
            .GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "",
                ContentMessage = $"Do you really want to delete animation \"{s}\"?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
            });
        
        var res = await smb.ShowWindowDialogAsync(this.ParentWindow);
        if (res == ButtonResult.Yes)
        {
            using (LockManager.Instance.WriteLock())
            {
                AnimationLibrary2 library = ApplicationController.GetInstance().Context.Library;
                AddressKind animAddr = library.LocateAnimation(libraryAnim.Animation);
                ApplicationController.GetInstance().ExecuteCommand(new DeleteLibraryEntryAction(animAddr), ActionKind.None,
                    true, false);
            }
        }
    }

    /// <summary>
    /// Every press starts a drag. The payload is text of the form libAnim:folder;index, for example
    /// "libAnim:2;5" for folder 2, animation 5. The lock covers only the address lookup, and
    /// DoDragDrop is called outside it without being awaited.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
    {
        isDragging = true;
        DataObject dataObject = new DataObject();
        using (LockManager.Instance.WriteLock())
        {
            AnimationLibrary2 library = ApplicationController.GetInstance().Context.Library;
            AddressKind animAddr = library.LocateAnimation(libraryAnim.Animation);
            dataObject.Set(DataFormats.Text, $"libAnim:{animAddr.FolderIndex};{animAddr.AnimationIndex}");
        }
        DragDrop.DoDragDrop(mouseEvent, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
    }

    /// <summary>
    /// The empty override means the base class's pointer-move handling is not called.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
    }
    
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        isDragging = false;
    }

    /// <summary>
    /// Raises a change notification only when IsEnabled actually changes value.
    /// </summary>
    private class Context_ : ReactiveObject
    {
        private bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                this.RaisePropertyChanged(nameof(IsEnabled));
            }
        }
    }
    
}
