/*
 * Fills a frame's RGBW buffer from a mapping engine's outputs and collects every output into one
 * distributor. When all of an output's strips have the same channel count, its pixels pass through
 * unchanged. Otherwise the channel values of all LEDs are packed end to end into four-slot RGBW
 * entries.
 */
using System.Collections.Generic;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;

public sealed class RgbwOutputBuilder
{
    public void BuildRgbwFrame(EthernetMapping engine, FrameState frame, bool forceInsertIfNoLEDs)
    {
        // The buffer is created lazily and then cleared, so outputs from an earlier call do not
        // pile up.
        if (frame.GetRgbwFrame() == null)
            frame.SetRgbwFrame(new RGBWFrame());

        frame.GetRgbwFrame().Clear();

        var rgbwData = new RGBWDistributor { OutputIndex = 0 };
        // Processing stops at whichever limit is lower, the engine's output count or the frame's
        // selected index.
        for (var outputIndex = 0; outputIndex < engine.Outputs.Count && outputIndex < frame.GetSelectedIndex(); outputIndex++)
        {
            var output = engine.Outputs[outputIndex];
            // If forceInsertIfNoLEDs is set and an output has no strips, min stays 999 and max
            // stays 1. The repack branch then adds an empty pixel array for it, provided
            // ActivePrograms returns non-null.
            if (!forceInsertIfNoLEDs && output.Strips.Count == 0)
                continue;

            // Tracks the smallest and largest channel counts. For strips with 3 and 3, both are 3
            // and the pixels pass through. For 3 and 4, they differ and the pixels are repacked.
            var maxNumberOfChannels = 999;
            var theLargestNumberOfChannels = 1;
            foreach (var strip in output.Strips)
            {
                if (strip.OutputChannels.ChannelsCount < maxNumberOfChannels)
                    maxNumberOfChannels = strip.OutputChannels.ChannelsCount;
                if (theLargestNumberOfChannels < strip.OutputChannels.ChannelsCount)
                    theLargestNumberOfChannels = strip.OutputChannels.ChannelsCount;
            }

            if (maxNumberOfChannels == theLargestNumberOfChannels) // Export 
            {
                var theUsedNumberOfChannelsOnExport = theLargestNumberOfChannels;
                var pixels = output.ActivePrograms(frame);
                if (pixels != null)
                    rgbwData.Strips.Add(new RGBWStrip
                    {
                        StripIndex = (ushort)outputIndex,
                        UsedNumberOfChannelsOnExport = theUsedNumberOfChannelsOnExport,
                        Type = output.StripType.Type,
                        Pixels = pixels
                    });
            }
            else // Fix number of channels
            {
                var pixels = output.ActivePrograms(frame);
                if (pixels != null)
                {
                    // LEDs of 3, 3 and 4 channels give 10 values: two full entries plus one
                    // holding R and G. Any channel beyond the fourth contributes 0.
                    var rgbw = new List<ColorRGBW>();
                    var rgbw1 = new ColorRGBW();

                    var wCnt = 0;
                    var pixelCounter = 0;
                    for (var i = 0; i < output.Strips.Count; i++)
                    {
                        var strip = output.Strips[i];
                        var stripChannelCount = strip.OutputChannels.ChannelsCount;
                        for (var j = 0; j < strip.LEDsCount; j++)
                        {
                            // The break only leaves this strip's LED loop. Each later strip then
                            // breaks again at once.
                            if (pixelCounter >= pixels.Length) break; // Safety check

                            var pixel = pixels[pixelCounter++];
                            for (var k = 0; k < stripChannelCount; k++)
                            {
                                byte value = 0;
                                switch (k)
                                {
                                    case 0: value = pixel.R; break;
                                    case 1: value = pixel.G; break;
                                    case 2: value = pixel.B; break;
                                    case 3: value = pixel.W; break;
                                }

                                switch (wCnt)
                                {
                                    case 0: rgbw1.R = value; break;
                                    case 1: rgbw1.G = value; break;
                                    case 2: rgbw1.B = value; break;
                                    case 3: rgbw1.W = value; break;
                                }

                                wCnt++;
                                if (wCnt == 4)
                                {
                                    rgbw.Add(rgbw1);
                                    rgbw1 = new ColorRGBW();
                                    wCnt = 0;
                                }
                            }
                        }
                    }

                    // Flushes a partial last group. Its unfilled slots keep the values of a
                    // freshly constructed ColorRGBW.
                    if (wCnt > 0)
                        rgbw.Add(rgbw1); // Final add

                    // UsedNumberOfChannelsOnExport is not set here, so it keeps RGBWStrip's
                    // default value.
                    rgbwData.Strips.Add(new RGBWStrip
                    {
                        StripIndex = (ushort)outputIndex, Type = output.StripType.Type, Pixels = rgbw.ToArray()
                    });
                }
            }
        }

        // A single distributor with OutputIndex 0 carries all of this call's outputs.
        frame.GetRgbwFrame().AddOutput(rgbwData);
    }
}
