/*
 * Checks a list of Art-Net devices against an allowed universe level. Recalculate collects every
 * device's IP address and marks a device valid only when its address is unique. It then has
 * CalculateUsedUniverses fill each device's used universes (absolute DMX channels divided by 512)
 * and flag strips that are unmapped or that overlap other strips. Last, it stores the total
 * universe count and compares it with Loader.GetLevel(). Mapping must be set before Recalculate,
 * or no strip can be resolved and every strip with channels is marked invalid. The getters only
 * report what the last Recalculate stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FenbeRa.Mathematics;
using Avalonia.Collections;
using LSS.GUI.Mapping;
using NP.Utilities;

internal sealed class ActivationSummary {
	StripCollection mapping;
	int universeCount;
	int lastUpdateTick;
	AvaloniaList<ArtNetDeviceVM> artNetDevices = new AvaloniaList<ArtNetDeviceVM>();
	/// <summary>
	/// Starts true, so IsUpToDate reports success until the first Recalculate runs.
	/// </summary>
	bool valid = true;
	public ActivationSummary() {

	}

	public AvaloniaList<ArtNetDeviceVM> GetDevices() {
		return artNetDevices;
	}

	public void SetDevices(AvaloniaList<ArtNetDeviceVM> value) {
		artNetDevices = value;
	}

	public StripCollection Mapping {
		get { return mapping; }
		set { mapping = value; }
	}

	public bool IsUpToDate() {
		return valid;
	}

	void SetUpToDate(bool value) {
		valid = value;
	}

	public int GetUniverseCount() {
		return universeCount;
	}

	void SetUniverseCount(int value) {
		universeCount = value;
	}

	public int GetLastUpdateTick() {
		return lastUpdateTick;
	}

	void SetLastUpdateTick(int value) {
		lastUpdateTick = value;
	}

	// Names ArtNetMappingUC uses: the devices, the strips, the recalculation, and the counted
	// universes against the allowed level.
	public AvaloniaList<ArtNetDeviceVM> DevicesVM { get => GetDevices(); set => SetDevices(value); }
	public StripCollection ASis { get => Mapping; set => Mapping = value; }
	public void UpdateStateInfo() => Recalculate();
	/// <summary>
	/// IsInstancesOk and PossibleInstances both reflect the values stored by the last Recalculate,
	/// not a fresh calculation.
	/// </summary>
	public bool IsInstancesOk => IsUpToDate();
	public int ActivatedInstances => GetUniverseCount();
	public int PossibleInstances => GetLastUpdateTick();

	public void Recalculate() {
		// Every device's IP is gathered first so the later pass can count how many devices share
		// each address.
		List<IPAddress> allEnabledDevices = new List<IPAddress>();
		CollectionUtils.DoForEach<ArtNetDeviceVM>(GetDevices(), delegate(ArtNetDeviceVM item) {
			allEnabledDevices.Add(item.IP);
		});

		List<uint> allUniverses = new List<uint>();
		uint minUniverse = CalculateMinMaxUniverses(GetDevices());
		if (minUniverse >= 0) {
			uint maxUnivers = minUniverse + 100000;
			CollectionUtils.DoForEach<ArtNetDeviceVM>(GetDevices(), delegate(ArtNetDeviceVM item) {
				// A device is valid only when its IP occurs exactly once among all devices, so two
				// devices with the same address both become invalid.
				item.IsValid = allEnabledDevices.Where(i => i.Equals(item.IP)).ToList().Count == 1;
				CalculateUsedUniverses(item, minUniverse, maxUnivers);
				allUniverses.AddRange(item.UsedUniverses);
			});
		}

		// Universes are made distinct within each device only, so a universe used by two devices
		// is counted once for each of them.
		SetUniverseCount(allUniverses.Count);
		SetLastUpdateTick(Loader.GetLevel());
		// The count is compared with the level, e.g. 12 universes against a level of 8 makes
		// IsUpToDate false, while 8 against 8 keeps it true.
		SetUpToDate(GetUniverseCount() <= Loader.GetLevel());
	}

	/// <summary>
	/// Calculates the lowest universe used by the devices
	/// </summary>
	/// <param name="devices"></param>
	/// <returns></returns>
	uint CalculateMinMaxUniverses(AvaloniaList<ArtNetDeviceVM> devices) {
		// Only the device at index 0 seeds the running values; later devices that have strips are
		// compared against whatever is held by then, and devices without strips are skipped.
		uint minUni = 0, maxUni = uint.MaxValue;
		for (int i = 0; i < devices.Count; i++) {
			ArtNetDeviceVM lpsDevice = devices[i];
			if (lpsDevice.AStrips.Count > 0) {
				uint minUniverse = lpsDevice.AStrips.Min(s => s.StartAbsoluteDMXChannel);
				uint maxUniverse = lpsDevice.AStrips.Min(s => s.EndAbsoluteDMXChannel);
				if (i == 0) {
					minUni = minUniverse;
					maxUni = maxUniverse;
				}
				else {
					minUni = minUniverse < minUni ? minUniverse : minUni;
					maxUni = maxUniverse > maxUni ? maxUniverse : maxUni;
				}
				
			}
		}
		// Turns the lowest absolute DMX channel into a universe index at 512 channels per
		// universe, e.g. channel 1030 gives 1030 / 512 = 2.
		return minUni / 512;
	}

	void CalculateUsedUniverses(ArtNetDeviceVM device, uint minU, uint maxU) {
		if (device.AStrips.Count == 0)
			return;
		//Vytvorenie zoznamu pouzitych univerzov
		List<(uint, uint, uint)> stripBaze = new List<(uint, uint, uint)>();
		for (int i = 0; i < device.AStrips.Count; i++) {
			ArtNetStripVM virtualStrip = device.AStrips[i];
			// Each strip is looked up in Mapping by its ID; a strip with no match, or any strip
			// while Mapping is null, gets a tuple of uint.MaxValue values that the validation pass
			// below treats as unmapped.
			LedStrip strip = Mapping?.GetStrip(virtualStrip.StripID);
			if (strip == null) {
				stripBaze.Add((uint.MaxValue, uint.MaxValue, uint.MaxValue));
				continue;
			}
			stripBaze.Add((virtualStrip.Universe, virtualStrip.StartAbsoluteDMXChannel, virtualStrip.EndAbsoluteDMXChannel));
		}
		//Vypocet pouzitych univerzov
		List<uint> usedUniverses = new List<uint>();
		for (int i = 0; i < device.AStrips.Count; i++) {
			(uint, uint, uint) stripBaza = stripBaze [i];
			// Start and end channels become universes by integer division, e.g. channels 1000 to
			// 1600 give 1 and 3, so universes 1, 2 and 3 are all added.
			uint startUniverse = stripBaza.Item2 / 512;
			uint endUniverse = stripBaza.Item3 / 512;
			for (uint univeseCount = startUniverse; univeseCount <= endUniverse; univeseCount++) {
				usedUniverses.Add(univeseCount);
			}
		}

		// Distinct drops universes shared by several strips of this device before they are
		// appended.
		device.UsedUniverses.AddRange(usedUniverses.Distinct());

		//Validacia pasov
		for (int i = 0; i < device.AStrips.Count; i++) {
			ArtNetStripVM sourceStrip = device.AStrips[i];
			sourceStrip.IsValid = true; //set valid as default
			(uint, uint, uint) stripBaza = stripBaze [i];
			// An unmapped strip is invalid and is not compared with the others.
			if (stripBaza.Item1 == uint.MaxValue) {
				sourceStrip.IsValid = false;
				continue;
			}
			for (int k = 0; k < device.AStrips.Count; k++) {
				(uint, uint, uint) targetStripBaza = stripBaze[k];
				if (i == k)
					continue;
				// Unmapped target strips are ignored, so they never invalidate a mapped strip.
				if (targetStripBaza.Item1 == uint.MaxValue)
					continue;
				// The four IsInRange tests check whether either end of one strip's channel range
				// lies within the other's range, which catches partial overlap and one strip
				// containing the other; e.g. 0–100 against 50–200 matches because 100 lies in
				// 50–200, making the source strip invalid.
				if (!(	MathUtils.IsInRange((float)stripBaza.Item3, (float)targetStripBaza.Item2, (float)targetStripBaza.Item3) || 
						MathUtils.IsInRange((float)stripBaza.Item2, (float)targetStripBaza.Item2, (float)targetStripBaza.Item3) ||
						MathUtils.IsInRange((float)targetStripBaza.Item3, (float)stripBaza.Item2, (float)stripBaza.Item3) ||
						MathUtils.IsInRange((float)targetStripBaza.Item2, (float)stripBaza.Item2, (float)stripBaza.Item3)))
					continue;
					sourceStrip.IsValid = false;
					break;
			}
		}
	}
}
