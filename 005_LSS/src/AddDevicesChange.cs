/*
 * Records a batch of new Art-Net device settings so they can be applied to the Art-Net mapping and
 * later undone. CaptureMapping must run before Execute; it stores a deep copy of the current
 * device list, and InvExecute restores that copy instead of removing the added devices one by one.
 * Copy and Clone duplicate both the saved list and every new device, so a cloned command shares no
 * device objects with its source.
 */
global using AddArtNetDeviceAction = AddDevicesChange;
using System.Collections.Generic;
using System.Linq;

internal sealed class AddDevicesChange : ArtNetStripAction
{
    /// <summary>
    /// Snapshot of the device list taken by CaptureMapping; while it stays null, undo changes
    /// nothing in the mapping.
    /// </summary>
    private DeviceList origMapping = null;

    private List<ControllerSettings> newDevices = new List<ControllerSettings>();

    public AddDevicesChange()
    { }

    public override string TypeName
    {
        get { return "AddArtNetDevice"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public List<ControllerSettings> NewDevices
    {
        get { return newDevices; } 
        set
        { newDevices = value; }
    }

    public void CaptureMapping(ArtNetMappingModel artNet)
    {
        origMapping = artNet.Mapping.CloneDeviceList();
    }

    public override string GenerateDescription(ActionContext appData)
    {
        // The count is read when the description is built, so it reflects the current NewDevices
        // list, e.g. "Add new Art-Net devices (3)".
        return "Add new Art-Net devices (" + NewDevices.Count + ")";
    }

    public override void Clear()
    {
        NewDevices.Clear();
    }

    public override void Copy(IEditCommand from)
    {
        Clear();

        AddDevicesChange fromAction = (AddDevicesChange)from;

        // The null-conditional call lets a command that never captured a mapping be copied,
        // leaving the copy's snapshot null as well.
        origMapping = fromAction.origMapping?.CloneDeviceList();

        fromAction.NewDevices.ForEach(d => NewDevices.Add(d.Clone()));
    }

    public override IEditCommand Clone()
    {
        AddDevicesChange newItem = new AddDevicesChange();

        newItem.Copy(this);
        return newItem;
    }

    public override void Execute(ActionContext appData)
    {
        var artNetMapping = appData.WEArtNet.Mapping;

        // The device objects are added as they are, so the mapping and this command hold the same
        // ControllerSettings instances.
        NewDevices.ForEach(d => artNetMapping.ADevices.Add(d));

        artNetMapping.ADevices = 
            artNetMapping.ADevices.OrderBy(d => d.GetIpAddress().ToString()).ToList();

        appData.WEArtNet.MappingChanged = true;

        // Last() throws on an empty NewDevices, so Execute needs at least one device. The path of
        // the last added device is looked up after sorting.
        UpdateArtNetStrip(appData,
            artNetMapping.PathOfDevice(NewDevices.Last()));
    }

    public override void InvExecute(ActionContext appData)
    {
        // The snapshot is cloned again on restore, so the command keeps an unused copy and undo
        // can run more than once.
        if (origMapping != null)
            appData.WEArtNet.Mapping = origMapping.CloneDeviceList();

        appData.WEArtNet.MappingChanged = true;

        UpdateArtNetStrip(appData, null);
    }
}
