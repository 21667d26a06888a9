/*
 * Removes the net mapping at a given index from the workspace as an undoable edit. Execute reads
 * the mapping at the stored index, keeps a reference to it and removes it. InvExecute puts that
 * same object back at the same index, so Execute must run before InvExecute.
 */
using Avalonia.Threading;
using LSS.GUI.NewDesign;
using FenbeRa;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using Newtonsoft.Json;

/// <summary>
/// Remove a net mapping
/// </summary>
public sealed class RemoveNetMappingCommand : CommandBase2
{
    private NetworkDevice mRemovedMapping;
    /// <summary>
    /// The value -1 marks no index: the parameterless constructor and Clear leave it there, and
    /// Copy takes the index from another command.
    /// </summary>
    private int mIndex = -1;

    public RemoveNetMappingCommand()
    {
    }

    public RemoveNetMappingCommand(int index)
    {
        mIndex = index;
    }

    public override string TypeName => "RemoveMapping";
    public override ActionKind ActionType => ActionKind.Edit;
    public override string GenerateDescription(MainViewModel context)
    {
        return "Remove Net Mapping";
    }
    public override void Clear()
    {
        mIndex = -1;

        mRemovedMapping = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();

        RemoveNetMappingCommand b = (RemoveNetMappingCommand)other;
        mIndex = b.mIndex;
        // The removed mapping is shared by reference with the source command, not copied.
        mRemovedMapping = b.mRemovedMapping;
    }

    public override CommandBase2 Clone()
    {
        RemoveNetMappingCommand s = new RemoveNetMappingCommand();
        s.Copy(this);
        return s;
    }

    /// <summary>
    /// Takes the mapping at the index out of the workspace's mappings and keeps it for undo.
    /// </summary>
    public override void Execute(MainViewModel context)
    {
        NetMappingManager mappings = context.Workspace.WEMapping;
        mRemovedMapping = mappings[mIndex];
        mappings.RemoveMapping(mRemovedMapping);
    }

    public override void InvExecute(MainViewModel context)
    {
        context.Workspace.WEMapping.InsertMapping(mIndex, mRemovedMapping);
    }
}
