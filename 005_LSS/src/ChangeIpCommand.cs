/*
 * Records an undoable edit that changes the IP address of one ArtNet controller, picked by the
 * device index in Path. Execute applies NewIP and InvExecute applies OldIP. Both check their
 * inputs, flag the ArtNet mapping as changed and refresh the strip, and they log a failure instead
 * of throwing it. CompareProperty matches two commands by path, and CopyOrigValue then copies the
 * other command's OldIP into this one.
 */
using FenbeRa.SystemUtils;
using LSS.GUI.Mapping;
using System;
using System.Net;

internal sealed class ChangeIpCommand : ArtNetStripAction
{
	public override string TypeName => "ChangeArtNetDeviceIP";
	public override ActionKind ActionType => ActionKind.Edit;
	private ArtNetDevStripPath _path = null;
	private IPAddress _newIP = null;
	private IPAddress _oldIP = null;

	public ArtNetDevStripPath Path
	{
		get { return _path; }
		set { _path = value; }
	}

	public IPAddress NewIP
	{
		get { return _newIP; }
		set { _newIP = value; }
	}

	public IPAddress OldIP
	{
		get { return _oldIP; }
		set { _oldIP = value; }
	}

	public override void Copy( IEditCommand otherM )
	{
		Clear();
		ChangeIpCommand ma = (ChangeIpCommand)otherM;
		// Builds a new path, and new addresses from the address bytes, so the copy shares none of
		// these objects with the source; a null value on the source stays null. The cast throws if
		// otherM is another command type.
		Path       = ma.Path == null ? null : new ArtNetDevStripPath {
			devIndex   = ma.Path.devIndex,
			stripIndex = ma.Path.stripIndex,
		};
		NewIP      = ma.NewIP == null ? null : new IPAddress( ma.NewIP.GetAddressBytes() );
		OldIP      = ma.OldIP == null ? null : new IPAddress( ma.OldIP.GetAddressBytes() );
	}

	public override IEditCommand Clone()
	{
		ChangeIpCommand ma = new ChangeIpCommand();
		ma.Copy( this );
		return ma;
	}

	public override void Execute( ActionContext d )
	{
		DeviceList artNetMapping = d.WEArtNet.Mapping;
		try
		{
			// Any failed check throws into the catch below, so an invalid command only logs an
			// error and leaves the device unchanged.
			if (Path == null) throw new Exception("Path is null.");
			if (NewIP == null) throw new Exception("NewIP is null.");
			// devIndex must be a valid index into ADevices; stripIndex is not checked here.
			if (!Arrays.IsInArrayRange(Path.devIndex, artNetMapping.ADevices)) throw new Exception("ArtNet DeviceIndex " + Path.devIndex + " out of range.");
			ControllerSettings device = artNetMapping.ADevices[Path.devIndex];
			device.SetIpAddress(NewIP);
			d.WEArtNet.MappingChanged = true;
			UpdateArtNetStrip(d, null);
		}
		catch (Exception err)
		{
			EZLogger.Error("ArtNetStripChanged error: " + err.Message);
		}
	}

	public override void InvExecute( ActionContext d )
	{
		DeviceList artNetMapping = d.WEArtNet.Mapping;
		try
		{
			if (Path == null) throw new Exception("Path is null.");
			if (OldIP == null) throw new Exception("NewIP is null.");
			if (!Arrays.IsInArrayRange(Path.devIndex, artNetMapping.ADevices)) throw new Exception("ArtNet DeviceIndex " + Path.devIndex + " out of range.");
			ControllerSettings device = artNetMapping.ADevices[Path.devIndex];
			device.SetIpAddress(OldIP);
			d.WEArtNet.MappingChanged = true;
			UpdateArtNetStrip(d, null);
		}
		catch (Exception err)
		{
			EZLogger.Error("ArtNetStripChanged error: " + err.Message);
		}
	}

	public override bool CompareProperty( IEditCommand otherM )
	{
		if (otherM.TypeName != TypeName) return false;
		ChangeIpCommand ma = (ChangeIpCommand)otherM;
		// Both paths must be non-null, so a null path on either side makes the commands differ.
		if (ma.Path == null || Path == null || ma.Path.Equals(Path) == false) return false;
		return true;
	}

	public override bool CopyOrigValue( IEditCommand otherM )
	{
		if (CompareProperty(otherM) == false) return false;
		ChangeIpCommand ma = (ChangeIpCommand)otherM;
		// Only OldIP is taken from the other command; this command keeps its own Path and NewIP.
		OldIP = ma.OldIP == null ? null : new IPAddress( ma.OldIP.GetAddressBytes() );
		return true;
	}
}
