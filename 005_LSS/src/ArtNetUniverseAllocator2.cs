/*
 * Checks Art-Net device assignments for conflicts and counts the DMX universes they use.
 * AssignUniverses is the entry point. It gathers every device's IP and marks a device valid only
 * when its IP occurs once. Then, for each device, it runs Invalidate, which derives the universes
 * its strips cover from absolute DMX channels (512 per universe), appends them to the device's
 * UsedUniverses and flags strips that are unknown to Workspace or overlap another strip on the
 * same device. The summed universe count and a limit taken from AppState are stored for
 * GetUniverseCount, GetUniverseLimit and IsWithinLimit. Workspace should be set first, since a
 * null workspace makes every strip invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Avalonia.Collections;
using LSS.GUI.Mapping;
using FenbeRa.Mathematics;
using NP.Utilities;

internal sealed class ArtNetUniverseAllocator2
{
    /// <summary>
    /// Device list read by AssignUniverses; SetDevices stores the caller's list reference, so later
    /// edits to that list are seen here.
    /// </summary>
    private AvaloniaList<ArtNetDeviceVM> m_input = new AvaloniaList<ArtNetDeviceVM>();

    public AvaloniaList<ArtNetDeviceVM> GetDevices()
    {
        return m_input;
    }

    public void SetDevices(AvaloniaList<ArtNetDeviceVM> devices)
    {
        m_input = devices;
    }

    private LedStripCollection? m_workspace = null;

    public LedStripCollection? Workspace
    {
        get { return m_workspace; }
        set { m_workspace = value; }
    }

    /// <summary>
    /// Result of the last AssignUniverses; true before the first run.
    /// </summary>
    private bool m_shouldApply = true;

    public bool IsWithinLimit()
    {
        return (m_shouldApply);
    }

    private void SetShouldApply(bool shouldApply)
    {
        m_shouldApply = shouldApply;
    }

    private int m_availableUniverseCount = 0;

    public int GetUniverseLimit()
    {
        return (m_availableUniverseCount);
    }

    /// <summary>
    /// Despite its name, holds the number of universe entries summed across all devices in the last
    /// run, not a universe index.
    /// </summary>
    private int m_maxUniverseIdx = 0;

    public int GetUniverseCount()
    {
        return (m_maxUniverseIdx);
    }

    private void SetMaxUniverseIdx(int maxUniverseIdx)
    {
        m_maxUniverseIdx = maxUniverseIdx;
    }

    private void SetAvailableUniverseCount(int count)
    {
        m_availableUniverseCount = count;
    }

    public void AssignUniverses()
    {
        List<IPAddress> ips =
            new List<IPAddress>();

        m_input.DoForEach
        (
            deviceVM => 
                ips.Add(deviceVM.IP)
        );

        List<uint> perDeviceMaxUniverse =
            new List<uint>();

        uint minUniverse 
            = this.GetMinUniverse(m_input);

        if(minUniverse >= 0)
        {
            uint maxUniverse =
                minUniverse + 100000;

            m_input.DoForEach
            (
                deviceVM =>
                {
                    // A device is valid only when its IP appears exactly once among all devices;
                    // two devices sharing an IP both get false.
                    deviceVM.IsValid =
                        ips.Where(ip => ip.Equals(deviceVM.IP)).ToList().Count == 1;

                    this.Invalidate
                    (
                        deviceVM,
                        minUniverse,
                        maxUniverse
                    );

                    // Universes are deduplicated per device only, so a universe used by two
                    // devices counts twice in this list.
                    perDeviceMaxUniverse.AddRange
                    (
                        deviceVM.UsedUniverses
                    );
                }
            );
        }

        // The universe count is the number of entries collected above, e.g. devices using 3 and 2
        // universes give 5.
        SetMaxUniverseIdx(perDeviceMaxUniverse.Count);

        SetAvailableUniverseCount(
            AppState.GetErrorCount()
            );

        // Within limit when the count does not exceed AppState.GetErrorCount(); a count of 5
        // against 4 gives false.
        SetShouldApply(
            this.GetUniverseCount() <=
            AppState.GetErrorCount());
    }

    /// <summary>
    /// Returns the lowest strip start channel over all devices divided by 512, giving its
    /// zero-based universe; a lowest start of 1030 gives universe 2. Devices without strips are
    /// skipped, but only device 0 seeds the running values, so if it has no strips the minimum
    /// stays 0.
    /// </summary>
    private uint GetMinUniverse(
        AvaloniaList<ArtNetDeviceVM> deviceVMs)
    {
        uint minAbsChannel = 0;
        uint maxAbsChannel = uint.MaxValue;

        for (int i = 0; i < deviceVMs.Count; i++)
        {
            var deviceVM = deviceVMs[i];

            if (deviceVM.AStrips.Count > 0)
            {
                var minAbsChannelThisDevice =
                    deviceVM.AStrips.Min(
                        stripVM =>
                            stripVM.StartAbsoluteDMXChannel);

                var maxAbsChannelThisDevice =
                    deviceVM.AStrips.Min(
                        stripVM =>
                            stripVM.EndAbsoluteDMXChannel);

                if (i == 0)
                {
                    minAbsChannel =
                        minAbsChannelThisDevice;

                    maxAbsChannel =
                        maxAbsChannelThisDevice;
                }
                else
                {
                    minAbsChannel =
                        minAbsChannelThisDevice < minAbsChannel ?
                        minAbsChannelThisDevice : minAbsChannel;

                    maxAbsChannel =
                        maxAbsChannelThisDevice > maxAbsChannel ?
                        maxAbsChannelThisDevice : maxAbsChannel;
                }
            }
        }


        return (minAbsChannel / 512);
    }

    private void Invalidate
    (
        ArtNetDeviceVM deviceVM,
        uint minUniverse,
        uint maxUniverse
    )
    {
        if(deviceVM.AStrips.Count == 0)
        {
            return;
        }

        // One entry per strip in AStrips order, so index i here matches AStrips[i] in both loops
        // below; strips not found in Workspace get uint.MaxValue in all three fields as a marker.
        List<(uint universe, uint startCh, uint endCh)> stripUniverses =
            new List<(uint universe, uint startCh, uint endCh)>();

        for (int i = 0; i < deviceVM.AStrips.Count; i++)
        {
            ArtNetStripVM stripVM = deviceVM.AStrips[i];

            var lvStrip =
                this.Workspace?.GetLedStrip(stripVM.StripID);

            if(lvStrip == null)
            {
                stripUniverses.Add
                (
                    (
                        uint.MaxValue,
                        uint.MaxValue,
                        uint.MaxValue
                    )
                );
            }
            else
            {
                stripUniverses.Add
                    (
                        (
                            stripVM.Universe,
                            stripVM.StartAbsoluteDMXChannel,
                            stripVM.EndAbsoluteDMXChannel
                        )
                    );
            }
        }

        List<uint> univList =
            new List<uint>();

        for (int i = 0; i < deviceVM.AStrips.Count; i++)
        {
            var(stripUniv, stripMinChannel, stripMaxChannel) =
                stripUniverses[i];

            // Integer division maps channels to zero-based universes: channels 500 to 1030 give
            // universes 0, 1 and 2. A marker entry adds universe uint.MaxValue / 512.
            var startUniv = stripMinChannel / 512;
            var endUniv = stripMaxChannel / 512;

            for (var universe = startUniv; universe <= endUniv; universe++)
            {
                univList.Add(universe);
            }
        }

        deviceVM.UsedUniverses.AddRange(
            univList.Distinct());

        for(int i = 0; i < deviceVM.AStrips.Count; i++)
        {
            var stripVM = deviceVM.AStrips[i];

            // Each strip starts valid and is cleared by its first failing check.
            stripVM.IsValid = true;

            var (stripUniv, stripMinChannel, stripMaxChannel) = 
                stripUniverses[i];

            if (stripUniv == uint.MaxValue)
            {
                stripVM.IsValid = false;
                continue;
            }

            // Compares against every other known strip on the same device; an overlap of channel
            // ranges, tested by checking each end of one range against the other with
            // MathUtils.IsInRange, invalidates this strip and stops the scan. Both strips of an
            // overlapping pair end up invalid, since each is checked in turn.
            for (int j = 0; j < deviceVM.AStrips.Count; j++)
            {
                var (outUniv, outMinChannel, outMaxChannel) =
                    stripUniverses[j];

                if (i != j)
                {
                    if (outUniv != uint.MaxValue)
                    {
                        if
                        (
                            MathUtils.IsInRange(
                                (float)stripMaxChannel,
                                (float)outMinChannel,
                                (float)outMaxChannel) ||

                            MathUtils.IsInRange(
                                (float)stripMinChannel,
                                (float)outMinChannel,
                                (float)outMaxChannel) ||

                            MathUtils.IsInRange(
                                (float)outMaxChannel,
                                (float)stripMinChannel,
                                (float)stripMaxChannel) ||

                            MathUtils.IsInRange(
                                (float)outMinChannel,
                                (float)stripMinChannel,
                                (float)stripMaxChannel)
                        )
                        {
                            stripVM.IsValid = false;
                            break;
                        }
                    }
                }
            }
        }
    }
}
