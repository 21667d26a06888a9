/*
 * Turns rendered color frames into per-universe packet buffers for one controller and flushes
 * them. BuildUniverses matches each strip of the controller to a frame, WriteUniverse packs that
 * frame's colors as four bytes per pixel into the shared pixelScratch, and SplitIntoPackets copies
 * those bytes into packets keyed by universe number. Buffers come from the pendingPackets pool,
 * which only grows and is reused by position across calls, so later builds hand back the same
 * buffer objects; FlushUniverses calls qqs on every pooled buffer.
 */
using System.Collections.Generic;
using System.Linq;
using FenbeRa.Performance;

internal sealed class UniverseBuilder
{
    /// <summary>
    /// Packets that have been built, but not yet sent.
    /// </summary>
    private List<PacketBuffer> pendingPackets = new();
    /// <summary>
    /// Scratch storage of pixel data.
    /// </summary>
    private ByteArray pixelScratch = new();
    /// <summary>
    /// Scratch storage of control data.
    /// </summary>
    private IncreasingArray<ColorRGBW> controlScratch = new();

    /// <summary>
    /// Builds packets with new pixel data.
    /// </summary>
    public List<PacketBuffer> BuildUniverses(ControllerConfig controller, RenderContext universes,
        byte priority, List<int> redundantUniverses)
    {
        // Keyed by universe number so strips that reach the same universe write into one shared
        // packet.
        Dictionary<uint, PacketBuffer> result = new();
        foreach (ArtNetStrip universe in controller.GetStrips())
        {
            // A strip uses the first frame from universes.hor() whose GetSelectedIndex equals its
            // strip id; a strip without a match adds no packet.
            ColorFrame channel = universes.hor().FirstOrDefault(frame => frame.GetSelectedIndex() == universe.GetStripId());
            if (channel == null)
            {
                continue;
            }

            // pixelScratch is shared by all strips, so it is cleared before each one to keep bytes
            // from carrying over.
            pixelScratch.Clear();
            WriteUniverse(channel, pixelScratch, universe, redundantUniverses.Contains(universe.GetStripId()));
            SplitIntoPackets(pixelScratch, universe, priority, result);
        }

        // Rebuilds the dictionary from its pairs sorted by universe number, so the returned list
        // is in ascending universe order, e.g. 7, 3, 5 becomes 3, 5, 7.
        var ordered = result.OrderBy(kvp => kvp.Key);
        result = ordered.ToDictionary(each => each.Key, each => each.Value);

        return result.Values.ToList();
    }

    /// <summary>
    /// Splits input data into individual packets that are stored in <paramref name="packets"/>.
    /// </summary>
    private void SplitIntoPackets(ByteArray input, ArtNetStrip universe,
        byte priority, Dictionary<uint, PacketBuffer> packets)
    {
        // The first universe starts at the strip's start address; each later universe of the same
        // strip starts at channel 0.
        uint outputUniverse = universe.GetUniverse();
        ushort outputChannel = universe.GetStartAddress();

        for (int inputElement = 0;
            inputElement < input.UsedLength;
            outputUniverse++, outputChannel = 0)
        {
            // Universe numbers are cast to ushort below, so the split stops past 65535 and any
            // remaining bytes are dropped.
            if (outputUniverse > ushort.MaxValue)
            {
                break;
            }

            PacketBuffer packet;
            if (packets.ContainsKey(outputUniverse))
            {
                packet = packets[outputUniverse];
            }
            else
            {
                // packets.Count is the next unused pool index, so the nth new universe in this
                // build takes pendingPackets[n].
                packet = GetOrCreatePacket(packets.Count);
                if (packet == null)
                {
                    continue;
                }

                packets.Add(outputUniverse, packet);
            }

            int pixelsInUniverse = 0;
            if (universe.GetOutputChannels().ChannelsCount == 3 && universe.GetSkipLast2Channels())
            {
                // With three channels and skip-last-two set, a universe holds 510 slots (170 RGB
                // pixels) instead of 512; a start address of 10 leaves 500 rather than 502 slots.
                pixelsInUniverse = 510 - outputChannel;
            }
            else
            {
                pixelsInUniverse = 512 - outputChannel;
            }

            ushort packetUniverseDataLen = 512;
            if (universe.GetOutputChannels().ChannelsCount == 3 && universe.GetSkipLast2Channels() && universe.GetCompactPacket())
            {
                packetUniverseDataLen = 512 - 2;
            }
            // qqr returns the packet's byte array and a starting offset; data is written from that
            // offset plus the start channel.
            packet.qqr(priority, 1, (ushort)outputUniverse, packetUniverseDataLen,
                out byte[] packetData, out int dataLength);

            dataLength += outputChannel;
            int outputIndex = dataLength;

            for (int outputPixel = 0; outputPixel < pixelsInUniverse;
                outputPixel++)
            {
                // Input holds four bytes per pixel, and the skips keep only the first
                // ChannelsCount of them: with 3, copying index 2 leaves inputElement at 3, which
                // jumps to 4, so R, G and B are copied and W is dropped.
                packetData[outputIndex++] = input.Array[inputElement++];
                if (universe.GetOutputChannels().ChannelsCount == 1)
                {
                    inputElement += 3;
                }
                if (universe.GetOutputChannels().ChannelsCount == 2 && inputElement % 4 == 2)
                {
                    inputElement += 2;
                }
                if (universe.GetOutputChannels().ChannelsCount == 3 && inputElement % 4 == 3)
                {
                    inputElement += 1;
                }
                // Running out of input ends this universe, and the outer loop condition then ends
                // the split.
                if (inputElement >= input.UsedLength)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Flushes every cached packet.
    /// </summary>
    public void FlushUniverses()
    {
        // Every pooled packet is flushed, including those not filled by the latest BuildUniverses.
        pendingPackets.ForEach(each => each.qqs());
    }

    /// <summary>
    /// Writes pixel data in an individual universe.
    /// </summary>
    private void WriteUniverse(ColorFrame channel, ByteArray output, ArtNetStrip universe,
        bool redundant)
    {
        ChannelSetup personality = universe.GetOutputChannels();
        output.Clear();
        var pixel = new byte[4];

        channel.GetStrips().ForEach(strip =>
        {
            controlScratch.Clear();
            ColorRGBW[] pixels = strip.GetOrderedColors();
            // MapColors runs on a cloned array rather than the array GetOrderedColors returned.
            ColorRGBW[] slice = (ColorRGBW[])pixels.Clone();

            personality.MapColors(slice, 0, 0);

            if (slice.Length == 0)
            {
                return;
            }

            // Without redundant only the first pixel is written, e.g. a 50-pixel strip gives 4
            // bytes instead of 200.
            int foundPixels = (redundant ? slice.Length : 1);

            for (int each = 0; each < foundPixels; each++)
            {
                // R, G, B and W at fixed positions 0 to 3 are what the modulo-4 skips in
                // SplitIntoPackets depend on.
                pixel[0] = slice[each].R;
                pixel[1] = slice[each].G;
                pixel[2] = slice[each].B;
                pixel[3] = slice[each].W;
                output.Append(pixel, 0, 0);
            }
        });
    }

    /// <summary>
    /// Finds an existing packet, or builds the next one.
    /// </summary>
    private PacketBuffer GetOrCreatePacket(int universe)
    {
        // The pool grows by one only when the index equals its count; BuildUniverses passes
        // packets.Count, which never exceeds the pool size, so entries are reused from the front.
        if (universe < pendingPackets.Count)
        {
            return pendingPackets[universe];
        }
        else
        {
            pendingPackets.Add(new());
            return pendingPackets.Last();
        }
    }

    // The name the callers of src/UniverseBuilder.2.cs use (that copy is left out).
    public void FlushAll() => FlushUniverses();
}
