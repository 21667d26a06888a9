/*
 * Undoable edit that replaces the animation of one strip in a strip scene. RememberOrigValue saves
 * a clone of the current animation, Execute applies newStripAnim, and InvExecute puts
 * origStripAnim back. Each of them either copies the data into the existing animation object or,
 * when there is no such object, sets it through the scene's SetAnimationForStrip. CompareProperty
 * decides when two actions count as the same edit, and CopyOrigValue then lets this action take
 * over the other action's original. Either path refreshes the last opened window and shell view if
 * they exist.
 */
global using AnimationChange = ChangeStripSceneAnimAction;
using System;
using LSS.Data.Scenes.StripScene;
using LSS.GUI;
using ReactiveUI;

/// <summary>
/// Action that changes a strip scene animation
/// </summary>
public sealed class ChangeStripSceneAnimAction : CommandBase2
{
    // id of strip scene animation to be changed
    private ChannelKey animId;

    // new strip scene animation
    private StripAnimation? newStripAnim;

    // original strip scene animation
    private StripAnimation? origStripAnim;

    private string strAnimationID;


    public ChangeStripSceneAnimAction() { }

    /// <summary>
    /// Sets the animation of the strip at addr to newStripAnim. A non-empty strAnimationID makes
    /// consecutive edits with the same id one edit (see CompareProperty).
    /// </summary>
    public ChangeStripSceneAnimAction(StripAddress addr, StripAnimation? newStripAnim, string description, string strAnimationID = "")
    {
        // Clear resets every field first, so origStripAnim stays null until RememberOrigValue or
        // CopyOrigValue sets it.
        Clear();
        // The Layer of this key later selects both the scene and the strip index within it.
        animId = new ChannelKey(addr);
        this.newStripAnim = newStripAnim;
        description5 = description;
        this.strAnimationID = strAnimationID;
    }

    /// <summary>
    /// The same for the animation at animAddr, the address the strip animation editor holds.
    /// </summary>
    public ChangeStripSceneAnimAction(ChannelKey animAddr, StripAnimation? newStripAnim, string description, string strAnimationID = "")
    {
        Clear();
        animId = animAddr;
        this.newStripAnim = newStripAnim;
        description5 = description;
        this.strAnimationID = strAnimationID;
    }

    public override string TypeName => "ChangeStripSceneAnim";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel eeModel)
    {
        return description5;
    }

    public override void Clear()
    {
        newStripAnim = null;
        origStripAnim = null;
        animId = ChannelKey.Empty;
        description5 = "";
        strAnimationID = "";
    }

    public override void Copy(CommandBase2 copyFrom)
    {
        Clear();

        var other = (ChangeStripSceneAnimAction)copyFrom;
        // Clone is called so that the copy and the source do not share one StripAnimation object,
        // since Execute and InvExecute copy data out of these objects.
        newStripAnim = other.newStripAnim != null ? other.newStripAnim.Clone() : null;

        origStripAnim = other.origStripAnim != null ? other.origStripAnim.Clone() : null;

        description5 = other.description5;
        animId = other.animId;
        strAnimationID = other.strAnimationID;
    }

    public override CommandBase2 Clone()
    {
        var copy = new ChangeStripSceneAnimAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel eeModel)
    {
        // GetStripAnimation gives the animation object that exists at animId, or null. When it
        // exists and a new animation is given, the edit is applied in place and the method returns
        // early.
        var strip = eeModel.GetStripAnimation(animId);
        var strips = eeModel.WEStrips;
        if (strip != null)
        {
            if (newStripAnim != null)
            {
                // Only a non-default layer address is resolved to a strip index. newStripAnim then
                // gets the Id of the LED strip at that index before its data is used.
                if (animId.Layer != StripAddress.Default)
                {
                    var led_strip = strips.LEDStrips[animId.Layer.GetStripIndex()];
                    newStripAnim.StripId = led_strip.Id;
                }

                // The data is written into the existing object rather than replacing it, so any
                // reference already held to that animation sees the change.
                strip.CopyDataFrom(newStripAnim);

                var window = eeModel.LastOpenedWindow;

                window?.UpdateControls();


                var shell = eeModel.LastOpenedShellView;
                shell?.Refresh();
                return;
            }
        }

        // This point is reached when no animation exists at animId or newStripAnim is null. With a
        // default layer nothing is changed. Otherwise the scene stores newStripAnim, which may be
        // null, for that strip. For example, a null newStripAnim on a strip that has an animation
        // ends here with SetAnimationForStrip(index, null).
        if (animId.Layer != StripAddress.Default)
        {
            var temp = eeModel.Workspace.GetScene(animId.Layer.GetScene()) as StripScene2;
            if (newStripAnim != null)
            {
                var led_strip = strips.LEDStrips[animId.Layer.GetStripIndex()];
                newStripAnim.StripId = led_strip.Id;
            }

            temp.SetAnimationForStrip(animId.Layer.GetStripIndex(), newStripAnim);


            // The strip's animation may have appeared or gone, so the selection-related properties
            // are raised again.
            eeModel.RaisePropertyChanged("SelStripAnim");

            eeModel.RaisePropertyChanged("IsAnyStripAnimationSelected");
            eeModel.RaisePropertyChanged("IsNoStripAnimationSelected");


            var window = eeModel.LastOpenedWindow;

            window?.UpdateControls();


            var shell = eeModel.LastOpenedShellView;
            shell?.Refresh();
        }
    }

    public override void InvExecute(MainViewModel eeModel)
    {
        // This mirrors Execute. The in-place copy is used only when both the current animation and
        // origStripAnim exist. Otherwise origStripAnim, which is null when the strip had no
        // animation before, is handed back to the scene.
        var strip = eeModel.GetStripAnimation(animId);
        if (strip != null)
        {
            if (origStripAnim != null)
            {
                strip.CopyDataFrom(origStripAnim);

                var window = eeModel.LastOpenedWindow;

                window?.UpdateControls();


                var shell = eeModel.LastOpenedShellView;
                shell?.Refresh();
                return;
            }
        }

        var fg_strips = eeModel.Workspace.GetScene(animId.Layer.GetScene()) as StripScene2;
        fg_strips.SetAnimationForStrip(animId.Layer.GetStripIndex(), origStripAnim);

        eeModel.RaisePropertyChanged("SelStripAnim");

        eeModel.RaisePropertyChanged("IsAnyStripAnimationSelected");
        eeModel.RaisePropertyChanged("IsNoStripAnimationSelected");


        var invWindow = eeModel.LastOpenedWindow;

        invWindow?.UpdateControls();


        var invShell = eeModel.LastOpenedShellView;
        invShell?.Refresh();
    }

    public override void RememberOrigValue(MainViewModel eeModel)
    {
        var strip = eeModel.GetStripAnimation(animId);
        // A clone is saved because Execute may later overwrite the live object in place with
        // CopyDataFrom, which would otherwise change the saved original too.
        origStripAnim = strip != null ? strip.Clone() : null;
    }

    public override bool CopyOrigValue(CommandBase2 compAction)
    {
        // The original is taken over only from an action that CompareProperty accepts as the same
        // edit.
        if (!CompareProperty(compAction))
        {
            return false;
        }

        var other = (ChangeStripSceneAnimAction)compAction;
        origStripAnim = other.origStripAnim != null ? other.origStripAnim.Clone() : null;

        return true;
    }

    /// <summary>
    /// Checks if two actions are same.
    /// </summary>
    /// <param name="compAction">action to compare to</param>
    /// <returns>true if same; false otherwise</returns>
    public override bool CompareProperty(CommandBase2 compAction)
    {
        if (compAction.TypeName != TypeName)
        {
            return false;
        }

        var other = (ChangeStripSceneAnimAction)compAction;

        // When this action has a non-empty id, a matching id makes the two actions equal whatever
        // their contents. The other action's id is only checked in that case.
        if (strAnimationID != "")
        {
            if (strAnimationID == other.strAnimationID)
            {
                return true;
            }
        }

        // This holds the other action's new animation, not its original, so two new animations are
        // compared.
        var origStripAnim_ = other.newStripAnim;

        if (newStripAnim == null || origStripAnim_ == null)
        {
            return false;
        }


        // Without a matching id, both new animations must exist and must not differ in more than
        // one respect for the actions to count as the same.
        return (newStripAnim.HasMoreThanOneDiff(origStripAnim_) == false);
    }
}
