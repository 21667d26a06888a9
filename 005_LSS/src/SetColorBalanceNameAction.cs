/*
 * Undoable rename of the colour balance preset found by a TypedIndex. RememberOrigValue must run
 * before Execute to capture the current name, since InvExecute writes that remembered name back.
 * Both directions set the name and then refresh the new shell's mapping view, if active, or else
 * the last opened window. CompareProperty and CopyOrigValue treat two renames of the same preset
 * as the same property and let one adopt the other's remembered name.
 */
global using ColorBalanceNameAction = SetColorBalanceNameAction;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class SetColorBalanceNameAction : CommandBase2
{
    private TypedIndex type_ = TypedIndex.Empty;
    private string name_;
    /// <summary>
    /// Name captured by RememberOrigValue; constructors leave it unset.
    /// </summary>
    private string orig_;


    // SetColorBalanceNameAction
    public SetColorBalanceNameAction()
    {
    }

    // SetColorBalanceNameAction
    public SetColorBalanceNameAction(TypedIndex t, string n)
    {
        type_ = t;
        name_ = n;
    }


    // TypeName
    public override string TypeName
    {
        get => "SetCBName";
    }

    // ActionType
    public override ActionKind ActionType
    {
        get => ActionKind.Edit;
    }

    // GenerateDescription
    public override string GenerateDescription(MainViewModel context)
    {
        return "Change color balance";
    }

    // Clear
    public override void Clear()
    {
        type_ = TypedIndex.Empty;
        // Both names become empty strings, not null.
        name_ = orig_ = "";
    }

    // Copy
    public override void Copy(CommandBase2 a)
    {
        Clear();


        // With "as", a command of another type gives null, and the next line then throws
        // NullReferenceException.
        SetColorBalanceNameAction command = (a as SetColorBalanceNameAction);

        type_ = command.type_;
        name_ = command.name_;
        orig_ = command.orig_;
    }

    // Clone
    public override CommandBase2 Clone()
    {
        SetColorBalanceNameAction p = new SetColorBalanceNameAction();
        p.Copy(this);

        return p;
    }

    public override void Execute(MainViewModel context)
    {
        // Both branches set the name; they differ only in which UI is refreshed.
        if (context.NewShellWindow is not null)
        {
            if (context.NewShellWindow.ActiveView is MappingView mappingView)
            {
                ColorBalancePreset cb = context.Workspace.GetCB(type_);
                cb.Name = name_;

                mappingView.Refresh();
                return;
            }
        }

        ColorBalancePreset colorBalance = context.Workspace.GetCB(type_);
        colorBalance.Name = name_;

        context.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(MainViewModel context)
    {
        if (context.NewShellWindow is not null)
        {
            if (context.NewShellWindow.ActiveView is MappingView mappingView)
            {
                ColorBalancePreset cb = context.Workspace.GetCB(type_);
                cb.Name = orig_;

                mappingView.Refresh();
                return;
            }
        }

        ColorBalancePreset colorBalance = context.Workspace.GetCB(type_);
        colorBalance.Name = orig_;

        context.LastOpenedWindow.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel context)
    {
        // Reads the name before Execute overwrites it.
        ColorBalancePreset cb = context.Workspace.GetCB(type_);
        orig_ = cb.Name;
    }

    public override bool CopyOrigValue(CommandBase2 a)
    {
        // Returns false for another command type or another preset, leaving orig_ untouched.
        if (CompareProperty(a) == false)
            return false;

        SetColorBalanceNameAction command = (a as SetColorBalanceNameAction);
        // Adopts the other command's remembered name in place of this one's.
        orig_ = command.orig_;

        return true;
    }

    public override bool CompareProperty(CommandBase2 a)
    {
        if (a.TypeName != TypeName)
            return false;

        SetColorBalanceNameAction command = (a as SetColorBalanceNameAction);

        // Compares preset identity with TypedIndex's == operator; the names are not compared.
        return command.type_ == type_;
    }
}
