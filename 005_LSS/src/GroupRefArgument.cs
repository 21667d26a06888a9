/*
 * Undoable selection command that sets the context's selected example group path.
 * RememberOrigValue stores the current selection so that InvExecute can put it back after Execute.
 */
global using SelectExampleGroupObjectCommand = GroupRefArgument;
using System;

using FenbeRa.Xml;

/// <summary>
/// Set Selected Example Group Object
/// </summary>
public sealed class GroupRefArgument : IEditCommand
{
    /// <summary>
    /// The path to select, and the selection that was active before; both start as
    /// ExampleLocation.Empty.
    /// </summary>
    private ExampleLocation ExGrObjectPath = ExampleLocation.Empty;
    private ExampleLocation OriginalExGrObjectPath = ExampleLocation.Empty;

    #region Properties

    public override string TypeName => "SelectExampleGroupObject";

    public override ActionKind ActionType => ActionKind.Select;

    #endregion

    #region Construction

    public GroupRefArgument()
    {

    }

    public GroupRefArgument(ExampleLocation newUSObjectToMake)
    {
        ExGrObjectPath = newUSObjectToMake;
    }

    #endregion

    #region Methods

    /// <summary>
    /// First tries to resolve the path as an example animation, then as a group; if neither
    /// resolves, the text reads as an unselect.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        ExampleWorkspaceItem animation = context.WEExamples.LoadExampleGerManimation(ExGrObjectPath);

        if (animation != null)
        {
            return "Select example group " + animation.ExampleText;
        }
        else
        {
            ExampleGroup group = context.WEExamples.LoadGroup(ExGrObjectPath);

            if (group != null)
            {
                return "Select example group " + group.Name;
            }
        }

        return "Unselect example group";
    }

    public override void Clear()
    {
        ExGrObjectPath = ExampleLocation.Empty;
        OriginalExGrObjectPath = ExampleLocation.Empty;
    }

    public override void Copy(IEditCommand act)
    {
        Clear();

        // The cast throws if act is of another command type.
        GroupRefArgument source = (GroupRefArgument)act;

        ExGrObjectPath = source.ExGrObjectPath;
        OriginalExGrObjectPath = source.OriginalExGrObjectPath;
    }

    public override IEditCommand Clone()
    {
        GroupRefArgument newAction = new GroupRefArgument();

        newAction.Copy(this);

        return newAction;
    }

    public override void Execute(ActionContext processData)
    {
        processData.SelExampleGroupObjectPath = ExGrObjectPath;
    }

    public override void InvExecute(ActionContext processData)
    {
        processData.SelExampleGroupObjectPath = OriginalExGrObjectPath;
    }

    /// <summary>
    /// Matching uses TypeName only, so any two instances of this command match.
    /// </summary>
    public override bool CompareProperty(IEditCommand obj)
    {
        return obj.TypeName == TypeName;
    }

    public override void RememberOrigValue(ActionContext processData)
    {
        OriginalExGrObjectPath = processData.SelExampleGroupObjectPath;
    }

    /// <summary>
    /// Adopts the other command's remembered selection without checking its TypeName; the result is
    /// always true.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand obj)
    {
        GroupRefArgument act = (GroupRefArgument)obj;

        OriginalExGrObjectPath = act.OriginalExGrObjectPath;

        return true;
    }

    #endregion
}
