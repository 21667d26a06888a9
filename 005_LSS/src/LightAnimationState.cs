/*
 * Holds the playback, brightness, speed, fade and RGBW colour settings of a light animation as a
 * ReactiveUI object, with LightEffectSettings as a project-wide alias for the same class. Each
 * stored value has a setter that returns early when nothing changed and writes the field at once.
 * It then posts a callback through UiDispatcher.PostWithWriteLock that raises PropertyChanged for
 * that property and for each derived form of it (double, percent, int or Readonly). Derived
 * properties keep no state of their own and read or write through the stored ones. Clone and
 * Duplicate build a new instance carrying the same values.
 */
global using LightEffectSettings = LightAnimationState;
using ReactiveUI;
using FenbeRa.Performance;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class LightAnimationState : ReactiveObject
{
    byte _brightness;
    int _animationSpeedPerc;
    long _fadeDuration;
    bool _isPlaying = true;
    bool _isForwardPlay = true;
    /// <summary>
    /// Starts as a three-channel black, but the constructor replaces it with
    /// ColorsRGBW.Transparent.
    /// </summary>
    ColorRGBW _rgb = new ColorRGBW(0, 0, 0);

    /// <summary>
    /// Field initializers run first, then the constructor sets the working defaults: playing
    /// forward, brightness 255, fade 1000 and speed 100 percent.
    /// </summary>
    public LightAnimationState()
    {
        _isPlaying = true;
        _isForwardPlay = true;
        _brightness = 255;
        _fadeDuration = 1000;
        _animationSpeedPerc = 100;
        _rgb = ColorsRGBW.Transparent;
    }

    /// <summary>
    /// Built once by the parameterless constructor. As a plain public static field, any
    /// reassignment or change to it is seen by every reader.
    /// </summary>
    public static LightAnimationState Default = new();

    public bool IsPlaying
    {
        get => _isPlaying;
        set
        {
            if (_isPlaying == value)
                return;
            _isPlaying = value;
            // The field is already updated before the notification is posted, so a getter called
            // before the callback runs already returns the new value.
            UiDispatcher.PostWithWriteLock((object? o) => this.RaisePropertyChanged(nameof(IsPlaying)), null);
        }
    }

    public bool IsForwardPlay
    {
        get => _isForwardPlay;
        set
        {
            if (_isForwardPlay == value)
                return;
            _isForwardPlay = value;
            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(IsForwardPlay));
                    // IsBackwardPlay is computed from this flag, so it has to be notified as well,
                    // or bound views would keep showing the old direction.
                    this.RaisePropertyChanged(nameof(IsBackwardPlay));
                }, null);
        }
    }

    public bool IsBackwardPlay
    {
        get => !IsForwardPlay;
    }

    public byte Brightness
    {
        get => _brightness;
        set
        {
            if (_brightness == value)
                return;
            _brightness = value;

            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(Brightness));
                    this.RaisePropertyChanged(nameof(BrightnessDbl));
                    this.RaisePropertyChanged(nameof(BrightnessPercReadonly));
                }, null);
        }
    }

    public double BrightnessDbl
    {
        // Maps 0–255 onto 0.0–1.0; for example, 51 gives 0.2.
        get => (double)Brightness / (double)byte.MaxValue;
        // The cast truncates rather than rounds: 0.5 gives 127.5, which is stored as 127 and reads
        // back as about 0.498.
        set => Brightness = (byte)(value * byte.MaxValue);
    }

    public double BrightnessPercReadonly
    {
        // Full brightness 255 gives 1.0, which is shown as 100.0.
        get => BrightnessDbl * 100.0;
    }

    public int AnimationSpeedPerc
    {
        get => _animationSpeedPerc;
        set
        {
            if (_animationSpeedPerc == value)
                return;
            _animationSpeedPerc = value;
            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(AnimationSpeedPerc));
                    this.RaisePropertyChanged(nameof(AnimationSpeedDblPerc));
                    this.RaisePropertyChanged(nameof(AnimationSpeedIntPercReadonly));
                }, null);
        }
    }

    public double AnimationSpeedDblPerc
    {
        // The value is stored as whole percent, so 150 reads as 1.5.
        get => (double)AnimationSpeedPerc / 100.0;
        // The product passes through a byte before it reaches the int property; for example, 1.25
        // becomes 125.
        set => AnimationSpeedPerc = (byte)(value * 100);
    }

    public int AnimationSpeedIntPercReadonly
    {
        get => (int)(AnimationSpeedDblPerc * 100);
    }

    public long FadeDuration
    {
        get => _fadeDuration;
        set
        {
            if (_fadeDuration == value)
                return;
            _fadeDuration = value;
            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(FadeDuration));
                    this.RaisePropertyChanged(nameof(FadeDurationInt));
                    this.RaisePropertyChanged(nameof(FadeDurationIntReadonly));
                }, null);
        }
    }

    public int FadeDurationInt
    {
        // The long is narrowed with a cast, so only durations within int range read back
        // unchanged.
        get => (int)FadeDuration;
        set => FadeDuration = value;
    }

    public int FadeDurationIntReadonly
    {
        get => (int)FadeDuration;
    }

    public ColorRGBW RGB => _rgb;

    public int Red
    {
        get => _rgb.R;
        set
        {
            // Compares the stored byte with the int argument. An equal value skips both the
            // rebuild and the notifications.
            if (_rgb.R == value)
                return;
            // A channel can't be set in place, so the whole colour is rebuilt from the new red,
            // cast to byte, plus the current G, B and W.
            _rgb = new ColorRGBW((byte)value, RGB.G, RGB.B, RGB.W);

            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    // RGB is raised alongside the channel because it exposes the combined colour
                    // that just changed.
                    this.RaisePropertyChanged(nameof(RGB));
                    this.RaisePropertyChanged(nameof(Red));
                    this.RaisePropertyChanged(nameof(RedReadonly));
                }, null);
        }
    }

    public int RedReadonly
    {
        get => RGB.R;
    }

    public int Green
    {
        get => _rgb.G;
        set
        {
            if (_rgb.G == value)
                return;

            // Same rebuild as Red, keeping the current R, B and W.
            _rgb = new ColorRGBW(RGB.R, (byte)value, RGB.B, RGB.W);

            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(RGB));
                    this.RaisePropertyChanged(nameof(Green));
                    this.RaisePropertyChanged(nameof(GreenReadonly));
                }, null);
        }
    }

    public int GreenReadonly
    {
        get => RGB.G;
    }

    public int Blue
    {
        get => _rgb.B;
        set
        {
            if (_rgb.B == value)
                return;
            _rgb = new ColorRGBW(RGB.R, RGB.G, (byte)value, RGB.W);

            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(RGB));
                    this.RaisePropertyChanged(nameof(Blue));
                    this.RaisePropertyChanged(nameof(BlueReadonly));
                }, null);
        }
    }

    public int BlueReadonly
    {
        get => RGB.B;
    }

    public int White
    {
        get => (int)_rgb.W;
        set
        {
            if (_rgb.W == value)
                return;
            // Same rebuild as Red, keeping the current R, G and B.
            _rgb = new ColorRGBW(RGB.R, RGB.G, RGB.B, (byte)value);

            UiDispatcher.PostWithWriteLock(
                (object? o) =>
                {
                    this.RaisePropertyChanged(nameof(RGB));
                    this.RaisePropertyChanged(nameof(White));
                    this.RaisePropertyChanged(nameof(WhiteReadonly));
                }, null);
        }
    }

    public int WhiteReadonly
    {
        get => RGB.W;
    }

    public LightAnimationState Clone()
    {
        // Starts from the constructor defaults and copies through the public setters. Only values
        // that differ from those defaults post notifications on the new object.
        LightAnimationState ret = new();
        ret.IsPlaying = IsPlaying;
        ret.IsForwardPlay = IsForwardPlay;
        ret.Brightness = Brightness;
        ret.FadeDuration = FadeDuration;
        ret.AnimationSpeedPerc = AnimationSpeedPerc;
        // The colour is assigned straight to the field. This bypasses the four channel setters
        // along with their rebuilds and notifications.
        ret._rgb = _rgb;
        return ret;
    }

    // Names the LightEffectSettings callers use (joined from src/LightEffectSettings.cs).
    public LightEffectSettings Duplicate() => Clone();
}
