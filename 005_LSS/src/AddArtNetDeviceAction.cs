/*
 * Records an undoable edit that adds Art-Net device configurations to the workspace's mapping.
 * Before Execute, the caller snapshots the current mapping with CaptureMapping. Execute appends
 * the stored devices to the live mapping, re-sorts it and refreshes the views. InvExecute puts
 * back a clone of that snapshot.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class AddArtNetDeviceAction : ArtNetActionBase
{
    public AddArtNetDeviceAction()
    {
    }

    #region Properties

    public override string TypeName => "AddArtNetDevice";

    public override ActionKind ActionType => ActionKind.Edit;

    public List<ControllerConfig> NewDevices { get => _newDevices; set => _newDevices = value; }
    
    #endregion

    #region Methods

    /// <summary>
    /// Must run before Execute for undo to work; without a snapshot InvExecute leaves the mapping
    /// as it is and only refreshes the views.
    /// </summary>
    public void CaptureMapping(ArtNetController weModel)
    {
        _prevMapping = weModel.Mapping.Clone();
    }

    public override string GenerateDescription(MainViewModel ws) => $"Add new Art-Net devices ({NewDevices.Count})";

    public override void Clear()
    {
        NewDevices.Clear();
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();

        var srcAction = (AddArtNetDeviceAction)src;

        _prevMapping = srcAction._prevMapping?.Clone(); 
        // Adds Duplicate() of each source device rather than the source instances.
        srcAction.NewDevices.ForEach(item => AddNewDeviceIfNeeded(item));
    }

    public override CommandBase2 Clone()
    {
        var ret = new AddArtNetDeviceAction();

        ret.Copy(this);

        return ret;
    }

    public override void Execute(MainViewModel ws)
    {
        var clonedMapping = ws.WEArtNet.Mapping;

        NewDevices.ForEach(item => clonedMapping.ADevices.Add(item));

        clonedMapping.ADevices = clonedMapping.ADevices.OrderBy(x => x.GetIpAddress().ToString()).ToList();

        ws.WEArtNet.MappingChanged = true;

        // Selects the last added device in the refreshed views; NewDevices must hold at least one
        // device, because Last throws on an empty list.
        RefreshMappingViews(ws, clonedMapping.FindDevice(NewDevices.Last()));
    }

    public override void InvExecute(MainViewModel ws)
    {
        // Restores a clone, so the snapshot itself stays untouched for later undo after redo.
        if (_prevMapping != null)
            ws.WEArtNet.Mapping = _prevMapping.Clone();

        ws.WEArtNet.MappingChanged = true;

        RefreshMappingViews(ws, null);
    }

    private void AddNewDeviceIfNeeded(ControllerConfig srcDevice)
    {
        NewDevices.Add(srcDevice.Duplicate());
    }

    #endregion

    #region Private data memebers

    private ArtNetMapping _prevMapping = null;

    private List<ControllerConfig> _newDevices = new List<ControllerConfig>();

    #endregion
}
