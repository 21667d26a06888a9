/*
 * Holds the shared player settings: play state and direction, global brightness, animation speed,
 * fade duration and an RGBW colour, as one observable object. Each setter returns early when the
 * value is unchanged. Otherwise it stores the new value and hands a callback to
 * UiDispatcher.Post2, and that callback raises change notifications for the property and for every
 * derived property computed from it. The derived Dbl, Perc and Readonly properties keep no state
 * of their own and always read from or write through the base fields. Duplicate builds a new
 * instance from the current values.
 */
using System.Runtime.CompilerServices;
using ReactiveUI;
using FenbeRa.Performance;

/// <summary>
/// Класс хранит настройки общего плеера.
/// </summary>
public sealed class LightEffectSettings : ReactiveObject
{
    #region Поля

    /// <summary>
    /// The constructor runs after the field initializers, so rgb ends up as ColorsRGBW.Transparent
    /// and not the black value set where the field is declared.
    /// </summary>
    public LightEffectSettings()
    {
        isPlaying = true;
        isForwardPlay = true;
        brightness = 255;
        fadeDuration = 1000;
        animationSpeed = 100;
        rgb = ColorsRGBW.Transparent;
    }

    #endregion

    #region Свойства

    /// <summary>
    /// Static instance created with the constructor defaults, shared by anything that reads
    /// Default.
    /// </summary>
    public static LightEffectSettings Default = new LightEffectSettings();

    // В режиме проигрывания?
    private bool isPlaying = true;
    public bool IsPlaying
    {
        get { return isPlaying; }

        set
        {
            if (isPlaying == value)
                return;

            isPlaying = value;
            // The notification is posted through UiDispatcher.Post2 with a null state, not raised
            // inline; IsPlayingChanged ignores that state.
            UiDispatcher.Post2(IsPlayingChanged, null);
        }
    }

    // В режиме прямого проигрывания?
    private bool isForwardPlay = true;
    public bool IsForwardPlay
    {
        get { return isForwardPlay; }

        set
        {
            if (isForwardPlay == value)
                return;

            isForwardPlay = value;
            // IsBackwardPlay has no setter or field and is always the negation, so it is notified
            // together with IsForwardPlay.
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(IsForwardPlay));
                this.RaisePropertyChanged(nameof(IsBackwardPlay));
            }, null);
        }
    }

    public bool IsBackwardPlay { get { return !IsForwardPlay; } }

    // Яркость глобальная
    private byte brightness;
    public byte Brightness
    {
        get { return brightness; }

        set
        {
            if (brightness == value)
                return;

            brightness = value;
            // BrightnessChanged also notifies BrightnessDbl and BrightnessPercReadonly, because
            // both are computed from this byte.
            UiDispatcher.Post2(BrightnessChanged, null);
        }
    }

    public double BrightnessDbl
    {
        // Maps 0..255 onto 0.0..1.0.
        get { return (double)Brightness / 255.0; }
        // The cast truncates. Setting 0.5 gives (byte)127.5 = 127, and reading back gives 127 /
        // 255 ≈ 0.498.
        set { Brightness = (byte)(value * 255.0); }
    }

    public double BrightnessPercReadonly
    {
        // Example: brightness 127 reads as about 49.8.
        get { return BrightnessDbl * 100.0; }
    }

    // Скорость проигрывания анимации
    private int animationSpeed;
    public int AnimationSpeedPerc
    {
        get { return animationSpeed; }

        set
        {
            if (animationSpeed == value)
                return;

            animationSpeed = value;
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(AnimationSpeedPerc));
                this.RaisePropertyChanged(nameof(AnimationSpeedDblPerc));
                this.RaisePropertyChanged(nameof(AnimationSpeedIntPercReadonly));
            }, null);
        }
    }

    public double AnimationSpeedDblPerc
    {
        // Stored as an integer percent. 100 reads as 1.0 and 150 reads as 1.5.
        get { return (double)AnimationSpeedPerc / 100.0; }
        // Setting 1.5 stores (byte)150, so the percent value passes through a byte before reaching
        // the int field.
        set { AnimationSpeedPerc = (byte)(value * 100.0); }
    }

    public int AnimationSpeedIntPercReadonly
    {
        // Turns the 0..1-scaled value back into a whole percent.
        get { return (int)(AnimationSpeedDblPerc * 100.0); }
    }

    // Длительность нарастания яркости до 100%
    private long fadeDuration;
    public long FadeDuration
    {
        get { return fadeDuration; }

        set
        {
            if (fadeDuration == value)
                return;

            fadeDuration = value;
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(FadeDuration));
                this.RaisePropertyChanged(nameof(FadeDurationInt));
                this.RaisePropertyChanged(nameof(FadeDurationIntReadonly));
            }, null);
        }
    }

    public int FadeDurationInt
    {
        // Narrows the long duration to int for bindings that take an int.
        get { return (int)FadeDuration; }
        set { FadeDuration = value; }
    }

    public int FadeDurationIntReadonly
    {
        get { return (int)FadeDuration; }
    }

    // Цвет RGB
    private ColorRGBW rgb = new ColorRGBW(0, 0, 0);
    public ColorRGBW RGB
    {
        get { return rgb; }
    }

    public int Red
    {
        get { return rgb.R; }
        set
        {
            if (rgb.R == value)
                return;

            // The colour value is rebuilt with only the red channel replaced. RGB, Red and
            // RedReadonly are notified because all three read this field.
            rgb = new ColorRGBW((byte)value, RGB.G, RGB.B, RGB.W);
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(RGB));
                this.RaisePropertyChanged(nameof(Red));
                this.RaisePropertyChanged(nameof(RedReadonly));
            }, null);
        }
    }

    public int RedReadonly => RGB.R;

    public int Green
    {
        get { return rgb.G; }
        set
        {
            if (rgb.G == value)
                return;

            rgb = new ColorRGBW(RGB.R, (byte)value, RGB.B, RGB.W);
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(RGB));
                this.RaisePropertyChanged(nameof(Green));
                this.RaisePropertyChanged(nameof(GreenReadonly));
            }, null);
        }
    }

    public int GreenReadonly => RGB.G;

    public int Blue
    {
        get { return rgb.B; }
        set
        {
            if (rgb.B == value)
                return;

            rgb = new ColorRGBW(RGB.R, RGB.G, (byte)value, RGB.W);
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(RGB));
                this.RaisePropertyChanged(nameof(Blue));
                this.RaisePropertyChanged(nameof(BlueReadonly));
            }, null);
        }
    }

    public int BlueReadonly => RGB.B;

    public int White
    {
        get { return rgb.W; }
        set
        {
            if (rgb.W == value)
                return;

            rgb = new ColorRGBW(RGB.R, RGB.G, RGB.B, (byte)value);
            UiDispatcher.Post2(_ =>
            {
                this.RaisePropertyChanged(nameof(RGB));
                this.RaisePropertyChanged(nameof(White));
                this.RaisePropertyChanged(nameof(WhiteReadonly));
            }, null);
        }
    }

    public int WhiteReadonly => RGB.W;

    #endregion

    #region Методы

    /// <summary>
    /// Создает копию настроек.
    /// </summary>
    public LightEffectSettings Duplicate()
    {
        LightEffectSettings result = new LightEffectSettings();
        result.IsPlaying = IsPlaying;
        result.IsForwardPlay = IsForwardPlay;
        result.Brightness = Brightness;
        result.FadeDuration = FadeDuration;
        result.AnimationSpeedPerc = AnimationSpeedPerc;
        // rgb is assigned straight to the field, bypassing the channel setters, so the copy posts
        // no colour notifications. The other properties go through their setters and post a
        // notification only when they differ from the constructor defaults.
        result.rgb = rgb;
        return result;
    }

    void IsPlayingChanged(object aState)
    {
        // Posted by the IsPlaying setter after the field changes.
        this.RaisePropertyChanged(nameof(isPlaying));
    }

    void BrightnessChanged(object aState)
    {
        this.RaisePropertyChanged(nameof(Brightness));
        this.RaisePropertyChanged(nameof(BrightnessDbl));
        this.RaisePropertyChanged(nameof(BrightnessPercReadonly));
    }

    #endregion
}
