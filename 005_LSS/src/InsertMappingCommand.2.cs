/*
 * Holds an insert position and a net mapping for an edit command described as "Insert Net
 * Mapping". Clear resets both, and Clone builds an empty command and fills it through Copy.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Windows;
using FenbeRa;
using FenbeRa.LEDMatrix;

public sealed class InsertMappingCommand : IEditCommand
{
    /// <summary>
    /// -1 means no position is set; it is the default and the value Clear restores.
    /// </summary>
    int pos = -1;
    NetMapping netMapping;

    public InsertMappingCommand() { }

    public InsertMappingCommand(int pos, NetMapping netMapping)
    {
        this.pos = pos;
        this.netMapping = netMapping;
    }

    #region Properties

    public override string TypeName { get { return "InsertMapping"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    #endregion

    #region Methods

    public override string GenerateDescription(ActionContext union)
    {
        return "Insert Net Mapping";
    }

    public override void Clear()
    {
        pos = -1;
        netMapping = null;
    }

    public override void Copy(IEditCommand command)
    {
        Clear();

        // The cast throws InvalidCastException when command is another command type.
        InsertMappingCommand im = (InsertMappingCommand)command;
        pos = im.pos;
        netMapping = im.netMapping;
    }

    public override IEditCommand Clone()
    {
        InsertMappingCommand im = new InsertMappingCommand();
        im.Copy(this);
        return im;
    }

    #endregion
}
