/*
 * Undoable edit of one color slot of an RGB cube, chosen by ballId and colorIndex.
 * RememberOrigValue saves a clone of the slot's current color, Execute copies newColor into the
 * slot, and InvExecute copies origColor back, both writing into the existing ColorChannels object.
 * When the new shell window's active view is a MappingView, that view is refreshed; otherwise the
 * last opened window updates its controls. CompareProperty treats actions on the same cube and
 * slot as one edit, so CopyOrigValue can take over the earlier original.
 */
using System;
using LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Action that can change a single RGB cube color.
/// </summary>
public sealed class SetRgbCubeColorAction : CommandBase2
{
    // new color
    private ColorChannels? newColor;

    // original color
    private ColorChannels? origColor;

    // cube id of RGB cube to be changed
    private TypedIndex ballId;

    // color index of RGB cube
    private ColorBalancePreset.ColorBalanceKey colorIndex;

    /// <summary>
    /// The invalid color index makes Execute, InvExecute and RememberOrigValue skip any write to
    /// the cube.
    /// </summary>
    public SetRgbCubeColorAction()
    {
        ballId = TypedIndex.Empty;
        colorIndex = ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex;
    }

    /// <summary>
    /// origColor stays unset here; RememberOrigValue or CopyOrigValue fills it in before an undo.
    /// </summary>
    public SetRgbCubeColorAction(TypedIndex newBallId, ColorBalancePreset.ColorBalanceKey newColorIndex, ColorChannels c)
    {
        ballId = newBallId;
        colorIndex = newColorIndex;
        newColor = c;
    }

    public override string TypeName => "SetCBRgbCubeColor";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel eeModel)
    {
        // The description is fixed text and does not depend on the cube or the color.
        return "Set color fade";
    }

    public override void Clear()
    {
        ballId = TypedIndex.Empty;
        colorIndex = ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex;
        newColor = null;
        origColor = null;
    }

    public override void Copy(CommandBase2 copyFrom)
    {
        Clear();

        var other = (SetRgbCubeColorAction)copyFrom;
        ballId = other.ballId;
        colorIndex = other.colorIndex;
        newColor = other.newColor.Clone();
        origColor = other.origColor.Clone();
    }

    public override CommandBase2 Clone()
    {
        var newCopy = new SetRgbCubeColorAction();
        newCopy.Copy(this);
        return newCopy;
    }

    public override void Execute(MainViewModel eeModel)
    {
        var shellWindow = eeModel.NewShellWindow;
        if (shellWindow != null)
        {
            // Only a MappingView as the active view takes this branch; any other view, or no shell
            // window, falls through to the path below.
            var isKnownScene = shellWindow.ActiveView as MappingView;
            if (isKnownScene != null)
            {
                var isColorMapMapping = isKnownScene;
                var cube = eeModel.Workspace.GetCube(ballId);
                // The invalid index is the only value rejected. Any other key is cast to int and
                // used as the index into RgbColors.
                if (colorIndex != ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex)
                {
                    // CopyFrom writes into the slot's existing ColorChannels object instead of
                    // replacing it.
                    cube.RgbColors[(int)colorIndex].CopyFrom(newColor);
                }

                isColorMapMapping.Refresh();
                return;
            }
        }

        // This path makes the same change but refreshes the last opened window instead of the
        // mapping view.
        var rgbCube = eeModel.Workspace.GetCube(ballId);
        if (colorIndex != ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex)
        {
            rgbCube.RgbColors[(int)colorIndex].CopyFrom(newColor);
        }

        eeModel.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(MainViewModel eeModel)
    {
        var shellWindow = eeModel.NewShellWindow;
        if (shellWindow != null)
        {
            var isKnownScene = shellWindow.ActiveView as MappingView;
            if (isKnownScene != null)
            {
                var isColorMapMapping = isKnownScene;
                var cube = eeModel.Workspace.GetCube(ballId);
                if (colorIndex != ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex)
                {
                    // The undo restores the saved color through the same in-place copy, keeping
                    // the same object in the slot.
                    cube.RgbColors[(int)colorIndex].CopyFrom(origColor);
                }

                isColorMapMapping.Refresh();
                return;
            }
        }

        var rgbCube = eeModel.Workspace.GetCube(ballId);
        if (colorIndex != ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex)
        {
            rgbCube.RgbColors[(int)colorIndex].CopyFrom(origColor);
        }

        eeModel.LastOpenedWindow.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel eeModel)
    {
        var rgbCube = eeModel.Workspace.GetCube(ballId);
        if (colorIndex != ColorBalancePreset.ColorBalanceKey.RGBCCI_InvalidColorIndex)
        {
            // A clone is saved because later CopyFrom calls into this slot would otherwise change
            // the saved original as well.
            origColor = rgbCube.RgbColors[(int)colorIndex].Clone();
        }
        else
        {
            // With no valid slot, origColor still gets a value, although InvExecute never writes
            // it because of the same guard.
            origColor = new ColorChannels();
        }
    }

    public override bool CopyOrigValue(CommandBase2 compAction)
    {
        if (!CompareProperty(compAction))
        {
            return false;
        }

        var other = (SetRgbCubeColorAction)compAction;
        origColor = other.origColor.Clone();
        return true;
    }

    public override bool CompareProperty(CommandBase2 compAction)
    {
        if (compAction.TypeName != TypeName)
        {
            return false;
        }

        var other = (SetRgbCubeColorAction)compAction;
        // Only the cube and slot are compared, not the colors, so repeated changes to one slot
        // match each other.
        if (other.ballId == ballId)
            if (other.colorIndex == colorIndex)
            {
                return true;
            }

        return false;
    }
}
