/*
 * Undoable edit that removes one strip from an Art-Net device in the mapping held by
 * context.WEArtNet. Execute deletes the strip at Path and refreshes the mapping views. InvExecute
 * puts a duplicate of the stored ArtNetStrip back at the same index. Nothing in this class fills
 * ArtNetStrip from the mapping, so it must be set before undo can restore anything.
 */
global using StripRemovePayload = RemoveArtNetStripAction;
using System;

using FenbeRa.SystemUtils;

using LSS.GUI.Mapping;

/// <summary>
/// Represents an action to remove a strip from an ArtNet device.
/// </summary>
internal sealed class RemoveArtNetStripAction : ArtNetActionBase
{
	private ArtNetStrip? _artNetStrip;
	private ArtNetDevStripPath _path = new ArtNetDevStripPath();

	/// <summary>
	/// Initializes a new instance of the <see cref="RemoveArtNetStripAction"/> class.
	/// </summary>
	public RemoveArtNetStripAction()
	{
	}

	/// <inheritdoc/>
	public override string TypeName => "RemoveArtNetStrip";

	/// <inheritdoc/>
	public override ActionKind ActionType => ActionKind.Edit;

	/// <summary>
	/// Path of the removed strip (device index and strip index).
	/// </summary>
	public ArtNetDevStripPath Path
	{
		get => _path;
		set => _path = value;
	}

	/// <summary>
	/// Copy of the removed strip, used to restore it.
	/// </summary>
	public ArtNetStrip? ArtNetStrip
	{
		get => _artNetStrip;
		set => _artNetStrip = value;
	}

	/// <inheritdoc/>
	public override void Copy(CommandBase2 source)
	{
		Clear();

		// The cast throws if source is a different action type. The path is cloned and the strip
		// duplicated so the copy shares no mutable state with the source.
		RemoveArtNetStripAction action = (RemoveArtNetStripAction)source;
		Path = action.Path.Clone();
		if (action.ArtNetStrip != null)
			ArtNetStrip = action.ArtNetStrip.Duplicate();
	}

	/// <inheritdoc/>
	public override CommandBase2 Clone()
	{
		RemoveArtNetStripAction result = new RemoveArtNetStripAction();
		result.Copy(this);
		return result;
	}

	/// <inheritdoc/>
	public override void Execute(MainViewModel context)
	{
		ArtNetMapping mapping = context.WEArtNet.Mapping;

		try
		{
			// Each range failure throws into the catch below, so a bad path is logged and the
			// mapping is left unchanged.
			if (!Arrays.IsInArrayRange(Path.devIndex, mapping.ADevices))
				throw new Exception($"ArtNet DeviceIndex {Path.devIndex} out of range.");

			ControllerConfig device = mapping.ADevices[Path.devIndex];

			if (!Arrays.IsInArrayRange(Path.stripIndex, device.GetStrips()))
				throw new Exception($"ArtNet StripIndex {Path.stripIndex} out of range.");

			// Removing shifts later strips down by one, so undo must insert at this same index to
			// restore the order.
			device.GetStrips().RemoveAt(Path.stripIndex);
			RefreshMappingViews(context, null);
		}
		catch (Exception ex)
		{
			EZLogger.Error("RemoveArtNetStrip error: " + ex.Message);
		}
	}

	/// <inheritdoc/>
	public override void InvExecute(MainViewModel context)
	{
		ArtNetMapping mapping = context.WEArtNet.Mapping;

		try
		{
			if (!Arrays.IsInArrayRange(Path.devIndex, mapping.ADevices))
				throw new Exception($"ArtNet DeviceIndex {Path.devIndex} out of range.");

			ControllerConfig device = mapping.ADevices[Path.devIndex];

			// The bound is Count + 1 so that the index may equal Count. For example, with 3 strips
			// left after removing the last one, index 3 is accepted and the strip is appended.
			if (!Arrays.IsInArrayRange(Path.stripIndex, device.GetStrips().Count + 1))
				throw new Exception($"ArtNet StripIndex {Path.stripIndex} out of range.");

			if (ArtNetStrip == null)
				throw new Exception("ArtNet Strip is null.");

			// A duplicate is inserted so that repeated undo/redo never puts the stored copy itself
			// into the mapping.
			ArtNetStrip strip = ArtNetStrip.Duplicate();
			device.GetStrips().Insert(Path.stripIndex, strip);
			RefreshMappingViews(context, mapping.FindStripPath(strip));
		}
		catch (Exception ex)
		{
			EZLogger.Error("RemoveArtNetStrip error: " + ex.Message);
		}
	}
}
