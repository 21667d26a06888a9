/*
 * View-model state for a color balance window, tracking which preset and which RGB channel are
 * selected. It binds to one source of the active preset index: either a video element's color
 * adjustment or an output strip that resolves to an output or a layer. When that index changes,
 * the matching subscription raises change notifications for every derived property and refreshes
 * the highlight. SelRgbColor and DisplaySelectedColor also refresh the highlight, which clears the
 * override on every preset before setting one on the selected preset.
 */
#nullable disable

using Avalonia;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace LSS.GUI.VideoScenes;

public class ColorBalanceWindowModel : WindowModel
{
    /// <summary>
    /// Set only by the video-element constructor. When not null, ColorBalanceIndex reads the index
    /// from here and ignores outputStripAddr.
    /// </summary>
    ColorAdjustment videoAdjustments;

    VideoElementRef videoElementAddr = VideoElementRef.Unset;

    /// <summary>
    /// Stays Empty unless the output-strip constructor runs. ColorBalanceIndex compares against
    /// Empty to decide whether to resolve the strip.
    /// </summary>
    ElementKey outputStripAddr = ElementKey.Empty();

    // Rgb colors
    ColorBalancePreset.RgbColor selRgbColor = (ColorBalancePreset.RgbColor)(-1);

    /// <summary>
    /// When true and both a preset and a channel are selected, the selected preset shows that
    /// channel's color as an input override.
    /// </summary>
    bool displaySelectedColor;

    /// <summary>
    /// Presets addressed by ColorBalanceIndex; SelCB indexes Items directly, so the index must fall
    /// within it.
    /// </summary>
    ColorBalanceSet colorBalances;

    public ColorBalanceWindowModel() { }

    public ColorBalanceWindowModel(ColorBalanceSet colorBalances, VideoElementRef videoAdjustmentsAddr)
    {
        this.colorBalances = colorBalances;

        this.videoElementAddr = videoAdjustmentsAddr;

        // The adjustment model comes from the workspace by address. WhenAnyValue below emits the
        // current value on subscribe, so the notifications and the highlight also run once during
        // construction.
        videoAdjustments = ApplicationController.GetInstance().Context.Workspace.GetVideoAdjustmentsModel(videoAdjustmentsAddr);

        // Subscribe to value change notifications
        videoAdjustments.WhenAnyValue(x => x.ColorBalanceIndex)
            .Subscribe(x =>
            {
                // Every property that depends on the preset index is re-announced, because a new
                // preset changes SelCB and all the selection flags together.
                this.RaisePropertyChanged(nameof(SelCB));
                this.RaisePropertyChanged(nameof(SelCBReadonly));
                this.RaisePropertyChanged(nameof(SelRgbColorChannels));
                this.RaisePropertyChanged(nameof(IsSomeCBSelected));
                this.RaisePropertyChanged(nameof(IsSomeRgbColorSelected));
                this.RaisePropertyChanged(nameof(IsNoRgbColorSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorWhiteSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorRedSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorGreenSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorBlueSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorCyanSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorMagentaSelected));
                this.RaisePropertyChanged(nameof(IsRgbColorYellowSelected));

                this.HiglightSelectedColorIfRequired();
            });
    }

    public ColorBalanceWindowModel(ColorBalanceSet colorBalances, ElementKey outputStripAddr)
    {
        this.colorBalances = colorBalances;

        var workspace = ApplicationController.GetInstance().Context.Workspace;

        // The strip is resolved once here to choose what to observe. ColorBalanceIndex resolves it
        // again on each read.
        var outputStrip = workspace.ResolveMapping(outputStripAddr);

        this.outputStripAddr = outputStripAddr;

        // Output takes precedence over Layer. If both are null, nothing is subscribed and
        // ColorBalanceIndex yields -1, so SelCB is NoPreset.
        if (outputStrip.Output != null)
        {
            // Subscribe to value change notifications
            outputStrip.Output.WhenAnyValue(x => x.ColorBalanceIndex)
                .Subscribe(x =>
                    {
                        this.RaisePropertyChanged(nameof(SelCB));
                        this.RaisePropertyChanged(nameof(SelCBReadonly));
                        this.RaisePropertyChanged(nameof(SelRgbColorChannels));
                        this.RaisePropertyChanged(nameof(IsSomeCBSelected));
                        this.RaisePropertyChanged(nameof(IsSomeRgbColorSelected));
                        this.RaisePropertyChanged(nameof(IsNoRgbColorSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorWhiteSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorRedSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorGreenSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorBlueSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorCyanSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorMagentaSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorYellowSelected));
                        this.HiglightSelectedColorIfRequired();
                    }
                );
        }
        else if (outputStrip.Layer != null)
        {
            // Subscribe to value change notifications
            outputStrip.Layer.WhenAnyValue(x => x.ColorBalanceIndex)
                .Subscribe(x =>
                    {
                        this.RaisePropertyChanged(nameof(SelCB));
                        this.RaisePropertyChanged(nameof(SelCBReadonly));
                        this.RaisePropertyChanged(nameof(SelRgbColorChannels));
                        this.RaisePropertyChanged(nameof(IsSomeCBSelected));
                        this.RaisePropertyChanged(nameof(IsSomeRgbColorSelected));
                        this.RaisePropertyChanged(nameof(IsNoRgbColorSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorWhiteSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorRedSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorGreenSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorBlueSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorCyanSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorMagentaSelected));
                        this.RaisePropertyChanged(nameof(IsRgbColorYellowSelected));
                        this.HiglightSelectedColorIfRequired();
                    }
                );
        }

    }

    /// <summary>
    /// Selecting a channel leaves the preset unchanged, so only the channel-dependent properties
    /// are raised here, not SelCB or IsSomeCBSelected. Setting the same value returns early and
    /// does not refresh the highlight.
    /// </summary>
    public ColorBalancePreset.RgbColor SelRgbColor
    {
        get => this.selRgbColor;

        set
        {
            if (selRgbColor == value)
                return;

            selRgbColor = value;
            this.RaisePropertyChanged(nameof(this.SelRgbColor));

            this.RaisePropertyChanged(nameof(SelRgbColorChannels));

            this.RaisePropertyChanged(nameof(IsSomeRgbColorSelected));
            this.RaisePropertyChanged(nameof(IsNoRgbColorSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorWhiteSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorRedSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorGreenSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorBlueSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorCyanSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorMagentaSelected));
            this.RaisePropertyChanged(nameof(IsRgbColorYellowSelected));

            this.HiglightSelectedColorIfRequired();
        }
    }

    public RgbwColor SelRgbColorChannels
    {
        get
        {
            if (selRgbColor == ColorBalancePreset.RgbColor.None)
                return null;

            // The enum value is used as an index into the preset's channel list. For example, with
            // ColorBalanceIndex 2 and Red selected, this returns Items[2].RgbColors[(int)Red].
            return SelCB.RgbColors[(int)selRgbColor];
        }
    }

    public bool IsNoRgbColorSelected
    {
        // Every selection flag first requires a selected preset. With NoPreset, all of them are
        // false, including this one.
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.None;
    }

    public bool IsSomeRgbColorSelected
    {
        get => IsSomeCBSelected && selRgbColor != ColorBalancePreset.RgbColor.None; 
    }

    public bool IsRgbColorWhiteSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.White;
    }

    public bool IsRgbColorRedSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Red;
    }

    public bool IsRgbColorGreenSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Green;
    }

    public bool IsRgbColorBlueSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Blue;
    }

    public bool IsRgbColorCyanSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Cyan;
    }

    public bool IsRgbColorMagentaSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Magenta;
    }

    public bool IsRgbColorYellowSelected
    {
        get => IsSomeCBSelected && selRgbColor == ColorBalancePreset.RgbColor.Yellow;
    }


    public VideoElementRef VideoElementAddr => videoElementAddr;

    public ElementKey OutputStripAddr => outputStripAddr;

    public ColorAdjustment VideoAdjustments => videoAdjustments;

    /// <summary>
    /// Resolved again on every read, so it reflects the current mapping rather than the one seen at
    /// construction.
    /// </summary>
    public ColorBalanceRef OutputStrip => ApplicationController.GetInstance().Context.Workspace.ResolveMapping(outputStripAddr);


    public ColorBalanceSet ColorBalances => colorBalances;

    /// <summary>
    /// An index of -1 maps to the shared NoPreset instance. Any other index is used directly with
    /// no range check.
    /// </summary>
    public ColorBalancePreset SelCB
    {
        get
        {
            if (ColorBalanceIndex == -1)
                return ColorBalancePreset.NoPreset;

            return this.colorBalances.Items[ColorBalanceIndex];
        }
    }

    public ColorBalancePreset SelCBReadonly
    {
        get
        {
            if (ColorBalanceIndex == -1)
                return ColorBalancePreset.NoPreset;

            return this.colorBalances.Items[ColorBalanceIndex];
        }
    }

    /// <summary>
    /// Lookup order: the video adjustment first, then the output strip (Output before Layer), and
    /// -1 when neither applies, as with the parameterless constructor.
    /// </summary>
    public int ColorBalanceIndex
    {
        get
        {
            if (videoAdjustments != null)
                return videoAdjustments.ColorBalanceIndex;

            if (outputStripAddr != ElementKey.Empty())
            {
                var outputStrip = ApplicationController.GetInstance().Context.Workspace.ResolveMapping(outputStripAddr);
                // Output (the DMX output) is checked before Layer, the same order the output-strip constructor
                // uses. That keeps the index read here in line with the source being observed.
                if (outputStrip.Output != null)
                    return outputStrip.Output.ColorBalanceIndex;
                else if (outputStrip.Layer != null)
                    return outputStrip.Layer.ColorBalanceIndex;
            }

            return -1;
        }
    }

    public bool IsSomeCBSelected
    {
        // The object casts force a reference comparison against the NoPreset instance, bypassing
        // any == overload on ColorBalancePreset.
        get => (object)SelCB != (object)ColorBalancePreset.NoPreset;
    }

    /// <summary>
    /// The setter re-runs the highlight, so switching it off clears any override and switching it
    /// on applies one immediately. The setter raises no change notification.
    /// </summary>
    public bool DisplaySelectedColor
    {
        get => displaySelectedColor;

        set
        {
            if (displaySelectedColor == value)
                return;

            displaySelectedColor = value;

            this.HiglightSelectedColorIfRequired();
        }
    }

    /// <summary>
    /// Clears the override on every preset, not just the selected one, so a previously selected
    /// preset never keeps a stale highlight.
    /// </summary>
    public void HideSelectedColor()
    {
        foreach (var cb in colorBalances.Items)
            cb.OverridedInputColor = null;
    }

    /// <summary>
    /// Always clears first, then sets an override only when a preset and a channel are selected and
    /// DisplaySelectedColor is true. At most one preset carries an override afterwards.
    /// </summary>
    public void HiglightSelectedColorIfRequired()
    {
        HideSelectedColor();

        if (!IsSomeCBSelected || SelRgbColor == ColorBalancePreset.RgbColor.None)
            return;

        if (displaySelectedColor)
        {
            // A newly constructed preset supplies the channel's default color, so the highlight
            // shows that default rather than the selected preset's edited values for the channel.
            ColorBalancePreset cb = new ColorBalancePreset();

            SelCB.OverridedInputColor = cb.RgbColors[(int)selRgbColor];
        }
    }
}
