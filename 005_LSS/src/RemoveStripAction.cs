/*
 * Edit action for removing one strip. It holds the strip's index, an output index, the strip data,
 * and dictionaries of the output strips, channels and animations removed with it. Clear, Copy and
 * Clone handle only the index, the output index and Data; the removed-item collections are left as
 * they are.
 */
using System.Collections.Generic;
using LSS.Data.Scenes.StripScene;

/// <summary>
/// UndoAction for removing strip
/// </summary>
public sealed class RemoveStripAction : CommandBase2
{
    private LedStrip Data;
    private int StripIndex = -1;
    private int OutputIndex = -1;
    private Dictionary<StripLocation, OutputStrip> RemovedStrips = new Dictionary<StripLocation, OutputStrip>();
    private List<ChannelSlot2> RemovedChannels = new List<ChannelSlot2>();
    private Dictionary<StripAddress, StripAnimation> RemovedAnimations = new Dictionary<StripAddress, StripAnimation>();

    public RemoveStripAction() : base() { }
    public RemoveStripAction(int InStripIndex) : base()
    {
        this.StripIndex = InStripIndex;
    }

    public override string TypeName { get { return "RemoveStrip"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override void Clear()
    {
        StripIndex = -1;
        OutputIndex = -1;
        Data       = null;
    }

    public override void Copy(CommandBase2 copyFrom)
    {
        Clear();
        var action = (RemoveStripAction)copyFrom;
        this.StripIndex = action.StripIndex;
        this.OutputIndex = action.OutputIndex;
        // Data is shared with the source action, not copied.
        this.Data = action.Data;
    }

    public override CommandBase2 Clone()
    {
        RemoveStripAction action = new RemoveStripAction();
        action.Copy(this);
        return action;
    }

    /// <summary>
    /// Key of RemovedStrips; the parameterless constructor gives Index -1 and an empty GridCell as
    /// the unset value.
    /// </summary>
    private struct StripLocation
    {
        public int Index;
        public GridCell Address;

        public StripLocation()
        {
            Index = -1;
            Address = GridCell.CreateEmpty();
        }
    }
}
