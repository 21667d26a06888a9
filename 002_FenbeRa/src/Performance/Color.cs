namespace FenbeRa.Performance
{
    /// <summary>
    /// Plain ARGB color, each channel 0..255, with writable channels (ColorUtils changes them in
    /// place). ColorRGBW converts to and from it, and the XML files save it as R, G, B and A.
    /// </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(a, r, g, b);
        }
    }
}
