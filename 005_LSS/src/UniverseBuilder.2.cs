/*
 * Turns the colours of configured strips into DMX channel data and packs it into pooled
 * per-universe packets. BuildUniverses walks the strips, FillStripBytes flattens each strip's
 * colours into four bytes per pixel, and FillUniverses copies the channels the strip uses into
 * packets, spilling into following universes. Packets are taken from packetPool by how many
 * universes the current build has used so far, so the same objects are handed out again on the
 * next build, and FlushAll clears all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

sealed class UniverseBuilder
{
    /// <summary>
    /// Grows to the most universes any single build has used and is never shrunk.
    /// </summary>
    List<StructBuffer> packetPool = new List<StructBuffer>();

    /// <summary>
    /// Scratch bytes shared by every strip in a build; they are cleared before each strip is
    /// filled.
    /// </summary>
    FenbeRa.Performance.ByteArray stripBytes = new FenbeRa.Performance.ByteArray();
    FenbeRa.Performance.IncreasingArray<FenbeRa.Performance.ColorRGBW> colorBuffer = new FenbeRa.Performance.IncreasingArray<FenbeRa.Performance.ColorRGBW>();

    public UniverseBuilder()
    {

    } // func

    /// <summary>
    /// Build the ATEM raw frame(s)
    /// </summary>
    /// <returns>The ATEM raw frames, ordered by universe</returns>
    public List<StructBuffer> BuildUniverses(ControllerSettings settings, LedStripSet strips, byte sequence, List<int> fullPixelStripIds)
    {
        // Keyed by universe, so strips that share a universe write into the same packet.
        Dictionary<uint, StructBuffer> universes = new Dictionary<uint, StructBuffer>();

        // go over every strip transmitting to ATEM
        foreach (ArtNetStrip strip in settings.GetStrips())
        {
            ColorCell colorCell = strips.GetStrips().FirstOrDefault(x => x.iuh() == strip.GetStripId());
            if (colorCell == null)
                continue;

            stripBytes.Clear();
            FillStripBytes(colorCell, stripBytes, strip, fullPixelStripIds.Contains(strip.GetStripId()));

            FillUniverses(stripBytes, strip, sequence, universes);
        }

        // Order dictionary by key and return values
        return universes.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value).Values.ToList();
    }

    void FillUniverses(FenbeRa.Performance.ByteArray data, ArtNetStrip strip, byte sequence, Dictionary<uint, StructBuffer> universes)
    {
        uint currentUniverse = strip.GetUniverse();
        ushort currentDmxAddress = strip.GetStartDmxAddress();

        // dataIndex steps through the flattened RGBW bytes; each pass of the loop fills one
        // universe, from currentDmxAddress up to its last used channel.
        int dataIndex = 0;
        while (dataIndex < data.UsedLength)
        {
            // out of range
            if (currentUniverse > 65535)
                return;

            StructBuffer packet = null;
            // re-using the same ATEM frame?
            if (universes.ContainsKey(currentUniverse))
            {
                packet = universes[currentUniverse];
            }
            else
            {
                // get from the pool a new atem frame
                packet = GetPacket(universes.Count);
                if (packet == null)
                    continue;
                universes.Add(currentUniverse, packet);
            }
            int channelsToSent = 0;
            // With three channels and the skip flag, only 510 channels are used, which holds
            // exactly 170 RGB pixels. For example, a start address of 500 gives 10 channels here:
            // three pixels plus the red byte of a fourth, whose green byte then goes to address 0
            // of the next universe.
            if (strip.GetOutputChannels().ChannelsCount == 3 && strip.GetSkipLast2Channels())
            {
                channelsToSent = 510 - currentDmxAddress;
            }
            else
            {
                channelsToSent = 512 - currentDmxAddress;
            }
            byte[] buffer;
            int offset;
            ushort channelCount = 512;
            if (strip.GetOutputChannels().ChannelsCount == 3 && strip.GetSkipLast2Channels() && strip.GetCompactPacket())
                channelCount = 510;

            packet.ojg(sequence, 1, (UInt16)currentUniverse, channelCount, out buffer, out offset);
            // Shifting the offset returned by ojg by the start address puts the strip's first
            // channel at its DMX slot.
            offset = offset + currentDmxAddress;
            int position = offset;

            // Source bytes come in groups of four (R, G, B, W). With one channel only the first
            // byte of each group is copied, with two the first two, and with three the first
            // three; the checks below jump past the rest of the group. Any other count copies all
            // four.
            for (int i = 0; i < channelsToSent; i++)
            {
                buffer[position++] = data.Array[dataIndex++];
                if (strip.GetOutputChannels().ChannelsCount == 1)
                {
                    dataIndex += 3;
                }
                if (strip.GetOutputChannels().ChannelsCount == 2 && dataIndex % 4 == 2)
                {
                    dataIndex += 2;
                }
                if (strip.GetOutputChannels().ChannelsCount == 3 && dataIndex % 4 == 3)
                {
                    dataIndex++;
                }
                if (dataIndex >= data.UsedLength)
                {
                    break;
                }
            }

            // Continuation universes always start at channel 0.
            currentDmxAddress = 0;
            currentUniverse++;
        }

    } // func

    public void FlushAll()
    {
        packetPool.ForEach(x => x.ClearBuffer());
    }

    void FillStripBytes(ColorCell colorCell, FenbeRa.Performance.ByteArray output, ArtNetStrip strip, bool allPixels)
    {
        var stripType = strip.GetOutputChannels();
        output.Clear();

        byte[] outputPixel = new byte[4];

        // Each element adds either all of its pixels or, when the strip is not in
        // fullPixelStripIds, only its first one.
        colorCell.iuj().ForEach(x =>
        {
            colorBuffer.Clear();
            var sourceColors = x.kmc();
            // The mapping is applied to a copy, so the array returned by kmc is left as it was.
            var mappedColors = (FenbeRa.Performance.ColorRGBW[])sourceColors.Clone();

            //Apply output channel mapping here
            stripType.fdu(mappedColors, 0, 0);

            if (mappedColors.Length == 0)
                return;

            for (int pixelCount = allPixels ? mappedColors.Length : 1, pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++)
            {
                outputPixel[0] = mappedColors[pixelIndex].R;
                outputPixel[1] = mappedColors[pixelIndex].G;
                outputPixel[2] = mappedColors[pixelIndex].B;
                outputPixel[3] = mappedColors[pixelIndex].W;

                // Every pixel is written as four bytes whatever the channel count; FillUniverses
                // drops the unused ones.
                output.Append(outputPixel, 0, 0);
            }
        });
    }

    /// <summary>
    /// Adds a new packet only when the index reaches the pool size, so it never returns null.
    /// </summary>
    StructBuffer GetPacket(int index)
    {
        if (index < packetPool.Count)
            return packetPool[index];

        // all packets are used, needed to create a new one
        packetPool.Add(new StructBuffer());

        return packetPool.Last();

    }
} // function
