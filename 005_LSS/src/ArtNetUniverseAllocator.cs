/*
 * Works out which consecutive Art-Net DMX universes a pixel strip spans, and returns through top
 * the last channel it uses in the final universe; DmxRangeCalculator is an alias for the same
 * class. A pixel count of 0 gives an empty list with top 0.
 */
global using DmxRangeCalculator = ArtNetUniverseAllocator;
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using LSS.GUI;
using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils.KeyboardUtils;

using System.Drawing.Drawing2D;
using FenbeRa.Xml;

public static class ArtNetUniverseAllocator
{
    public static List<uint> AllocateUniverses(ArtNetStrip stripTerm, int pixelCount, out uint top)
    {
        top = 0;

        var dmxUniverses = new List<uint>();
        // Three-channel strips may leave the last two channels of each universe unused; the 1, 2
        // and 4 channel case below always fills each universe up to 512.
        if (stripTerm.GetOutputChannels().ChannelsCount == 3)
        {
            var startUniverse = stripTerm.GetUniverse();
            var startUniverseChannel510 = stripTerm.GetStartAddress();
            var channelCount = pixelCount * 3;
            // Example: start address 500 and 10 pixels give 30 channels. Without skipping, the
            // first universe holds 12, leaving 18; the next starts at 0 and ends at top 17, so two
            // universes are used. With skipping, the first holds 10 and top becomes 19.
            while (channelCount > 0)
            {
                dmxUniverses.Add(startUniverse);
                int pixelsInUniverse = 0;
                if (stripTerm.GetSkipLast2Channels() == true)
                {
                    pixelsInUniverse = (510 - startUniverseChannel510);
                }
                else
                    pixelsInUniverse = (512 - startUniverseChannel510);

                if (pixelsInUniverse >= channelCount)
                    top = (uint)(startUniverseChannel510 + channelCount - 1);

                channelCount -= pixelsInUniverse;

                // Only the first universe begins at the strip's start address; every later one
                // starts at channel 0.
                startUniverseChannel510 = 0;


                startUniverse++;
            }

            return dmxUniverses;
        }
        else if (stripTerm.GetOutputChannels().ChannelsCount == 1 || stripTerm.GetOutputChannels().ChannelsCount == 2 || stripTerm.GetOutputChannels().ChannelsCount == 4)
        {
            var startUniverse = stripTerm.GetUniverse();
            var startUniverseChannel = stripTerm.GetStartAddress();
            var channelCount = pixelCount * stripTerm.GetOutputChannels().ChannelsCount;
            while (channelCount > 0)
            {
                dmxUniverses.Add(startUniverse);
                int channelsInUniverse = 0; ;
                channelsInUniverse = (512 - startUniverseChannel);

                if (channelsInUniverse >= channelCount)
                    top = (uint)(startUniverseChannel + channelCount - 1);

                channelCount -= channelsInUniverse;

                startUniverseChannel = 0;


                startUniverse++;
            }

            return dmxUniverses;
        }
        else
            throw new Exception("ArtNetStripUtils - Unsupported number of color channels.");
    }
}
