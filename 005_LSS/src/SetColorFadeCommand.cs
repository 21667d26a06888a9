global using SetColorFadeAction2 = SetColorFadeCommand;
using System;
using LSS.GUI;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Laser;
using FenbeRa.Xml;
using ColorBalanceTarget = ColorBalancePreset.ColorBalanceTarget;

#nullable enable

/// <summary>
/// This command may set Color Fade properties in Mapping window.
/// </summary>
public sealed class SetColorFadeCommand : IEditCommand
{
    private LinearFunction? _newLinearFunction;
    private LinearFunction? _origLinearFunction;
    private SourceRef _bankEnum = SourceRef.Empty;
    private ColorBalanceTarget _color = ColorBalanceTarget.None;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SetColorFadeCommand()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SetColorFadeCommand(SourceRef idb, ColorBalanceTarget c, LinearFunction nlf)
    {
        _bankEnum = idb;
        _color = c;
        _newLinearFunction = nlf;
    }

    /// <summary>
    /// Type name.
    /// </summary>
    public override string TypeName
    {
        get { return "SetCBFade"; }
    }

    /// <summary>
    /// Action Type
    /// </summary>
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(ActionContext ctx)
    {
        return "Set color fade";
    }

    /// <summary>
    /// Clear method.
    /// </summary>
    public override void Clear()
    {
        _bankEnum = SourceRef.Empty;
        _color = ColorBalanceTarget.None;
        _newLinearFunction = null;
        _origLinearFunction = null;
    }

    /// <summary>
    /// Copy method.
    /// </summary>
    /// <param name="cmd">Command to be copied.</param>
    public override void Copy(IEditCommand cmd)
    {
        Clear();
        SetColorFadeCommand sccCmd = (SetColorFadeCommand)cmd;
        _bankEnum = sccCmd._bankEnum;
        _color = sccCmd._color;
        // Either fade can still be null here, such as before RememberOrigValue runs, and Clone on
        // null throws.
        _newLinearFunction = sccCmd._newLinearFunction.Clone();
        _origLinearFunction = sccCmd._origLinearFunction.Clone();
    }

    /// <summary>
    /// Method that clones this instance and returns the clone.
    /// </summary>
    /// <returns>The clone</returns>
    public override IEditCommand Clone()
    {
        SetColorFadeCommand retValue = new SetColorFadeCommand();
        retValue.Copy(this);
        return retValue;
    }

    /// <summary>
    /// This method makes the assignment of the a color fade. Warning. This method does not support the command pattern.
    /// </summary>
    /// <param name="ctx">Context where the command will be executed.</param>
    public override void Execute(ActionContext ctx)
    {
        // When the mapping view is active, only that view is refreshed; otherwise the last opened
        // window updates its controls.
        if (ctx.NewShellWindow is { } window)
        {
            if (window.ActiveView is MappingView currentView)
            {
                var colorBank = ctx.Workspace.GetColorBankById(_bankEnum);
                // ColorBalanceTarget.None or any other value changes no fade but still triggers a
                // refresh.
                if (_color == ColorBalanceTarget.Red)
                {
                    colorBank.FadeR.Copy(_newLinearFunction);
                }
                else if (_color == ColorBalanceTarget.Green)
                {
                    colorBank.FadeG.Copy(_newLinearFunction);
                }
                else if (_color == ColorBalanceTarget.Blue)
                {
                    colorBank.FadeB.Copy(_newLinearFunction);
                }
                else if (_color == ColorBalanceTarget.White)
                {
                    colorBank.FadeW.Copy(_newLinearFunction);
                }
                currentView.Refresh();
                return;
            }
        }

        var bank = ctx.Workspace.GetColorBankById(_bankEnum);
        if (_color == ColorBalanceTarget.Red)
        {
            bank.FadeR.Copy(_newLinearFunction);
        }
        else if (_color == ColorBalanceTarget.Green)
        {
            bank.FadeG.Copy(_newLinearFunction);
        }
        else if (_color == ColorBalanceTarget.Blue)
        {
            bank.FadeB.Copy(_newLinearFunction);
        }
        else if (_color == ColorBalanceTarget.White)
        {
            bank.FadeW.Copy(_newLinearFunction);
        }

        ctx.LastOpenedWindow?.UpdateControls();
    }

    /// <summary>
    /// Inverse method.
    /// </summary>
    /// <param name="ctx">Context where the command will be executed.</param>
    public override void InvExecute(ActionContext ctx)
    {
        if (ctx.NewShellWindow is { } window)
        {
            if (window.ActiveView is MappingView currentView)
            {
                var colorBank = ctx.Workspace.GetColorBankById(_bankEnum);
                if (_color == ColorBalanceTarget.Red)
                {
                    colorBank.FadeR.Copy(_origLinearFunction);
                }
                else if (_color == ColorBalanceTarget.Green)
                {
                    colorBank.FadeG.Copy(_origLinearFunction);
                }
                else if (_color == ColorBalanceTarget.Blue)
                {
                    colorBank.FadeB.Copy(_origLinearFunction);
                }
                else if (_color == ColorBalanceTarget.White)
                {
                    colorBank.FadeW.Copy(_origLinearFunction);
                }
                currentView.Refresh();
                return;
            }
        }
        
        var bank = ctx.Workspace.GetColorBankById(_bankEnum);
        if (_color == ColorBalanceTarget.Red)
        {
            bank.FadeR.Copy(_origLinearFunction);
        }
        else if (_color == ColorBalanceTarget.Green)
        {
            bank.FadeG.Copy(_origLinearFunction);
        }
        else if (_color == ColorBalanceTarget.Blue)
        {
            bank.FadeB.Copy(_origLinearFunction);
        }
        else if (_color == ColorBalanceTarget.White)
        {
            bank.FadeW.Copy(_origLinearFunction);
        }

        ctx.LastOpenedWindow?.UpdateControls();
    }

    /// <summary>
    /// Remember the original value.
    /// </summary>
    /// <param name="ctx">Context where the command will be executed.</param>
    public override void RememberOrigValue(ActionContext ctx)
    {
        var bank = ctx.Workspace.GetColorBankById(_bankEnum);
        if (_color == ColorBalanceTarget.Red)
        {
            // Stores a clone so that later changes to the bank fade do not alter the remembered
            // value.
            _origLinearFunction = bank.FadeR.Clone();
        }
        else if (_color == ColorBalanceTarget.Green)
        {
            _origLinearFunction = bank.FadeG.Clone();
        }
        else if (_color == ColorBalanceTarget.Blue)
        {
            _origLinearFunction = bank.FadeB.Clone();
        }
        else if (_color == ColorBalanceTarget.White)
        {
            _origLinearFunction = bank.FadeW.Clone();
        }
    }

    /// <summary>
    /// Copy the original value from other command.
    /// </summary>
    /// <param name="cmd">Command</param>
    /// <returns>True if the command was successful completed.</returns>
    public override bool CopyOrigValue(IEditCommand cmd)
    {
        // Merging works only with a command for the same bank and colour; the other command's
        // original value is taken, so undo returns to the state before the first edit.
        if (!CompareProperty(cmd))
        {
            return false;
        }

        SetColorFadeCommand sccCmd = (SetColorFadeCommand)cmd;
        _origLinearFunction = sccCmd._origLinearFunction.Clone();
        return true;
    }

    /// <summary>
    /// Compare property.
    /// </summary>
    /// <param name="cmd">Other command.</param>
    /// <returns>True if the commands have the same property.</returns>
    public override bool CompareProperty(IEditCommand cmd)
    {
        // The type name is checked before the cast, so a different command type returns false
        // instead of throwing.
        if (cmd.TypeName != this.TypeName)
        {
            return false;
        }

        SetColorFadeCommand sccCmd = (SetColorFadeCommand)cmd;
        return sccCmd._bankEnum == _bankEnum && sccCmd._color == _color;
    }
}
