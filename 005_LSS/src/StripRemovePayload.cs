/*
 * Removes one ArtNet strip from a device in the ArtNet mapping as an undoable edit, and puts a
 * stored copy back on undo. Path selects the device and the strip within it. ArtNetStrip holds the
 * strip to reinsert and must be set before InvExecute runs. Execute and InvExecute both check
 * their indices first and report failures through EZLogger instead of throwing. Each ends by
 * calling UpdateArtNetStrip: with null after a removal, or with the reinserted strip's path.
 */
using System;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;

sealed class StripRemovePayload : ArtNetStripAction
{
    public override string TypeName => "RemoveArtNetStrip";
    public override ActionKind ActionType => ActionKind.Edit;

    public ArtNetDevStripPath Path { get; set; } = new ArtNetDevStripPath();
    public ArtNetStrip ArtNetStrip { get; set; }
    
    
    
    /// <summary>
    /// Clears this entry, then takes clones from the given entry, which must be a
    /// StripRemovePayload or the cast throws. A null source strip is skipped rather than cloned.
    /// </summary>
    public override void Copy(IEditCommand a_newEntry)
    {
        Clear();
        StripRemovePayload newObj = (StripRemovePayload)a_newEntry;
        Path = newObj.Path.Clone();
        if (newObj.ArtNetStrip != null)
            ArtNetStrip = newObj.ArtNetStrip.Clone();
    }
    public override IEditCommand Clone()
    {
        StripRemovePayload newObj = new StripRemovePayload();
        newObj.Copy(this);
        return newObj;
    }
    public override void Execute(ActionContext actEngine)
    {
        DeviceList mapping = actEngine.WEArtNet.Mapping;
        try
        {
            if (!Arrays.IsInArrayRange(Path.devIndex, mapping.ADevices))
                throw new Exception("ArtNet DeviceIndex " + Path.devIndex + " out of range.");
            var actDevice = mapping.ADevices[Path.devIndex];
            if (!Arrays.IsInArrayRange(Path.stripIndex, actDevice.GetStrips()))
                throw new Exception($"ArtNet StripIndex {Path.stripIndex} out of range.");

            actDevice.GetStrips().RemoveAt(Path.stripIndex);
            UpdateArtNetStrip(actEngine, null);
        }
        catch (Exception ex)
        {
            EZLogger.Error("RemoveArtNetStrip error: " + ex.Message);
        }
    }
    public override void InvExecute(ActionContext actEngine)
    {
        DeviceList mapping = actEngine.WEArtNet.Mapping;
        try
        {
            if (!Arrays.IsInArrayRange(Path.devIndex, mapping.ADevices))
                throw new Exception("ArtNet DeviceIndex " + Path.devIndex + " out of range.");
            var actDevice = mapping.ADevices[Path.devIndex];
            // The bound is one past the strip count because inserting at an index equal to the
            // count appends. Removal in Execute accepts only existing indices.
            if (!Arrays.IsInArrayRange(Path.stripIndex, actDevice.GetStrips().Count + 1))
                throw new Exception($"ArtNet StripIndex {Path.stripIndex} out of range.");
            if (ArtNetStrip == null)
                throw new Exception("ArtNet Strip is null.");
            
            // The stored strip is cloned, so each undo inserts a fresh instance and the snapshot
            // is never shared with the mapping.
            var newStrip = ArtNetStrip.Clone();
            actDevice.GetStrips().Insert(Path.stripIndex, newStrip);
            
            UpdateArtNetStrip(actEngine, mapping.PathOfStrip(newStrip));
        }
        catch (Exception ex)
        {
            EZLogger.Error("RemoveArtNetStrip error: " + ex.Message);
        }
    }
}
