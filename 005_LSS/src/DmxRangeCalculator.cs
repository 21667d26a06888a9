/*
 * Works out which consecutive Art-Net universes a strip's channel data fills, starting at the
 * strip's universe and start DMX address. It also reports the address of the last channel used in
 * the final universe. Channel counts of 1 to 4 are supported, and any other count throws.
 */
using System.Collections.Generic;
using System;

public static class DmxRangeCalculator
{
    // Method for the Artnet - Strip - Device 
    // Calculate all artnet universes for a strip
    public static List<uint> GetUniverses(ArtNetStrip strip, int p_ledOffset, out uint addressEnd)
    {
        addressEnd = 0;
        int ledCount, ledCount_1;
        List<uint> universes = new List<uint>();

        // The count reduced here is channels, three per LED. Each pass fills the rest of one
        // universe from address, then continues at address 0 of the next. For example, 200 LEDs
        // from address 0 make 600 channels: the first universe holds 512, the second holds the
        // remaining 88, and addressEnd is 87.
        if (strip.GetOutputChannels().ChannelsCount == 3)
        {
            // Color Type is RGB
            uint universe = strip.GetUniverse();
            ushort address = strip.GetStartDmxAddress();
            int pixelsPerUniversFirst;

            ledCount = (p_ledOffset * 3);
            while (ledCount > 0)
            {
                universes.Add(universe);
                // The amount of pixels this universe can contain
                pixelsPerUniversFirst = 0;
                // With skip-last-2 on, only addresses below 510 are filled, so each universe holds
                // two channels fewer.
                if (strip.GetSkipLast2Channels())
                {
                    pixelsPerUniversFirst = 510 - address;
                }
                else
                {
                    pixelsPerUniversFirst = 512 - address;
                }
                
                if (pixelsPerUniversFirst >= ledCount)
                {
                    addressEnd = (uint)(address + ledCount - 1);
                }
                
                // Preset Variables for the next Universe
                ledCount -= pixelsPerUniversFirst;
                address = 0;
                universe++;
            }
            return universes;
        }

        // Same walk, without the skip-last-2 option. For example, 4 channels and 100 LEDs from
        // address 10 give 400 channels and a capacity of 502, so one universe is used and
        // addressEnd is 409. A count of zero or less adds no universe and leaves addressEnd at 0.
        if (strip.GetOutputChannels().ChannelsCount == 1 ||
            strip.GetOutputChannels().ChannelsCount == 2 ||
            strip.GetOutputChannels().ChannelsCount == 4)
        {
            uint universe = strip.GetUniverse();
            ushort address = strip.GetStartDmxAddress();

            ledCount_1 = p_ledOffset * strip.GetOutputChannels().ChannelsCount;
            while (ledCount_1 > 0)
            {
                universes.Add(universe);
                // The amount of pixels this universe can contain
                int ledsPerUniverse = 0;
                ledsPerUniverse = 512 - address;

                if (ledsPerUniverse >= ledCount_1)
                {
                    addressEnd = (uint)(address + ledCount_1 - 1);
                }

                // Preset Variables for the next Universe
                ledCount_1 -= ledsPerUniverse;
                address = 0;
                universe++;
            }
            return universes;
        }

        throw new Exception("ArtNetStripUtils - Unsupported number of color channels.");
    }
}
