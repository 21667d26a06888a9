/*
 * Undoable edit that removes one ArtNet device, by index, from the workspace mapping. Execute
 * stores a deep copy of the whole mapping and then removes the device; InvExecute restores by
 * assigning a fresh deep copy of that snapshot, so the stored copy itself is never handed out.
 */
global using DeviceRemovePayload = RemoveArtNetDeviceAction;
using FenbeRa.SystemUtils;
using System;

internal sealed class RemoveArtNetDeviceAction : ArtNetActionBase
{
    /// <summary>
    /// -1 until set; Execute logs an error for any index outside ADevices.
    /// </summary>
    int _device_index = -1;
    ArtNetMapping _net;

    public override string TypeName { get { return "RemoveArtNetDevice"; } }
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }
    public int DeviceIndex
    {
        get { return _device_index; }
        set { _device_index = value; }
    }
    public override void Copy(CommandBase2 bo)
    {
        Clear();
        RemoveArtNetDeviceAction rnd = (RemoveArtNetDeviceAction)bo;
        DeviceIndex = rnd.DeviceIndex;
        if (rnd._net != null)
            _net = rnd._net.DeepClone();
    }
    public override CommandBase2 Clone()
    {
        RemoveArtNetDeviceAction nd = new RemoveArtNetDeviceAction();
        nd.Copy(this);
        return nd;
    }
    public override void Execute(MainViewModel ce)
    {
        ArtNetMapping wennet = ce.WEArtNet.Mapping;
        // The snapshot is taken before the range check, so undo has a state to restore even when
        // the removal fails.
        _net = wennet.DeepClone();
        try
        {
            if (!FenbeRa.SystemUtils.Arrays.IsInArrayRange(DeviceIndex, wennet.ADevices))
                throw new Exception("ArtNet DeviceIndex " + DeviceIndex + " out of range.");

            wennet.ADevices.RemoveAt(DeviceIndex);

            RefreshMappingViews(ce, null);
        }
        catch (Exception exc)
        {
            FenbeRa.SystemUtils.EZLogger.Error("RemoveArtNetStrip error: " + exc.Message);
        }
    }
    public override void InvExecute(MainViewModel ce)
    {
        if (_net == null)
            return;
        ce.WEArtNet.Mapping = _net.DeepClone();
        RefreshMappingViews(ce, null);
    }
}
