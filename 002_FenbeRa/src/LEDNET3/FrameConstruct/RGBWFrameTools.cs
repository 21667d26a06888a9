/*
 * Blackens pixels of an RGBW frame in place, either across every strip of every distributor or
 * over a range of LEDs on one strip of the first distributor.
 */
using FenbeRa.Performance;
using System;

namespace FenbeRa.LEDNET3.FrameConstruct
{
    public class RGBWFrameTools
    {
        public static void MakeBlack(RGBWFrame frame)
        {
            foreach (RGBWDistributor _distributor in frame.Distributors)
            {
                _distributor.Strips.ForEach(_strip =>
                {
                    // Strips without a pixel array are skipped instead of failing.
                    if (_strip.Pixels == null)
                    {
                        return;
                    }
                    for (int i = 0; i < _strip.Pixels.Length; i++)
                    {
                        _strip.Pixels[i].Set(0, 0, 0);
                    }
                });
            }
        }

        public static void MakeBlackForOutputLeds(RGBWFrame frame, int outputIndex, int ledsStart, int ledsEnd)
        {
            // Only the first distributor is used, and an empty Distributors list makes this index
            // throw. An outputIndex outside the strip list returns without any change.
            RGBWDistributor _distributor = frame.Distributors[0];
            if (outputIndex < 0 || _distributor.Strips.Count <= outputIndex)
            {
                return;
            }
            RGBWStrip _strip = _distributor.Strips[outputIndex];
            if (_strip.Pixels == null)
            {
                return;
            }
            // A pixel array shorter than ledsEnd is replaced by one of length ledsEnd that keeps
            // the old pixels. For example, length 10 with ledsStart 8 and ledsEnd 12 gives a
            // 12-entry array, and then entries 8 to 11 are blackened.
            if (_strip.Pixels.Length < ledsEnd)
            {
                ColorRGBW[] _NewColors = new ColorRGBW[ledsEnd];
                Array.Copy(_strip.Pixels, _NewColors, _strip.Pixels.Length);
                _strip.Pixels = _NewColors;
            }
            for (int i = ledsStart; i < ledsEnd; i++)
            {
                _strip.Pixels[i].Set(0, 0, 0);
            }
        }
    }
}
