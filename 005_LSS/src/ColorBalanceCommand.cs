/*
 * Reversible edit that sets a color balance index on one target: a video element addressed by
 * selEntity or, when no element is set, the source or animation resolved from a mapping node.
 * RememberOrigValue reads the current index into origColorBalanceIndex. Execute writes
 * newColorBalanceIndex, and InvExecute writes the remembered value back. All three resolve the
 * target through the workspace in the same order. CompareProperty and CopyOrigValue let another
 * command for the same target hand over its remembered original.
 */
global using SetColorBalanceAction = ColorBalanceCommand;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class ColorBalanceCommand : CommandBase2
{
    /// <summary>
    /// Element target; whenever it is not Unset it takes precedence over mappingNode in every
    /// method.
    /// </summary>
    private ElementAddress selEntity = ElementAddress.Unset;

    private ItemRef mappingNode = ItemRef.Empty();

    private int newColorBalanceIndex = -1;

    /// <summary>
    /// Stays -1 until RememberOrigValue or CopyOrigValue fills it, and InvExecute writes whatever
    /// it holds.
    /// </summary>
    private int origColorBalanceIndex = -1;

    public ColorBalanceCommand()
    {
    }

    /// <summary>
    /// Each targeted constructor sets one target only, so the other keeps its unset value and the
    /// branch tests below choose the right path.
    /// </summary>
    public ColorBalanceCommand(ElementAddress entity, int newIndex)
    {
        selEntity = entity;
        newColorBalanceIndex = newIndex;
    }

    public ColorBalanceCommand(ItemRef mapping, int newIndex)
    {
        mappingNode = mapping;
        newColorBalanceIndex = newIndex;
    }

    public override string TypeName => "SetColorBalance";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel contextNode) => $"Set color balance";

    public override void Clear()
    {
        selEntity = ElementAddress.Unset;
        mappingNode = ItemRef.Empty();
        newColorBalanceIndex = -1;
        origColorBalanceIndex = -1;
    }

    public override void Copy(CommandBase2 sourceCommand)
    {
        Clear();
        ColorBalanceCommand sourceCommand2 = (ColorBalanceCommand)sourceCommand;
        // All four fields are copied, including the remembered original, so a clone can be
        // reversed without reading the target again.
        selEntity = sourceCommand2.selEntity;
        mappingNode = sourceCommand2.mappingNode;
        newColorBalanceIndex = sourceCommand2.newColorBalanceIndex;
        origColorBalanceIndex = sourceCommand2.origColorBalanceIndex;
    }

    public override CommandBase2 Clone()
    {
        ColorBalanceCommand setColorBalance = new ColorBalanceCommand();
        setColorBalance.Copy(this);
        return setColorBalance;
    }

    public override void Execute(MainViewModel context)
    {
        if (selEntity != ElementAddress.Unset)
        {
            ColorAdjustments adjustments = context.Workspace.ResolveVideoTarget(selEntity);
            adjustments.ColorBalanceIndex = newColorBalanceIndex;
        }
        else if (mappingNode != ItemRef.Empty())
        {
            ColorBalanceRef target = context.Workspace.ResolveMapping(mappingNode);
            // A mapping resolves to a source or an animation; source wins when both are present,
            // and nothing is written when neither is.
            if (target.source != null)
            {
                target.source.ColorBalanceIndex = newColorBalanceIndex;
            }
            else if (target.animation != null)
            {
                target.animation.ColorBalanceIndex = newColorBalanceIndex;
            }
        }

        // The refresh happens only when the new shell's active view is a mapping view; other views
        // are left untouched.
        ShellWindow newShellWindow = context.NewShellWindow;
        (newShellWindow?.ActiveView as MappingView)?.Refresh();
    }

    public override void InvExecute(MainViewModel context)
    {
        if (selEntity != ElementAddress.Unset)
        {
            ColorAdjustments adjustments = context.Workspace.ResolveVideoTarget(selEntity);
            adjustments.ColorBalanceIndex = origColorBalanceIndex;
        }
        else if (mappingNode != ItemRef.Empty())
        {
            ColorBalanceRef target = context.Workspace.ResolveMapping(mappingNode);
            if (target.source != null)
            {
                target.source.ColorBalanceIndex = origColorBalanceIndex;
            }
            else if (target.animation != null)
            {
                target.animation.ColorBalanceIndex = origColorBalanceIndex;
            }
        }

        ShellWindow newShellWindow = context.NewShellWindow;
        (newShellWindow?.ActiveView as MappingView)?.Refresh();
    }

    public override void RememberOrigValue(MainViewModel context)
    {
        if (selEntity != ElementAddress.Unset)
        {
            ColorAdjustments adjustments = context.Workspace.ResolveVideoTarget(selEntity);
            origColorBalanceIndex = adjustments.ColorBalanceIndex;
        }
        else if (mappingNode != ItemRef.Empty())
        {
            ColorBalanceRef target = context.Workspace.ResolveMapping(mappingNode);
            if (target.source != null)
            {
                origColorBalanceIndex = target.source.ColorBalanceIndex;
            }
            else if (target.animation != null)
            {
                origColorBalanceIndex = target.animation.ColorBalanceIndex;
            }
        }
    }

    public override bool CopyOrigValue(CommandBase2 sourceCommand)
    {
        // Only a command with the same type and the same two targets may hand over its original;
        // otherwise this command keeps its own.
        if (!CompareProperty(sourceCommand))
        {
            return false;
        }

        ColorBalanceCommand setColorBalance = (ColorBalanceCommand)sourceCommand;
        origColorBalanceIndex = setColorBalance.origColorBalanceIndex;
        return true;
    }

    public override bool CompareProperty(CommandBase2 command)
    {
        // The type name check guards the cast below.
        if (command.TypeName != TypeName)
        {
            return false;
        }

        ColorBalanceCommand setColorBalance = (ColorBalanceCommand)command;
        // Both targets are compared, unset ones included, so two commands match only when element
        // and mapping node are both equal.
        if (setColorBalance.selEntity != selEntity)
        {
            return false;
        }

        if (setColorBalance.mappingNode != mappingNode)
        {
            return false;
        }

        return true;
    }
}
