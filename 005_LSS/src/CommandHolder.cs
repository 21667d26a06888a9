/*
 * A DMX channel entry whose ResetDefaults keeps the same command instance: it clears that
 * command's contents and attaches it again after the base reset.
 */
global using ClearCommandAction = CommandHolder;
public sealed class CommandHolder : DmxChannel2
{
    public CommandHolder()
    {
    }

    public CommandHolder(int dMX_address, bool isEnabled, CommandBase2 command) : base(dMX_address, isEnabled, command)
    {
    }

    public override void ResetDefaults()
    {
        CommandBase2 command = Command;
        base.ResetDefaults();
        if (command != null)
        {
            command.Clear();
            Command = command;
        }
    }

    /// <summary>
    /// The copy's state comes from CopyFrom on a fresh instance.
    /// </summary>
    public CommandHolder Duplicate()
    {
        CommandHolder copy = new CommandHolder();
        copy.CopyFrom(this);
        return copy;
    }
}
