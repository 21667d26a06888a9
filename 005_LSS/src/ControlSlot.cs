/*
 * Addresses a slot in a command list by list kind, an optional scene key and an index. Kind Unset
 * and Slot -1 act as the unassigned values. Equality compares all three fields.
 */
global using ChannelAddress2 = ControlSlot;
/// <summary>
/// Identifies a slot in a command list, optionally tied to a scene
/// </summary>
public struct ControlSlot
{
    public CommandListKind Key = default;
    public SceneKey Kind = SceneKey.Unset;
    public int Slot = -1;

    public ControlSlot()
    {
    }

    public ControlSlot(CommandListKind key, int slot)
    {
        this.Key = key;
        this.Slot = slot;
    }

    public ControlSlot(SceneKey kind, CommandListKind key, int slot)
    {
        this.Kind = kind;
        this.Key = key;
        this.Slot = slot;
    }

    /// <summary>
    /// This equals a default-constructed slot, because Kind keeps its Unset initializer and Slot is
    /// -1 in both.
    /// </summary>
    public static ControlSlot Empty = new ControlSlot(default(CommandListKind), -1);

    public static bool operator ==(ControlSlot x, ControlSlot y)
    {
        return
            x.Key == y.Key &&
            x.Kind == y.Kind &&
            x.Slot == y.Slot;
    }

    public static bool operator !=(ControlSlot x, ControlSlot y)
    {
        return !(x == y);
    }
}
