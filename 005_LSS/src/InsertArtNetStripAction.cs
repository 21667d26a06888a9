/*
 * Undoable edit that appends a new ArtNet strip, bound to the LED strip StripID, to device
 * DeviceIndex of the current mapping. Execute snapshots the mapping, places the strip after the
 * furthest address the device already uses, adds it and refreshes the views. InvExecute puts a
 * clone of the snapshot back.
 */
global using StripInsertPayload = InsertArtNetStripAction;
using System;
using LSS.ExceptionHandler;
using System.Linq;
using FenbeRa.SystemUtils;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

internal sealed class InsertArtNetStripAction : ArtNetActionBase
{
	private int FStripID = -1;

	private int FDeviceIndex = -1;

	private ArtNetMapping? FLastArtNetMapping;

	public override string TypeName
	{
		get
		{
			return "InsertArtNetStrip";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	public int DeviceIndex
	{
		get
		{
			return FDeviceIndex;
		}
		set
		{
			FDeviceIndex = value;
		}
	}

	public int StripID
	{
		get
		{
			return FStripID;
		}
		set
		{
			FStripID = value;
		}
	}

	public override string GenerateDescription(MainViewModel context)
	{
		return base.GenerateDescription(context);
	}

	/// <summary>
	/// Clones the snapshot so that the copy and the source never share one mapping object.
	/// </summary>
	public override void Copy(CommandBase2 src)
	{
		Clear();
		var impl = (InsertArtNetStripAction)src;
		DeviceIndex = impl.DeviceIndex;
		StripID = impl.StripID;
		if (impl.FLastArtNetMapping != null)
		{
			FLastArtNetMapping = impl.FLastArtNetMapping.Clone();
		}
	}

	public override CommandBase2 Clone()
	{
		var clone = new InsertArtNetStripAction();
		clone.Copy(this);
		return clone;
	}

	public override void Execute(MainViewModel context)
	{
		/* save last state */
		ArtNetMapping an = context.WEArtNet.Mapping;
		// The snapshot is taken before the try block, so an undo after a failed insert still
		// restores this mapping.
		FLastArtNetMapping = an.Clone();

		try
		{
			var stripsDir = context.WEStrips;

			// Find the strip
			var strip = stripsDir.GetLedStrip(StripID);
			if (strip == null)
			{
				throw new Exception($"InsertArtNetStrip: StripID {StripID} not found");
			}

			// Exceptions thrown here are caught below and only logged, and the new strip is never
			// added.
			if (!Arrays.IsInArrayRange(FDeviceIndex, an.ADevices))
			{
				throw new Exception($"InsertArtNetStrip: deviceIndex {DeviceIndex} is out of range");
			}

			if (!Arrays.IsInArrayRange(FDeviceIndex, an.ADevices))
			{
				throw new Exception($"InsertArtNetStrip: deviceIndex {DeviceIndex} is out of range");
			}

			/* add to the end of last strip list */
			ArtNetStrip artNetStrip;

			var artNetDev = an.ADevices[FDeviceIndex];
			artNetStrip = new ArtNetStrip();

			// Set the strip reference
			artNetStrip.SetStripId(StripID);

			// Find available position in ArtNet
			uint nextLedIndex = 0;
			// Finds the highest end among the device's strips as an absolute channel index: the
			// last universe times 512, plus the offset.
			foreach (var item in artNetDev.GetStrips())
			{
				var channelCount = item.GetChannelCount();
				uint lastOffset = 0;

				var absoluteLedIndexes = ArtNetUniverseAllocator.AllocateUniverses(item, channelCount, out lastOffset);

				uint stripEndIndex = 0;
				if (absoluteLedIndexes.Count == 0)
				{
					stripEndIndex = item.GetStartAddress();
				}
				else
				{
					stripEndIndex = (absoluteLedIndexes.Last() * 512) + lastOffset;
				}
				if (nextLedIndex < stripEndIndex)
				{
					nextLedIndex = stripEndIndex;
				}
			}

			// Leaves one channel free after the previous end. With no strips, the new strip starts
			// at 0.
			if (nextLedIndex > 0)
			{
				nextLedIndex++;  /* gap between previous strip. */
			}

			/* move to the next 512 channel ArtNet page, if the strip overflows. */
			while ((nextLedIndex & 0x1ff) >= 0x1fe)
			{
				// Skips channels 510 and 511 of a universe. For example, 1022 (channel 510 of
				// universe 1) becomes 1023 and then 1024, which is universe 2, address 0.
				nextLedIndex++;
			}

			/* set the starting artnet index in the newly created strip */
			artNetStrip.SetUniverse(nextLedIndex / 512);
			// Splits the absolute index into a universe and an address within it. For example, 301
			// gives universe 0, address 301.
			artNetStrip.SetStartAddress((ushort)(nextLedIndex & 0x1ff));

			/* add the strip to the device and refresh the UI */
			artNetDev.GetStrips().Add(artNetStrip);
			context.WEArtNet.MappingChanged = true;
			RefreshMappingViews(context, an.GetArtNetDevStripPathOf(artNetStrip));
		}
		catch (Exception e)
		{
			EZLogger.Error("InsertArtNetStrip error: " + e.Message);
		}
	}

	/// <summary>
	/// Does nothing unless Execute has stored a snapshot.
	/// </summary>
	public override void InvExecute(MainViewModel context)
	{
		if (FLastArtNetMapping == null)
		{
			return;
		}

		/* restore last state */
		context.WEArtNet.Mapping = FLastArtNetMapping.Clone();

		/* fix the UI */
		var shell = context.NewShellWindow;
		if (shell != null)
		{
			if (shell.ActiveView is MappingView mvDesign)
			{
				context.WEArtNet.MappingChanged = true;
				RefreshMappingViews(context, null);
				return;
			}
		}

		// Without an active new-design MappingView, the last opened window is taken as the
		// MappingWindow, and its mapping panel is rebuilt before the refresh.
		var mappingWindow = (MappingWindow)context.LastOpenedWindow;
		mappingWindow.MappingDockWindow.UC.UpdateControls();

		context.WEArtNet.MappingChanged = true;
		RefreshMappingViews(context, null);
	}
}
