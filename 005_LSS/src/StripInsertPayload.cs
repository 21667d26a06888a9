/*
 * Adds a new Art-Net strip to a controller device in the mapping, placing it at the first free DMX
 * address after the strips that device already has. Execute first snapshots the whole device list,
 * so InvExecute can undo by restoring that snapshot. Both directions set MappingChanged and
 * refresh through UpdateArtNetStrip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSS;
using LSS.Action;
using FenbeRa;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

internal sealed class StripInsertPayload : ArtNetStripAction
{
	private DeviceList origMapping;

	private int stripId = -1;

	private int deviceIndex = -1;

	public override string TypeName => "InsertArtNetStrip";

	public override ActionKind ActionType => ActionKind.Edit;

	public int DeviceIndex
	{
		get
		{
			return deviceIndex;
		}
		set
		{
			deviceIndex = value;
		}
	}

	public int StripID
	{
		get
		{
			return stripId;
		}
		set
		{
			stripId = value;
		}
	}

	public override string GenerateDescription(ActionContext context)
	{
		return base.GenerateDescription(context);
	}

	public override void Copy(IEditCommand source)
	{
		Clear();
		StripInsertPayload other = (StripInsertPayload)source;
		DeviceIndex = other.DeviceIndex;
		StripID = other.StripID;
		if (other.origMapping != null)
		{
			// A deep clone keeps copies from sharing one undo snapshot.
			origMapping = other.origMapping.CloneDeviceList();
		}
	}

	public override IEditCommand Clone()
	{
		InsertStripCommand command = new InsertStripCommand();
		command.Copy(this);
		return command;
	}

	public override void Execute(ActionContext context)
	{
		DeviceList mapping = context.WEArtNet.Mapping;
		// The snapshot is taken before validation, so it exists for undo even when the insert is
		// rejected and only logged.
		origMapping = mapping.CloneDeviceList();
		try
		{
			StripCollection wEStrips = context.WEStrips;
			LedStrip ledStrip = wEStrips.GetStrip(StripID);
			if (ledStrip == null)
			{
				throw new Exception($"InsertArtNetStrip: StripID {StripID} not found");
			}
			if (!Arrays.IsInArrayRange(deviceIndex, mapping.ADevices))
			{
				throw new Exception($"InsertArtNetStrip: deviceIndex {DeviceIndex} is out of range");
			}
			ControllerSettings device = mapping.ADevices[deviceIndex];
			ArtNetStrip artNetStrip = new ArtNetStrip();
			artNetStrip.SetStripId(StripID);
			// num is an absolute DMX position, universe * 512 + address, and ends as the highest
			// end or start position among the device's strips.
			uint num = 0u;
			foreach (ArtNetStrip item in device.GetStrips())
			{
				int num2 = item.GetLedCount();
				uint maxUniverseUsed = 0u;
				List<uint> list = DmxRangeCalculator.GetUniverses(item, num2, out maxUniverseUsed);
				uint num3 = 0u;
				// A strip with universes ends at last universe * 512 + maxUniverseUsed; a strip
				// with none counts by its start address.
				num3 = ((list.Count != 0) ? (list.Last() * 512 + maxUniverseUsed) : item.GetStartDmxAddress());
				if (num < num3)
				{
					num = num3;
				}
			}
			// Moves one slot past the highest position in use. On an empty device num stays 0, so
			// the strip starts at universe 0, address 0.
			if (num > 0)
			{
				num++;
			}
			// Low nine bits are the address within the universe; addresses 510 and 511 are skipped
			// to the next universe. For example, an end of 509 gives 510, which advances to 512,
			// which is universe 1, address 0.
			while ((num & 0x1FF) >= 510)
			{
				num++;
			}
			artNetStrip.SetUniverse(num / 512);
			artNetStrip.SetStartDmxAddress((ushort)(num & 0x1FF));
			device.GetStrips().Add(artNetStrip);
			context.WEArtNet.MappingChanged = true;
			UpdateArtNetStrip(context, mapping.PathOfStrip(artNetStrip));
		}
		catch (Exception ex)
		{
			EZLogger.Error("InsertArtNetStrip error: " + ex.Message);
		}
	}

	public override void InvExecute(ActionContext context)
	{
		if (origMapping == null)
		{
			return;
		}
		// A clone is restored so the stored snapshot stays intact if the command is undone again.
		context.WEArtNet.Mapping = origMapping.CloneDeviceList();
		LSS.GUI.NewDesign.Shell.ShellWindow newShellWindow = context.NewShellWindow;
		if (newShellWindow?.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView)
		{
			context.WEArtNet.MappingChanged = true;
			UpdateArtNetStrip(context, null);
		}
		else
		{
			// Outside the new mapping view, the last opened window is treated as the classic
			// mapping window, and its controls are refreshed before the update.
			LSS.GUI.Mapping.MappingWindow mappingWindow = (LSS.GUI.Mapping.MappingWindow)context.LastOpenedWindow;
			mappingWindow.MappingDockWindow.UC.UpdateControls();
			context.WEArtNet.MappingChanged = true;
			UpdateArtNetStrip(context, null);
		}
	}
}
