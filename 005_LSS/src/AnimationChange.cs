/*
 * Records an undoable change to one strip animation, keeping clones of the new animation
 * (animationCopy) and of the one it replaces (originalAnimationCopy). Execute writes the new data
 * in one of two ways: into the animation found at the address, or, when none is found or there is
 * no new copy, by replacing the animation in the strip's scene slot. InvExecute follows the same
 * two paths with the original copy. RememberOrigValue captures the state that InvExecute restores.
 * CopyOrigValue takes over another command's original copy only when CompareProperty finds the two
 * commands matching.
 */
using LSS.Data.Scenes.StripScene;
using ReactiveUI;

public sealed class AnimationChange : IEditCommand
{
    /// <summary>
    /// Locates the animation: Primary gives the strip position and its scene, and Tertiary, when
    /// assigned, triggers an extra shell refresh in Execute.
    /// </summary>
    private AnimationAddress address;
    private StripAnimation animationCopy;
    private StripAnimation originalAnimationCopy;
    /// <summary>
    /// When non-empty and equal to another command's value, CompareProperty treats both commands as
    /// matching without comparing animations.
    /// </summary>
    private string originalItemUID;

    public override string TypeName => "ChangeStripSceneAnim";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context) => this.description;
    
    public override void Clear()
    {
        this.animationCopy = null;
        this.originalAnimationCopy = null;
        this.address = AnimationAddress.Default;
        this.description = "";
        this.originalItemUID = "";
    }

    public override void Copy(IEditCommand action1)
    {
        this.Clear();

        var action = (AnimationChange)action1;

        // Clones are taken so this command and its source never share one mutable animation.
        this.animationCopy = action.animationCopy != null ? action.animationCopy.Clone() : null;
        this.description = action.description;
        this.address = action.address;
        this.originalAnimationCopy = action.originalAnimationCopy != null ? action.originalAnimationCopy.Clone() : null;
        this.originalItemUID = action.originalItemUID;
    }

    public override IEditCommand Clone()
    {
        var action = new AnimationChange();

        action.Copy(this);

        return action;
    }

    public override void Execute(ActionContext context)
    {
        var anim = context.ToStripAnimation(this.address);
        var strips = context.WEStrips;

        if (anim is not null && this.animationCopy is not null)
        {   
            // The copy's StripId is set to the id of the LED strip currently at the address's
            // index, so the copied data points at that strip.
            if (this.address.Primary != StripPosition.Empty)
            {
                var leddStrip = strips.LEDStrips[this.address.Primary.GetStripIndex()];
                this.animationCopy.StripId = leddStrip.Id;
            }
            anim.CopyDataFrom(this.animationCopy);

            var mainWindow = context.LastOpenedWindow;
            if (mainWindow != null)
                mainWindow.UpdateControls();

            var shellWindow = context.LastOpenedShellView;
            if (shellWindow != null)
                shellWindow.Refresh();
        }
        else if (this.address.Primary != StripPosition.Empty)
        {
            var scene = context.Workspace.GetScene(this.address.Primary.GetSceneAddress()) as LedStripScene;
            if (this.animationCopy is not null)
            {
                var leddStrip = strips.LEDStrips[this.address.Primary.GetStripIndex()];
                this.animationCopy.StripId = leddStrip.Id;
            }
            scene.ReplaceAnimation(this.address.Primary.GetStripIndex(), this.animationCopy);

            // The selected strip animation may have changed, so the selection properties are
            // re-announced.
            context.RaisePropertyChanged("SelStripAnim");
            context.RaisePropertyChanged("IsAnyStripAnimationSelected");
            context.RaisePropertyChanged("IsNoStripAnimationSelected");

            var mainWindow = context.LastOpenedWindow;
            if (mainWindow != null)
                mainWindow.UpdateControls();

            var shellWindow = context.LastOpenedShellView;
            if (shellWindow != null)
                shellWindow.Refresh();
        }

        // Runs after either branch, or even when neither ran, so an assigned Tertiary part always
        // gets a shell refresh.
        if (this.address.Tertiary != AddressKind.Unassigned)
        {
            var shellWindow = context.LastOpenedShellView;
            if (shellWindow != null)
                shellWindow.Refresh();
        }
    }

    public override void InvExecute(ActionContext context)
    {
        var anim = context.ToStripAnimation(this.address);

        // Undo in place when the animation still exists and an original was remembered.
        if (anim is not null && this.originalAnimationCopy is not null)
        {
            anim.CopyDataFrom(this.originalAnimationCopy);
            
            var mainWindow = context.LastOpenedWindow;
            if (mainWindow != null)
                mainWindow.UpdateControls();

            var shellWindow = context.LastOpenedShellView;
            if (shellWindow != null)
                shellWindow.Refresh();

            return;
        }

        // Otherwise the original, possibly null, is put back into the strip's slot in the scene.
        var scene = context.Workspace.GetScene(this.address.Primary.GetSceneAddress()) as LedStripScene;
        scene.ReplaceAnimation(this.address.Primary.GetStripIndex(), this.originalAnimationCopy);

        context.RaisePropertyChanged("SelStripAnim");
        context.RaisePropertyChanged("IsAnyStripAnimationSelected");
        context.RaisePropertyChanged("IsNoStripAnimationSelected");

        var mainWindow1 = context.LastOpenedWindow;
        if (mainWindow1 != null)
            mainWindow1.UpdateControls();

        var shellWindow1 = context.LastOpenedShellView;
        if (shellWindow1 != null)
            shellWindow1.Refresh();
    }

    public override void RememberOrigValue(ActionContext context)
    {
        var animation = context.ToStripAnimation(this.address);

        // Null when nothing exists at the address; InvExecute then puts null back into the slot.
        this.originalAnimationCopy = animation != null ? animation.Clone() : null;
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // The original is taken over only from a matching command of the same type.
        if (!this.CompareProperty(action)) return false;

        var originalAction = (AnimationChange)action;

        this.originalAnimationCopy = originalAction.originalAnimationCopy != null ? originalAction.originalAnimationCopy.Clone() : null;

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != this.TypeName) return false;

        var a = (AnimationChange)action;

        if (this.originalItemUID != "" && this.originalItemUID == a.originalItemUID)
        {
            return true;
        }

        var an = a.animationCopy;
        if (this.animationCopy is null || an is null)
            return false;

        // Two commands match when their new animations do not differ in more than one respect; a
        // null copy on either side never matches.
        return  !this.animationCopy.HasMoreThanOneDiff(an);
    }
}
