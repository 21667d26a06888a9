using System;
using System.Diagnostics.SymbolStore;


using SkiaSharp;
using FenbeRa.Mathematics;


namespace FenbeRa.Performance
{
    /// <summary>
    /// Five-channel light color: R, G, B, the separate white emitter W, and alpha A, each 0..255.
    /// Conversions from other color types set W to 0, and conversions back to them drop W, so W
    /// survives only between ColorRGBW values.
    /// </summary>
    public struct ColorRGBW
    {
        public byte R;
        public byte G;
        public byte B;
        public byte W; //white channel.
        public byte A;

        /// <summary>
        /// These channel indices are used by SetChannel, GetChannel and ColorOrder. Those two
        /// methods handle only 0..3, so SetChannel ignores AOrder and GetChannel returns 0 for it.
        /// </summary>
        public const int ROrder = 0;
        public const int GOrder = 1;
        public const int BOrder = 2;
        public const int WOrder = 3;
        public const int AOrder = 4;

        public enum ColorOrder
        {
            R =  ROrder,
            G =  GOrder,
            B =  BOrder,
            W =  WOrder,
            A =  AOrder
        }
        
        
        /// <summary>
        /// Every other constructor chains here, so unset channels start at 0 and A starts at 255
        /// (opaque). default(ColorRGBW) and new array elements skip this constructor and have A =
        /// 0.
        /// </summary>
        public ColorRGBW()
        {
            R = 0;
            G = 0;
            B = 0;
            W = 0;
            A = 0;

            R = 0;
            G = 0;
            B = 0;
            W = 0;
            A = 255;
        }
        /// <summary>
        /// W is set to 0 because the source type has no white channel.
        /// </summary>
        public ColorRGBW(Color c) : this()
        {
            
            R = c.R;
            G = c.G;
            B = c.B;
            W = 0;
            A = c.A;

        }

        public ColorRGBW(System.Drawing.Color c) : this()
        {
            R = (byte)c.R;
            G = (byte)c.G;
            B = (byte)c.B;
            W = (byte)0;
            A = c.A;
        }

        public ColorRGBW(Avalonia.Media.Color color) : this()
        {
            R = (byte)color.R;
            G = (byte)color.G;
            B = (byte)color.B;
            W = (byte)0;
            A = (byte)color.A;
        }


        public ColorRGBW(ColorRGBW color) : this()
        {
            R = color.R;
            G = color.G;
            B = color.B;
            W = color.W;
            A = color.A;

        }

        /// <summary>
        /// A is forced to 255 here and in the four-channel overload. Only the five-argument form
        /// sets alpha.
        /// </summary>
        public ColorRGBW(byte r, byte g, byte b) : this()
        {
            R = r;
            G = g;
            B = b;
            W = 0;
            A = 255;
        }

        public ColorRGBW(byte r, byte g, byte b, byte w) : this()
        {
            R = r;
            G = g;
            B = b;
            W = w;
            A = (byte)255;
        }

        /// <summary>
        /// Creates a new ColorRGBW with R, G, B, W and A specified.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="w"></param>
        /// <param name="a"></param>
        public ColorRGBW(byte r, byte g, byte b, byte w, byte a) : this()
        {
            R = r;
            G = g;
            B = b;
            W = w;
            A = a;
        }

        /// <summary>
        /// The text is trimmed and then parsed with SKColor.TryParse. Null, empty or blank text
        /// throws ArgumentException, and text the parser rejects throws FormatException. W is
        /// always 0, and A comes from the parsed color.
        /// </summary>
        public ColorRGBW(string colorStr) : this()
        {
            if (string.IsNullOrWhiteSpace(colorStr))
            {
                throw new ArgumentException($"ColorRGBW cannot be created from empty string", nameof(colorStr));
            }

            colorStr = colorStr.Trim();

            if(!SKColor.TryParse(colorStr, out SKColor result))
            {
                throw new FormatException($"Color string {colorStr} is not in the correct format.");
            }

            R = result.Red;
            G = result.Green;
            B = result.Blue;
            W = 0;
            A = result.Alpha;
        }

        #region Methods

        /// <summary>
        /// Interpolates between two ColorRGBW values, channel by channel (R, G, B, W and A).
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="t">Parameter from 0 to 1.</param>
        /// <returns></returns>
        public static ColorRGBW LinearInterpolation(ColorRGBW c1, ColorRGBW c2, float t)
        {
            // Each interpolated channel is cast straight to byte, which truncates. A result of
            // 127.9 becomes 127, so channels round down rather than to the nearest value.
            float f1, f2, f3, f4, f5;

            f1 = MathUtils.LinearInterpolation(c1.R, c2.R, t);
            f2 = MathUtils.LinearInterpolation(c1.G, c2.G, t);
            f3 = MathUtils.LinearInterpolation(c1.B, c2.B, t);
            f4 = MathUtils.LinearInterpolation(c1.W, c2.W, t);
            f5 = MathUtils.LinearInterpolation(c1.A, c2.A, t);

            return new ColorRGBW((byte)f1, (byte)f2, (byte)f3, (byte)f4, (byte)f5);
        }

        /// <summary>
        /// If this ColorRGB is all zeros (black), returns true.
        /// </summary>
        public bool IsBlack
        {
            get
            {
                // A is not checked, so a fully transparent color with zero R, G, B and W still
                // counts as black.
                return ((R == 0) && (B == 0) && (G == 0) && (W == 0));
            }
        }

        /// <summary>
        /// Gets the Hue from RGB.  Does not take W into account.
        /// </summary>
        public float Hue
        {
            get
            {
                float hue, saturation; // result

                // This is the standard HSV hue in degrees, from 0 up to but not including 360.
                // Example: (255, 128, 0) gives cmax = rf = 1, cmin = 0 and hue = (0.502 - 0) / 1 *
                // 60 ≈ 30.1. Grays, including black, return 0.
                float rf = this.R / 255.0f;
                float gf = this.G / 255.0f;
                float bf = this.B / 255.0f;

                float cmin = Math.Min(Math.Min(rf, gf), bf);
                float cmax = Math.Max(Math.Max(rf, gf), bf);

                hue = 0.0f;

                // A zero range means R = G = B, and skipping the division avoids dividing by zero.
                if ((cmax - cmin) != 0)
                {
                    // Ties go to the first test: when R and G share the maximum, the red formula
                    // is used.
                    if (cmax == rf)
                    {
                        hue = (gf - bf) / (cmax - cmin);
                    }
                    else if (cmax == gf)
                    {
                        hue = 2f + (bf - rf) / (cmax - cmin);
                    }
                    else if (cmax == bf)
                    {
                        hue = 4f + (rf - gf) / (cmax - cmin);
                    }

                    hue *= 60;
                    // Only the red branch can go negative (when G < B). Adding 360 maps it into
                    // range, so -60 becomes 300.
                    if (hue < 0.0f)
                    {
                        hue += 360;
                    }
                }

                return hue;
            }
        }

        /// <summary>
        /// Gets the Hue, taking W into account (W = 0.0 degrees).
        /// </summary>
        public float HueWithW
        {
            get
            {
                float rf = this.R / 255.0f;
                float gf = this.G / 255.0f;
                float bf = this.B / 255.0f;
                float wf = this.W / 255.0f;

                float cmax = Math.Max(Math.Max(Math.Max(rf, gf), bf), wf);

                // W must strictly exceed every RGB channel to force hue 0. On a tie, the RGB hue
                // is returned.
                if ((cmax == wf) &&
                        (wf > rf) &&
                        (wf > gf) &&
                    (wf > bf))
                {
                    return 0.0f;
                }
                return Hue;
            }
        }

        /// <summary>
        /// Gets saturation value without taking W into account.
        /// </summary>
        public float Saturation
        {
            get
            {
                float hue, saturation; // result

                float rf = this.R / 255.0f, gf = this.G / 255.0f, bf = this.B / 255.0f;
                float cmin = Math.Min(Math.Min(rf, gf), bf);
                float cmax = Math.Max(Math.Max(rf, gf), bf); 

                saturation = 0.0f;

                if (cmax != 0)
                {
                    // Example: (200, 100, 100) gives 1 - 0.392 / 0.784 = 0.5. Any color with one
                    // zero channel and one nonzero channel gives 1.
                    saturation = 1.0f - (cmin / cmax);
                }

                return saturation;
            }
        }

        /// <summary>
        /// Gets saturation value taking W into account.
        /// </summary>
        public float SaturationWithW
        {
            get
            {
                float hue, saturation;

                float rf = this.R / 255.0f;
                float gf = this.G / 255.0f;
                float bf = this.B / 255.0f;
                float wf = this.W / 255.0f;

                float cmin = Math.Min(Math.Min(rf, gf), bf);
                
                float cmax = Math.Max(Math.Max(rf, gf), bf);

                saturation = 0.0f;

                if (cmax != 0)
                {
                    saturation = 1.0f - (cmin / cmax);
                }

                // The RGB saturation is scaled down by how far W exceeds the RGB maximum. Example:
                // RGB (200, 0, 0) with W = 255 gives 1 * 0.784 / 1 ≈ 0.78. When W does not exceed
                // the RGB maximum, the result equals Saturation.
                float m = Math.Max(cmax, wf);
                // This is reached only when R, G, B and W are all zero.
                if (m == 0)
                {
                    return 0.0f;
                }

                return saturation * (cmax / m);
            }
        }

        /// <summary>
        /// Gets the maximum channel of RGB.
        /// </summary>
        public float Value
        {
            get
            {
                //Can just return max channel value.
                float rf = this.R / 255.0f, gf = this.G / 255.0f, bf = this.B / 255.0f;

                return Math.Max(Math.Max(rf, gf), bf);
            }
        }

        /// <summary>
        /// Gets the value, taking W into account.
        /// </summary>
        public float ValueWithW
        {
            get
            {
                float rf = this.R / 255.0f;
                float gf = this.G / 255.0f;
                float bf = this.B / 255.0f;
                float wf = this.W / 255.0f;

                return Math.Max(Math.Max(Math.Max(rf, gf), bf), wf);
            }
        }



        /// <summary>
        /// This gives the same result as ToSKColor, and W is dropped.
        /// </summary>
        public SKColor ToWindowsMediaColor()
        {
            return new SKColor(
                        this.R,
                        this.G,
                        this.B,
                        this.A);
        }


        /// <summary>
        /// W is set to 0 because SKColor has no white channel.
        /// </summary>
        public static ColorRGBW FromWindowsMediaColor(SKColor color)
        {
            return new ColorRGBW(color.Red,
                                color.Green,
                                color.Blue,
                                0,
                                color.Alpha);
        }

        /// <summary>
        /// W is dropped.
        /// </summary>
        public Color ToSoltetixColor()
        {
            return Color.FromArgb(this.A, this.R, this.G, this.B);
        }

        public SKColor ToSKColor()
        {
            return new SKColor(R, G, B, A);
        }

        public static ColorRGBW FromSoltetixColor(Color c)
        {
            return new ColorRGBW(c.R, c.G, c.B, 0, c.A);
        }

        /// <summary>
        /// Converts this ColorRGBW to a System.Drawing.Color.
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Color ToDrawingColor()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        /// <summary>
        /// Creates a UInt32 number (4 bytes) representing RGBA in order.
        /// </summary>
        /// <returns></returns>
        public uint ToUInt32RGBA()
        {
            // BitConverter uses the machine byte order. On little-endian hardware R lands in the
            // lowest byte: R | G << 8 | B << 16 | A << 24. W is not included.
            byte[] a = new byte[4] { R, G, B, A };
            return BitConverter.ToUInt32(a, 0);
        }


        /// <summary>
        /// If all channel values R, G, B, W and A are equivalent, returns true.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(ColorRGBW left, ColorRGBW right)
        {
            // All five channels must match, so colors that differ only in W or in A are unequal.
            return (left.A == right.A) &&
                (left.R == right.R) &&
                (left.G == right.G) &&
                (left.B == right.B) &&
                (left.W == right.W);
        }

        /// <summary>
        /// Compares two color values including ColorRGBW.W value.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(ColorRGBW left, ColorRGBW right)
        {
            return (left.A != right.A) ||
                (left.R != right.R) ||
                (left.G != right.G) ||
                (left.B != right.B) ||
                (left.W != right.W);
        }

        /// <summary>
        /// Returns true if all channel values R, G, B, W and A are equivalent.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            // A boxed value of any other type is never equal, even SKColor or System.Drawing.Color
            // with the same channels.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            return ((ColorRGBW)obj) == this;
        }

        /// <summary>
        /// Color hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sets the numeric value of a channel using an index.  0 = ROrder, 1 = GOrder,
        /// 2 = BOrder, 3 = WOrder.  Any other index is ignored.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetChannel(int index, byte value)
        {
            if(index == ROrder)
            {
                R = value;
                return;
            }

            if(index == GOrder)
            {
                G = value;
                return;
            }

            if(index == BOrder)
            {
                B = value;
                return;
            }

            if (index == WOrder)
            {
                W = value;
                return;
            }
        }

        /// <summary>
        /// Uses order indices R = 0, G = 1, B = 2 and W = 3.  Returns 0 for
        /// any other value.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte GetChannel(int index)
        {
            if (index == ROrder)
            {
                return R;
            }

            if (index == GOrder)
            {
                return G;
            }

            if (index == BOrder)
            {
                return B;
            }

            if (index == WOrder)
            {
                return W;
            }

            return 0;
        }


        /// <summary>
        /// Sets red, green, blue values.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        public void Set(byte r, byte g, byte b)
        {
            // This overload also resets W to 0 and A to 255, so it replaces the whole color rather
            // than only RGB.
            R = r;
            G = g;
            B = b;
            W = 0;
            A = 255;
        }

        /// <summary>
        /// Sets red, green, blue, white values.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="w"></param>
        public void Set(byte r, byte g, byte b, byte w)
        {
            // A is reset to 255.
            R = r;
            G = g;
            B = b;
            W = w;
            A = 255;
        }


        /// <summary>
        /// Sets red, green, blue, white and alpha values.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="w"></param>
        /// <param name="a"></param>
        public void Set(byte r, byte g, byte b, byte w, byte a)
        {
            R = r;
            G = g;
            B = b;
            W = w;
            A = a;
        }

        public static ColorRGBW FromHSV(float hue, float saturation, float value)
        {

            // Hue is in degrees. hi is the 60-degree sector and f is the fraction within it, so
            // hue 360 wraps to sector 0 and returns red. Saturation and value are expected in 0..1
            // and are used as given.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            float f = (hue / 60) - (float)Math.Floor(hue / 60);

            value = value * 255;

            // Convert.ToInt32 rounds to nearest, with ties going to even. Example: hue 30,
            // saturation 1, value 1 gives hi = 0, f = 0.5, v = 255, p = 0 and t = round(127.5) =
            // 128, so the result is (255, 128, 0).
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - (f * saturation)));
            int t = Convert.ToInt32(value * (1 - ((1 - f) * saturation)));

            // Every branch uses the three-argument constructor, so W is 0 and A is 255.
            if (hi == 0)
                return new ColorRGBW((byte)v, (byte)t, (byte)p);
            else if (hi == 1)
                return new ColorRGBW((byte)q, (byte)v, (byte)p);
            else if (hi == 2)
                return new ColorRGBW((byte)p, (byte)v, (byte)t);
            else if (hi == 3)
                return new ColorRGBW((byte)p, (byte)q, (byte)v);
            else if (hi == 4)
                return new ColorRGBW((byte)t, (byte)p, (byte)v);
            else
                return new ColorRGBW((byte)v, (byte)p, (byte)q);
        }

        /// <summary>
        /// Converts the value in HSV to an RGBW value, moving the common component of RGB into W.
        /// Neutral (grayscale) colors are kept in the RGB channels.
        /// </summary>
        /// <param name="hue"></param>
        /// <param name="saturation"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ColorRGBW FromHSVWithW(float hue, float saturation, float value)
        {
            // Neutral grays stay in R, G and B because useWhiteChannelForNeutral is false here.
            return FromHSVWithW(hue, saturation, value, false);
        }

        /// <summary>
        /// Convert RGBW to HSV 4-value representation used by FromHSV4_RGBW.
        /// Returns h1, h2, h3 each normalized to [0,1] and saturation/value in [0,1].
        /// Inputs: R,G,B,W bytes (0..255).
        /// This inverts the FromHSV4_RGBW mapping as closely as practical.
        /// </summary>
        public void ToHSV4_RGBW(out float h1, out float h2, out float h3, out float saturation, out float value)
        {
            // normalize to [0,1]
            double rf = R / 255.0;
            double gf = G / 255.0;
            double bf = B / 255.0;
            double wf = W / 255.0;

            // Recover saturation/value from W/min and max(RGBW)
            double minc = Math.Min(Math.Min(rf, gf), Math.Min(bf, wf));
            // maxc represents value (v)
            double maxc = Math.Max(Math.Max(rf, gf), Math.Max(bf, wf));
            // Both extremes include W. Value is the largest of the four channels, and because the
            // minimum also covers W, a color with any zero channel gets saturation 1. Example:
            // (255, 0, 0, 0) gives value 1 and saturation 1.
            value = (float)maxc;

            if (maxc <= 1e-8)
            {
                // black
                h1 = h2 = h3 = 0f;
                saturation = 0f;
                return;
            }

            // saturation s = 1 - minc / maxc (inverse of s = 1 - w/v)
            saturation = (float)(1.0 - (minc / maxc));

            // c = v - w (range), guard against tiny c
            double crange = maxc - minc;
            // A nonzero color with four equal channels ends here, with saturation 0 and all three
            // angles 0.
            if (crange <= 1e-8)
            {
                // pure white or extremely low color: hue not meaningful
                h1 = h2 = h3 = 0f;
                return;
            }

            // components in [0,1] after dividing by the range
            double x1 = (rf - minc) / crange;
            // After the minimum is subtracted, each x lies in 0..1 and the largest channel's x
            // equals 1.
            double x2 = (gf - minc) / crange;
            double x3 = (bf - minc) / crange;
            double x4 = (wf - minc) / crange;

            // normalize into unit 4-sphere
            double norm = Math.Sqrt(x1 * x1 + x2 * x2 + x3 * x3 + x4 * x4);
            if (norm <= 1e-8)
            {
                h1 = h2 = h3 = 0f;
                return;
            }
            double u0 = x1 / norm;
            double u1 = x2 / norm;
            double u2 = x3 / norm;
            double u3 = x4 / norm;

            // invert hyperspherical mapping:
            // u0 = cos(theta1)
            // u1 = sin(theta1)*cos(theta2)
            // u2 = sin(theta1)*sin(theta2)*cos(theta3)
            // u3 = sin(theta1)*sin(theta2)*sin(theta3)

            double theta1, theta2, theta3;
            // All u values are non-negative, so every angle lands in 0..pi/2 and the clamps only
            // absorb rounding. Example: (255, 0, 0, 0) gives u0 = 1, theta1 = 0 and all three hue
            // outputs 0.
            theta1 = Math.Acos(Math.Clamp(u0, 0.0, 1.0));
            double s1 = Math.Sin(theta1);
            // When sin(theta1) is about 0, the remaining components are about 0 too, so theta2 and
            // theta3 carry no information and 0 is used.
            if (s1 <= 1e-8)
            {
                // arbitrary pick
                theta2 = 0.0;
                theta3 = 0.0;
            }
            else
            {
                theta2 = Math.Acos(Math.Clamp(u1 / s1, 0.0, 1.0));
                double s2 = Math.Sin(theta2);
                if (s2 <= 1e-8)
                {
                    theta3 = 0.0;
                }
                else
                {
                    double a3 = u3 / (s1 * s2);
                    double a2 = u2 / (s1 * s2);
                    // clamp to guard numerical noise
                    a2 = Math.Clamp(a2, 0.0, 1.0);
                    a3 = Math.Clamp(a3, 0.0, 1.0);
                    // Atan2 of the two clamped non-negative components gives theta3 in 0..pi/2
                    // without dividing by a possibly zero a2.
                    theta3 = Math.Atan2(a3, a2);
                    if (theta3 < 0) theta3 += Math.PI / 2.0;
                }
            }

            // normalize each angle to [0,1] by dividing by pi/2 (same scaling as FromHSV4_RGBW)
            double half = Math.PI / 2.0;
            h1 = (float)(theta1 / half); // theta1 in [0,pi/2] -> h1 in [0,1]
            h2 = (float)(theta2 / half); // theta2 in [0,pi/2] -> h2 in [0,1]
            h3 = (float)(theta3 / half); // theta3 in [0,pi/2] -> h3 in [0,1]
        }

        /// <summary>
        /// Convert HSV 4-component hyperspherical representation back to RGBW bytes.
        /// Inputs: h1,h2,h3 in [0,1] (three hue angles normalized as used in ToHSV4_RGBW),
        /// saturation and value in [0,1].
        /// </summary>
        public static ColorRGBW FromHSV4_RGBW(float h1, float h2, float h3, float saturation, float value)
        {
            // clamp inputs for safety
            h1 = Math.Clamp(h1, 0f, 1f);
            h2 = Math.Clamp(h2, 0f, 1f);
            h3 = Math.Clamp(h3, 0f, 1f);
            saturation = Math.Clamp(saturation, 0f, 1f);
            value = Math.Clamp(value, 0f, 1f);

            // Handle near-black output early
            if (value <= 1e-8f)
            {
                // Black output keeps W at 0, and the four-argument constructor sets A to 255.
                return new ColorRGBW(0, 0, 0, 0);
            }

            // basis phases: map hue angle [0,1] back to radians [0, pi/2]
            double halfpi = Math.PI / 2.0;

            // amplitude controlled by value, base by saturation
            double amplitude = value;
            // Every channel ends up between base_ and amplitude. The channel with the largest
            // basis term gets amplitude, and a zero term gets base_. Example: h1 = h2 = h3 = 0,
            // saturation 0.5 and value 1 give base_ 0.5, range 0.5 and the color (255, 128, 128,
            // 128), since Math.Round takes 127.5 to the even 128.
            double base_ = amplitude * (1.0 - saturation);
            double range = amplitude - base_;

            // If range ~ 0 all channels are equal: neutral gray at full value
            if (range <= 1e-8)
            {
                // Unlike FromHSVWithW, zero saturation here lights all four channels, W included,
                // at the same level.
                byte g = (byte)Math.Round(amplitude * 255.0);
                return new ColorRGBW(g, g, g, g);
            }

            // Angles in 0..pi/2 keep every sine and cosine non-negative. The t values are
            // therefore non-negative too, and Math.Abs does not change them.
            double ar1 = h1 * halfpi;
            double ar2 = h2 * halfpi;
            double ar3 = h3 * halfpi;

            // compute basis terms cos(a1), sin(a1)*cos(a2), sin(a1)*sin(a2)*cos(a3), sin(a1)*sin(a2)*sin(a3)
            double ca1 = Math.Cos(ar1);
            double sa1 = Math.Sin(ar1);
            double cos2 = Math.Cos(ar2);
            double sin2 = Math.Sin(ar2);
            double cos3 = Math.Cos(ar3);
            double sin3 = Math.Sin(ar3);

            double t0 = ca1;
            double t1 = sa1 * cos2;
            double t2 = sa1 * sin2 * cos3;
            double t3 = sa1 * sin2 * sin3;

            // find max magnitude among them to scale to [0,1]
            double maxMag = Math.Max(Math.Max(Math.Abs(t0), Math.Abs(t1)), Math.Max(Math.Abs(t2), Math.Abs(t3)));
            if (maxMag <= 1e-8)
            {
                // numerical fallback -> neutral gray
                byte g = (byte)Math.Round(amplitude * 255.0);
                return new ColorRGBW(g, g, g, g);
            }

            // channelCandidate = (t_i / maxMag) * range + base_
            double candR = (t0 / maxMag) * range + base_;
            double candG = (t1 / maxMag) * range + base_;
            double candB = (t2 / maxMag) * range + base_;
            double candW = (t3 / maxMag) * range + base_;

            // Now clamp and convert to bytes
            double rf = Math.Clamp(candR, 0.0, 1.0);
            double gf = Math.Clamp(candG, 0.0, 1.0);
            double bf = Math.Clamp(candB, 0.0, 1.0);
            double wf = Math.Clamp(candW, 0.0, 1.0);

            byte R = (byte)Math.Round(rf * 255.0);
            byte G = (byte)Math.Round(gf * 255.0);
            byte B = (byte)Math.Round(bf * 255.0);
            byte W = (byte)Math.Round(wf * 255.0);

            return new ColorRGBW(R, G, B, W);
        }

        /// <summary>
        /// Converts HSV color triple to an RGBW color. This implementation computes
        /// RGB from HSV color space, decomposes the white component (W) out of RGB to
        /// preserve the original luminance/ intensity, and normalizes the result so
        /// each channel is safely mapped into the displayable range.
        ///
        /// Steps (high level):
        /// 1. Normalize and clamp input values (hue in degrees, saturation and value in [0,1]).
        /// 2. Compute intermediate v, p, q, t (standard HSV to RGB sector formulation).
        /// 3. Select RGB nested in the active sector.
        /// 4. If saturation is very small (near grayscale) handle neutral after scaling by value.
        /// 5. Otherwise compute W = min(R,G,B) and subtract W from RGB so white is allocated
        ///    as a separate channel while preserving perceived luminance/intensity.
        /// 6. Clamp all channels into [0,1], convert to 0..255 bytes and return.
        /// </summary>
        /// <param name="hue">
        /// Hue angle in degrees. Valid range is [0, 360]. If a value < 0 is provided it is
        /// clamped to 0 (simple safety clamp rather than wrapping negative angles). Hue
        /// values outside normal range are wrapped using modulo 360.
        ///
        /// Important: hue is measured in degrees here (not 0..1 range).
        /// </param>
        /// <param name="saturation">
        /// Saturation (0..1). Values outside [0,1] are clamped. 0 = grayscale, 1 = fully
        /// saturated pure hue. Low saturation effectively converts color to neutral
        /// grayscale levels.
        /// </param>
        /// <param name="value">
        /// Value / brightness (0..1). This sets the overall brightness of the resulting
        /// color. Values outside [0,1] are clamped.
        /// </param>
        /// <param name="useWhiteChannelForNeutral">
        /// If true and the final color is a near-neutral (grayscale) result, place the
        /// neutral magnitude into the white channel (W) and keep R/G/B at zero. This
        /// conserves a pure white channel for grayscale tones but may hide white-channel-only
        /// designs. Default is false which yields R/G/B copies for neutral colors.
        /// </param>
        public static ColorRGBW FromHSVWithW(float hue, float saturation, float value, bool useWhiteChannelForNeutral)
        {
            // Clamp/wrap inputs to expected ranges for numerical stability and predictable behavior.
            // Hue is in degrees. Negative values are clamped to 0 (simple safety clamp).
            if (hue < 0) hue = 0;
            // The float remainder keeps the fraction: 360 becomes 0 and 370.5 becomes 10.5.
            hue = hue % 360;

            // Saturation and value are clamped to [0,1].
            saturation = Math.Clamp(saturation, 0.0f, 1.0f);
            value = Math.Clamp(value, 0.0f, 1.0f);

            // Compute the HSV -> RGB intermediate values.
            // These follow the standard HSV -> RGB algorithm that uses the
            // sector (i) and fractional (f) parts of the hue to assign
            // nested RGB components. Variables:
            // - v/p/q/t: candidate RGB intensities derived from value/saturation
            // - i: integer sector index (0..5) determining which r/g/b channel takes v
            // - f: fractional part of hue-sector in [0,1)
            float r1 = hue / 60, r2, r3, r4, r5, r6, r7, r8, r, g, b, w, fract;
            // After wrapping, hue is in [0, 360), so hi is always 0..5 and the default branch
            // below means sector 5.
            int hi = (int)Math.Floor(r1) % 6;
            fract = r1 - (float)Math.Floor(r1);

            // v = value (max channel when fully saturated)
            r = value;

            // p = the minimal channel when we fully desaturate
            r5 = r * (1.0f - saturation);

            // q/t are intermediate weights used in the sector mapping below
            r6 = r * (1.0f - fract * saturation);
            r7 = r * (1.0f - (1.0f - fract) * saturation);

            // Select active r/g/b triple based on the hue sector.
            // This is the standard HSV -> RGB construction using the
            // integer sector index hi.
            switch (hi)
            {
                case 0:
                    r2 = r;  // red channel takes v in sector 0
                    r3 = r7; // green nested mid value
                    r4 = r5; // blue takes minimum (v - saturation*v)
                    break;
                case 1:
                    r2 = r6; // red takes the nested value in sector 1
                    r3 = r;  // green takes v
                    r4 = r5; // blue takes minimum
                    break;
                case 2:
                    r2 = r5; // red is minimal
                    r3 = r;  // green takes v
                    r4 = r7; // blue takes nested middle
                    break;
                case 3:
                    r2 = r5; // red minimal
                    r3 = r6; // green takes nested
                    r4 = r;  // blue takes v
                    break;
                case 4:
                    r2 = r7; // red nested
                    r3 = r5; // green minimal
                    r4 = r;  // blue takes v
                    break;
                default:
                    r2 = r;  // red takes v
                    r3 = r5; // green minimal
                    r4 = r6; // blue nested
                    break;
            }

            // Decompose RGB into white (w) and chromatic parts (r2,r3,r4).
            // w is the min of the three channels; subtracting it leaves the
            // chromatic contribution and preserves perceived luminance by
            // using w as a neutral base.
            if (saturation <= 0.0001f)
            {
                // For extremely low saturation (nearly gray), handle neutral
                // specially: either put the intensity into the white channel
                // (if caller requests) or copy to R/G/B and leave w=0.
                if (useWhiteChannelForNeutral)
                {
                    r2 = 0; r3 = 0; r4 = 0; w = r; // white channel holds neutral magnitude
                }
                else
                {
                    r2 = r; r3 = r; r4 = r; w = 0; // PSEUDO gray stored in RGB, w zero
                }
            }
            else
            {
                // ordinary decomposition: w is the minimum channel, subtracted
                // from RGB so white channel carries the equal component.
                w = Math.Min(r2, Math.Min(r3, r4));
                r2 = r2 - w;
                r3 = r3 - w;
                r4 = r4 - w;
            }

            // Final clamping and normalization to ensure numeric safety
            // Ensure each channel in [0,1]
            r2 = Math.Clamp(r2, 0.0f, 1.0f);
            r3 = Math.Clamp(r3, 0.0f, 1.0f);
            r4 = Math.Clamp(r4, 0.0f, 1.0f);
            w = Math.Clamp(w, 0.0f, 1.0f);

            // Convert normalized channels [0,1] back to integer byte range
            return new ColorRGBW((byte)Math.Round(r2 * 255f),
                                 (byte)Math.Round(r3 * 255f),
                                 (byte)Math.Round(r4 * 255f),
                                 (byte)Math.Round(w * 255f));
        }


        public void Clear()
        {
            // Unlike the Black constants, which keep A = 255, Clear also zeroes alpha and leaves a
            // fully transparent color.
            R = G = B = W = A = 0;
        }


        public void ConvertToRGBPreview()
        {
            //Convert this RGBW color to an RGB color preview using a simple algorithm that only
            //reduces chroma by 1 third and redistributes that value equally to R, G, B.
            //Do not apply to actual lightnig output. 

            if (W == 0)
            {
                // A color without W is returned unchanged rather than scaled by two thirds.
                return;
            }

            //Reduce chroma by a third, distribute W equally to R, G and B.
            int delta = W / 3;

            // The integer math cannot overflow a byte, since the largest case, 2 * 255 / 3 + 255 /
            // 3, is 170 + 85 = 255. Example: (0, 0, 0, 255) previews as (85, 85, 85).
            R = (byte)((2 * R / 3) + delta);
            G = (byte)((2 * G / 3) + delta);
            B = (byte)((2 * B / 3) + delta);
            W = 0;
        }

        /// <summary>
        /// Converts to HSB values from RGB.  W channel unused.
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="b"></param>
        public void ToHSB(out float h, out float s, out float b)
        {

            //// Calculate the HSL info.
            float max, min, j, i, l;
            // b receives (max + min) / 2 and s uses the lightness-based formula, so the outputs
            // are HSL hue, saturation and lightness. Example: (255, 0, 0) gives h = 0, s = 1 and b
            // = 0.5.
            float rf = R / 255.0f;
            float gf = G / 255.0f;
            float bf = B / 255.0f;

            min = rf;
            if (gf < min)
            {
                min = gf;
            }
            if (bf < min)
            {
                min = bf;
            }

            max = rf;
            if (gf > max)
            {
                max = gf;
            }
            if (bf > max)
            {
                max = bf;
            }

            j = max - min;

            b = (max + min) / 2.0f;

            if (max != min)
            {
                if ((max + min) / 2.0f <= 0.5)
                {
                    s = (max - min) / (max + min);
                }
                else
                {
                    s = (max - min) / (2.0f - max - min);
                }
            }
            else
            {
                s = 0.0f;
            }

            h = 0.0f;

            // Comparing the bytes matches max != min, so j is never zero in the divisions below.
            if (R != G || G != B)
            {
                if (rf == max)
                {
                    h = (gf - bf) / j;
                }
                else if (gf == max)
                {
                    h = 2.0f + (bf - rf) / j;
                }
                else if (bf == max)
                {
                    h = 4.0f + (rf - gf) / j;
                }

                h = h * 60.0f;
                if (h < 0.0f)
                {
                    h = h + 360.0f;
                }
            }
        }

        /// <summary>
        /// Recolors this RGBW value by setting the maximum channel to
        /// the maximum channel of the new color passed in and multiplying the current
        /// color channels by the new ColorRGBW channels.  Useful
        /// for maintaining similar intensity but changing the colors of an LED.
        /// </summary>
        /// <param name="color"></param>
        public void Recolor(ColorRGBW color)
        {
            double r1, g1, b1, w1; //This color.
            double r2, g2, b2, w2; //The color to set the max channel to.

            r2 = color.R / 255.0d;
            g2 = color.G / 255.0d;
            b2 = color.B / 255.0d;
            w2 = color.W / 255.0d;

            r1 = this.R / 255.0d;
            g1 = this.G / 255.0d;
            b1 = this.B / 255.0d;
            w1 = this.W / 255.0d;


            // m takes the brightest channel, W included, and replaces all four channels before the
            // multiply. Example: this (200, 50, 0, 0) with color (0, 255, 0, 128) gives about (0,
            // 200, 0, 100).
            double m = Math.Max(Math.Max(r1, g1), Math.Max(b1, w1));

            r1 = m;
            g1 = m;
            b1 = m;
            w1 = m;

            r1 *= r2;
            g1 *= g2;
            b1 *= b2;
            w1 *= w2;


            // The casts truncate, so results round down. A is left unchanged.
            this.R = (byte)(r1 * 255.0d);
            this.G = (byte)(g1 * 255.0d);
            this.B = (byte)(b1 * 255.0d);
            this.W = (byte)(w1 * 255.0d);
        }

        public override string ToString()
        {
            // The output reads like "(255, 128, 0, 0), A: 255".
            return "(" + R.ToString() + ", " + G.ToString() + ", " + B.ToString() + ", " + W.ToString() + "), A: " + A.ToString();
        }

        public string ToRGBWHexStr()
        {
            return "0x" + R.ToString("X") + G.ToString("X") + B.ToString("X") + A.ToString("X");
        }

        #endregion Methods
    }
}
