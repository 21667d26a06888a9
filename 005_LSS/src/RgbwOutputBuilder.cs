/*
 * Fills the light state's RGBW frame with one strip entry per mapped output, all under a single
 * distributor. The frame is created if missing and cleared first, so each call rebuilds it from
 * scratch. An output whose strips all share a channel count passes its colours through unchanged.
 * Mixed channel counts are flattened into a stream of channel bytes and repacked four to a
 * ColorRGBW.
 */
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;
using System.Collections.Generic;

//Collects the colours of all outputs into the RGBW frame of the light state
public sealed class RgbwOutputBuilder
{
    public void BuildRgbwFrame(EthernetMapping mapping, LightState state, bool includeEmptyOutputs)
    {
        if (state.GetRgbwFrame() == null)
            state.SetRgbwFrame(new RGBWFrame());

        state.GetRgbwFrame().Clear();

        RGBWDistributor distributor = new RGBWDistributor() { OutputIndex = 0 };

        // Stops at whichever is shorter, the mapping's outputs or the state's count.
        for (int outputIndex = 0; outputIndex < mapping.Outputs.Count && outputIndex < state.GetCount(); outputIndex++)
        {
            LedOutput output = mapping.Outputs[outputIndex];
            IReadOnlyList<OutputStrip> strips = output.Strips;

            if (!includeEmptyOutputs && strips.Count == 0)
                continue;

            // With includeEmptyOutputs and no strips these stay 999 and 1, which differ. So the
            // packing branch runs and adds a strip with an empty pixel array.
            int minChannels = 999;
            int maxChannels = 1;
            for (int i = 0; i < strips.Count; i++)
            {
                int channels = strips[i].OutputChannels.ChannelsCount;
                if (channels < minChannels)
                    minChannels = channels;
                if (maxChannels < channels)
                    maxChannels = channels;
            }

            ColorRGBW[] colors = output.GetColors(state);
            if (colors == null)
                continue;

            // With a uniform channel count the colours are used as they are, and the exporter is
            // told how many channels to use.
            if (minChannels == maxChannels)
            {
                distributor.Strips.Add(new RGBWStrip() { StripIndex = (ushort)outputIndex, UsedNumberOfChannelsOnExport = maxChannels, Type = output.StripType.Type, Pixels = colors });
                continue;
            }

            //Strips with different channel counts: all channels are laid out in a row and regrouped by four
            List<ColorRGBW> packed = new List<ColorRGBW>();
            ColorRGBW current = new ColorRGBW();
            int slot = 0;
            int colorIndex = 0;

            foreach (OutputStrip strip in strips)
            {
                int channels = strip.OutputChannels.ChannelsCount;
                int ledCount = strip.LEDsCount;

                // colorIndex runs across all strips of the output, so each strip takes the next
                // LEDsCount colours; once the colours run out, the remaining LEDs are skipped.
                for (int led = 0; led < ledCount && colorIndex < colors.Length; led++)
                {
                    ColorRGBW source = colors[colorIndex++];

                    for (int channel = 0; channel < channels; channel++)
                    {
                        byte value;
                        switch (channel)
                        {
                            case 0: value = source.R; break;
                            case 1: value = source.G; break;
                            case 2: value = source.B; break;
                            case 3: value = source.W; break;
                            // A strip with more than four channels gets zero in each extra
                            // channel.
                            default: value = 0; break;
                        }

                        // Example: a 3-channel strip with 2 LEDs, then a 4-channel strip with 1
                        // LED, give 6 + 4 = 10 values. These are packed as two full colours and a
                        // third holding two values.
                        switch (slot)
                        {
                            case 0: current.R = value; break;
                            case 1: current.G = value; break;
                            case 2: current.B = value; break;
                            case 3: current.W = value; break;
                        }

                        slot++;
                        if (slot == 4)
                        {
                            packed.Add(current);
                            current = new ColorRGBW();
                            slot = 0;
                        }
                    }
                }
            }

            // The last partial group is kept, with its unfilled slots as new ColorRGBW() left
            // them.
            if (slot > 0)
                packed.Add(current);

            // UsedNumberOfChannelsOnExport is not set for packed strips.
            distributor.Strips.Add(new RGBWStrip() { StripIndex = (ushort)outputIndex, Type = output.StripType.Type, Pixels = packed.ToArray() });
        }

        state.GetRgbwFrame().AddOutput(distributor);
    }
}
