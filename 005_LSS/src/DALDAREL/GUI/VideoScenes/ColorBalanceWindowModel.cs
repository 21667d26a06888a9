/*
 * A view model for a color balance window, bound either to the video adjustments found at an
 * element address or to an output strip mapping. The selected preset comes from the shared preset
 * list via a colour balance index that the bound object owns, while the selected RGB key and the
 * display flag are held locally. A change to the index, the key or the display flag raises change
 * notifications for the derived flags and then recomputes the highlight. The highlight clears
 * every preset's input colour override and then sets an override only on the selected preset.
 */
using CommunityToolkit.Mvvm.Input;
using DALDAREL.GUI.VideoScenes;
using ReactiveUI;
using System;

namespace DALDAREL.GUI.VideoScenes
{
    public class ColorBalanceWindowModel : WindowModel
    {
        /// <summary>
        /// Set only by the element address constructor; when it is non-null it takes precedence
        /// over the output strip in ColorBalanceIndex.
        /// </summary>
        private ColorAdjustments videoAdjustments; // may be null
        private bool displaySelectedColor;

        /// <summary>
        /// Shared preset list that ColorBalanceIndex indexes into; its presets' overrides are
        /// written by the highlight logic.
        /// </summary>
        private ColorBalanceList colorBalances;

        private ElementAddress videoElementAddr = ElementAddress.Unset;
        private ItemRef outputStripAddr = ItemRef.Empty();
        /// <summary>
        /// Local to this window, so switching presets keeps the chosen key and the highlight moves
        /// to the new preset.
        /// </summary>
        private ColorBalancePreset.ColorBalanceKey selRgbColor = ColorBalancePreset.ColorBalanceKey.NoColor;
        /// <summary>
        /// With the default fields there is no subscription, and ColorBalanceIndex falls through to
        /// -1, so SelCB is None.
        /// </summary>
        public ColorBalanceWindowModel() { }

        public ColorBalanceWindowModel(ColorBalanceList colorBalances, ElementAddress videoAdjustmentsAddr)
        {
            this.colorBalances = colorBalances;
            this.videoElementAddr = videoAdjustmentsAddr;

            // The resolved adjustments are kept, so ColorBalanceIndex reads the index from this
            // object on every access.
            this.videoAdjustments = ApplicationHost.GetInstance().Context.Workspace.ResolveVideoTarget(videoAdjustmentsAddr);

            // ReactiveUI's WhenAnyValue emits the current value on subscription, so the
            // notifications and the highlight also run once while the constructor runs, not only
            // on later index changes.
            this.videoAdjustments.WhenAnyValue(x => x.ColorBalanceIndex)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged("SelCB");
                    this.RaisePropertyChanged("SelCBReadonly");
                    this.RaisePropertyChanged("SelRgbColorChannels");

                    
                    this.RaisePropertyChanged("IsSomeCBSelected");
                    this.RaisePropertyChanged("IsSomeRgbColorSelected");
                    this.RaisePropertyChanged("IsNoRgbColorSelected");
                    this.RaisePropertyChanged("IsRgbColorWhiteSelected");
                    this.RaisePropertyChanged("IsRgbColorRedSelected");
                    this.RaisePropertyChanged("IsRgbColorGreenSelected");
                    this.RaisePropertyChanged("IsRgbColorBlueSelected");
                    this.RaisePropertyChanged("IsRgbColorCyanSelected");
                    this.RaisePropertyChanged("IsRgbColorMagentaSelected");
                    this.RaisePropertyChanged("IsRgbColorYellowSelected");

                    this.HiglightSelectedColorIfRequired();

                });
        }

        public ColorBalanceWindowModel(ColorBalanceList colorBalances, ItemRef outputStripAddr)
        {
            this.colorBalances = colorBalances;

            // Resolved here only to pick the object to watch; later reads resolve the address
            // again in ColorBalanceIndex rather than keeping this value.
            ColorBalanceRef outputStrip = ApplicationHost.GetInstance().Context.Workspace.ResolveMapping(outputStripAddr);

            this.outputStripAddr = outputStripAddr;

            // Source is checked before animation, matching the order in ColorBalanceIndex, so the
            // watched object is the one whose index is read; if neither is set nothing is watched
            // and the index stays -1.
            if (outputStrip.source != null)
            {
                outputStrip.source.WhenAnyValue(x => x.ColorBalanceIndex)
                    .Subscribe(x =>
                    {
                        this.RaisePropertyChanged("SelCB");
                        this.RaisePropertyChanged("SelCBReadonly");
                        this.RaisePropertyChanged("SelRgbColorChannels");

                        this.RaisePropertyChanged("IsSomeCBSelected");
                        this.RaisePropertyChanged("IsSomeRgbColorSelected");
                        this.RaisePropertyChanged("IsNoRgbColorSelected");
                        this.RaisePropertyChanged("IsRgbColorWhiteSelected");
                        this.RaisePropertyChanged("IsRgbColorRedSelected");
                        this.RaisePropertyChanged("IsRgbColorGreenSelected");
                        this.RaisePropertyChanged("IsRgbColorBlueSelected");
                        this.RaisePropertyChanged("IsRgbColorCyanSelected");
                        this.RaisePropertyChanged("IsRgbColorMagentaSelected");
                        this.RaisePropertyChanged("IsRgbColorYellowSelected");

                        this.HiglightSelectedColorIfRequired();

                    });
            }
            else if (outputStrip.animation != null)
            {
                outputStrip.animation.WhenAnyValue(x => x.ColorBalanceIndex)
                    .Subscribe(x =>
                    {
                        this.RaisePropertyChanged("SelCB");
                        this.RaisePropertyChanged("SelCBReadonly");
                        this.RaisePropertyChanged("SelRgbColorChannels");

                        this.RaisePropertyChanged("IsSomeCBSelected");
                        this.RaisePropertyChanged("IsSomeRgbColorSelected");
                        this.RaisePropertyChanged("IsNoRgbColorSelected");
                        this.RaisePropertyChanged("IsRgbColorWhiteSelected");
                        this.RaisePropertyChanged("IsRgbColorRedSelected");
                        this.RaisePropertyChanged("IsRgbColorGreenSelected");
                        this.RaisePropertyChanged("IsRgbColorBlueSelected");
                        this.RaisePropertyChanged("IsRgbColorCyanSelected");
                        this.RaisePropertyChanged("IsRgbColorMagentaSelected");
                        this.RaisePropertyChanged("IsRgbColorYellowSelected");

                        this.HiglightSelectedColorIfRequired();

                    });
            }


        }

        public ColorBalancePreset.ColorBalanceKey SelRgbColor
        {
            get => this.selRgbColor;
            set {
                // The equality guard skips redundant notifications and a needless highlight pass;
                // SelCB is not raised because the preset itself is unchanged.
                if (this.selRgbColor == value)
                    return;

                this.selRgbColor = value;
                this.RaisePropertyChanged("SelRgbColor");
                this.RaisePropertyChanged("SelRgbColorChannels");
                this.RaisePropertyChanged("IsSomeRgbColorSelected");
                this.RaisePropertyChanged("IsNoRgbColorSelected");
                this.RaisePropertyChanged("IsRgbColorWhiteSelected");
                this.RaisePropertyChanged("IsRgbColorRedSelected");
                this.RaisePropertyChanged("IsRgbColorGreenSelected");
                this.RaisePropertyChanged("IsRgbColorBlueSelected");
                this.RaisePropertyChanged("IsRgbColorCyanSelected");
                this.RaisePropertyChanged("IsRgbColorMagentaSelected");
                this.RaisePropertyChanged("IsRgbColorYellowSelected");

                this.HiglightSelectedColorIfRequired();
            }
        }

        public ColorChannels SelRgbColorChannels
        {
            get
            {
                // NoColor returns null before the cast, because NoColor is not used as an index
                // into RgbColors.
                if (this.selRgbColor == ColorBalancePreset.ColorBalanceKey.NoColor)
                    return null;

                // The key's integer value is the position in RgbColors, e.g. a key whose value is
                // 2 selects RgbColors[2] of the current preset.
                return this.SelCB.RgbColors[(int)this.selRgbColor];
            }
        }
        
        /// <summary>
        /// These flags all include IsSomeCBSelected, so with index -1 every one is false, even
        /// NoColor, and no option appears selected.
        /// </summary>
        public bool IsNoRgbColorSelected => 
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.NoColor;

        public bool IsSomeRgbColorSelected =>
            this.IsSomeCBSelected && this.selRgbColor != ColorBalancePreset.ColorBalanceKey.NoColor;

        public bool IsRgbColorWhiteSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.White;
        
        public bool IsRgbColorRedSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Red;

        public bool IsRgbColorGreenSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Green;
        
        public bool IsRgbColorBlueSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Blue;
        
        public bool IsRgbColorCyanSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Cyan;
        
        public bool IsRgbColorMagentaSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Magenta;
        
        public bool IsRgbColorYellowSelected =>
            this.IsSomeCBSelected && this.selRgbColor == ColorBalancePreset.ColorBalanceKey.Yellow;



        public ElementAddress VideoElementAddr => this.videoElementAddr;

        public ItemRef OutputStripAddr => this.outputStripAddr;

        public ColorAdjustments VideoAdjustments => this.videoAdjustments; // may be null

        /// <summary>
        /// Resolved again on each read, so it reflects the mapping's current source or animation.
        /// </summary>
        public ColorBalanceRef OutputStrip =>
            ApplicationHost.GetInstance().Context.Workspace.ResolveMapping(this.outputStripAddr);

        public ColorBalanceList ColorBalances => this.colorBalances;

        public ColorBalancePreset SelCB
        {
            get
            {
                // -1 is the sentinel ColorBalanceIndex returns when nothing is bound; any other
                // value is used directly as an index into Items.
                if (this.ColorBalanceIndex == -1)
                    return ColorBalancePreset.None;

                return this.colorBalances.Items[this.ColorBalanceIndex];
            }
        }

        // copy identical to SelCB
        public ColorBalancePreset SelCBReadonly
        {
            get
            {
                if (this.ColorBalanceIndex == -1)
                    return ColorBalancePreset.None;

                return this.colorBalances.Items[this.ColorBalanceIndex];
            }
        }
        public int ColorBalanceIndex
        {
            // Priority order: video adjustments, then output strip source, then output strip
            // animation, else -1. For example, with no adjustments and a strip whose source is
            // null and whose animation index is 3, the result is 3.
            get
            {
                if (this.videoAdjustments != null)
                    return this.videoAdjustments.ColorBalanceIndex;

                // The constructor for element addresses leaves outputStripAddr as ItemRef.Empty(),
                // so this branch is skipped for that constructor.
                if (this.outputStripAddr != ItemRef.Empty())
                {
                    ColorBalanceRef outputStrip = ApplicationHost.GetInstance().Context.Workspace.ResolveMapping(this.outputStripAddr);

                    if (outputStrip.source != null)
                        return outputStrip.source.ColorBalanceIndex;

                    if (outputStrip.animation != null)
                        return outputStrip.animation.ColorBalanceIndex;
                }

                return -1;
            }
        }

        public bool IsSomeCBSelected
        {
            get
            {
                // Relies on SelCB returning the None instance for index -1, so this is false
                // exactly when nothing is bound.
                return (this.SelCB != ColorBalancePreset.None);
            }
        }

        public bool DisplaySelectedColor
        {
            get => this.displaySelectedColor;
            // Turning the flag off removes the override through the hide step in the highlight
            // method; turning it on reapplies it to the current preset and key.
            set {
                if (this.displaySelectedColor == value)
                    return;

                this.displaySelectedColor = value;

                this.HiglightSelectedColorIfRequired();
            }
        }

        public void HideSelectedColor()
        {
            // Clears the override on every preset, not just the selected one, so a preset that was
            // highlighted before the index changed loses its highlight.
            foreach (var cb in this.colorBalances.Items)
            {
                cb.OverridedInputColor = null;
            }
        }

        public void HiglightSelectedColorIfRequired()
        {
            // Clearing first keeps at most one preset overridden after each pass, whatever was
            // selected before.
            this.HideSelectedColor();

            // With no preset or no key selected the method stops after clearing, leaving nothing
            // highlighted.
            if (!this.IsSomeCBSelected || this.selRgbColor == ColorBalancePreset.ColorBalanceKey.NoColor)
                return;

            if (this.displaySelectedColor)
            {
                // A freshly constructed preset supplies the channels for the chosen key, so the
                // override shows that preset's values rather than the user's edited channels for
                // the selected preset.
                ColorBalancePreset cb = new ColorBalancePreset();

                this.SelCB.OverridedInputColor = cb.RgbColors[(int)this.selRgbColor];
            }
        }
    }
}
