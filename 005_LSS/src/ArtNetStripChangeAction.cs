using System;

using FenbeRa.Xml;
using FenbeRa.ArtNet;
using FenbeRa.SystemUtils;

using LSS.GUI;

/// <summary>
/// Action for ArtNet strip changes.
/// </summary>
internal sealed class ArtNetStripChangeAction : ArtNetActionBase
{
    /// <summary>
    /// The type name.
    /// </summary>
    public override string TypeName { get { return "ArtNetStripChanged"; } }

    /// <summary>
    /// The action type.
    /// </summary>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    #region Properties

    /// <summary>
    /// The device index.
    /// </summary>
    public int DeviceIndex { get; set; }

    /// <summary>
    /// The strip index.
    /// </summary>
    public int StripIndex { get; set; }

    /// <summary>
    /// The new strip to set.
    /// </summary>
    public ArtNetStrip NewStrip { get; set; } = null;

    /// <summary>
    /// The old strip and save it.
    /// </summary>
    public ArtNetStrip OldStrip { get; set; } = null;

    #endregion


    /// <summary>
    /// Copy action.
    /// </summary>
    public override void Copy(CommandBase2 source)
    {
        // Clear runs first, so a strip the source lacks is left as Clear set it rather than kept
        // from this action's earlier contents.
        Clear();

        var sourceAction = (ArtNetStripChangeAction)source;

        DeviceIndex = sourceAction.DeviceIndex;
        StripIndex = sourceAction.StripIndex;

        // Each strip is taken through Duplicate rather than shared by reference with the source
        // action.
        if (sourceAction.NewStrip != null)
            NewStrip = sourceAction.NewStrip.Duplicate();

        if (sourceAction.OldStrip != null)
            OldStrip = sourceAction.OldStrip.Duplicate();
    }

    /// <summary>
    /// Clone action.
    /// </summary>
    public override CommandBase2 Clone()
    {
        var newAction = new ArtNetStripChangeAction();
        newAction.Copy(this);
        return newAction;
    }

    /// <summary>
    /// Execute the action.
    /// </summary>
    public override void Execute(MainViewModel gui)
    {
        ArtNetMapping mapping = gui.WEArtNet.Mapping;

        try
        {
            // Indices are checked again on every run against the current mapping. Any failure is
            // thrown before the mapping is touched, then only logged.
            if (!Arrays.IsInArrayRange(DeviceIndex, mapping.ADevices))
            {
                throw new Exception($"ArtNet DeviceIndex {DeviceIndex} out of range.");
            }

            ControllerConfig device = mapping.ADevices[DeviceIndex];
            if (!Arrays.IsInArrayRange(StripIndex, device.GetStrips()))
            {
                throw new Exception($"ArtNet StripIndex {StripIndex} out of range.");
            }

            if (NewStrip == null)
            {
                throw new Exception("NewStrip is null.");
            }

            // CopyFrom writes into the strip object already in the device, so the array entry
            // keeps the same object.
            device.GetStrips()[StripIndex].CopyFrom(NewStrip);

            // The mapping is flagged as modified before the views are refreshed.
            gui.WEArtNet.MappingChanged = true;

            RefreshMappingViews(gui, null);

        }
        catch (Exception e)
        {
            EZLogger.Error("ArtNetStripChanged error: " + e.Message);
        }
    }

    /// <summary>
    /// Revert the action.
    /// </summary>
    public override void InvExecute(MainViewModel gui)
    {
        ArtNetMapping mapping = gui.WEArtNet.Mapping;

        try
        {
            if (!Arrays.IsInArrayRange(DeviceIndex, mapping.ADevices))
            {
                throw new Exception($"ArtNet DeviceIndex {DeviceIndex} out of range.");
            }

            ControllerConfig device = mapping.ADevices[DeviceIndex];
            if (!Arrays.IsInArrayRange(StripIndex, device.GetStrips()))
            {
                throw new Exception($"ArtNet StripIndex {StripIndex} out of range.");
            }

            // Undo needs OldStrip. Without it nothing is written back and only a log line is left.
            if (OldStrip == null)
            {
                throw new Exception("NewStrip is null.");
            }

            device.GetStrips()[StripIndex].CopyFrom(OldStrip);

            gui.WEArtNet.MappingChanged = true;

            RefreshMappingViews(gui, null);
        }
        catch (Exception e)
        {
            EZLogger.Error("ArtNetStripChanged error: " + e.Message);
        }
    }

    /// <summary>
    /// Returns true, if this action has the same properties as another action. If this action is
    /// part of an aggregate, the action can be added to the aggregate.
    /// </summary>
    /// <param name="action">Action to compare.</param>
    /// <returns>True, if the actions are similar. Otherwise false.</returns>
    public override bool CompareProperty(CommandBase2 action)
    {
        // The TypeName check must come before the cast, which would throw for any other action
        // type.
        if (action.TypeName != TypeName)
        {
            return false;
        }

        var actionEdit = (ArtNetStripChangeAction)action;

        // Device and strip index alone decide similarity; strip contents are not compared.
        if (actionEdit.DeviceIndex != DeviceIndex ||
            actionEdit.StripIndex != StripIndex)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copy the original value of a property, if it is also used in an other action.
    /// </summary>
    /// <param name="action">Action with the original value that is changed.</param>
    /// <returns>True, if the property were the same.</returns>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action))
            return false;

        var actionEdit = (ArtNetStripChangeAction)action;
        // The other action's OldStrip is taken over, so undoing this action restores the strip as
        // it was before that earlier action.
        OldStrip = actionEdit.OldStrip?.Duplicate();

        return true;
    }


}
