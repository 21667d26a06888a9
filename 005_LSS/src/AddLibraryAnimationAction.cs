using LSS.GUI.NewDesign.Shell;

/// <summary>
/// Додає анімацію в бібліотеку.
/// </summary>
public sealed class AddLibraryAnimationAction : CommandBase2
{
    private int groupIndex = -1;

    /// <summary>
    /// Holds a clone made in the constructor rather than the caller's entry. Copy shares this
    /// instance and does not clone it again.
    /// </summary>
    private StripSceneEntry animation;

    public AddLibraryAnimationAction()
    {
    }

    /// <summary>
    /// Додає анімацію в бібліотеку.
    /// </summary>
    public AddLibraryAnimationAction(int group, StripSceneEntry entry)
    {
        groupIndex = group;
        animation = entry.Clone();
    }

    /// <summary>
    /// Повертає назву типу події.
    /// </summary>
    public override string TypeName => "AddLibAnim";

    /// <summary>
    /// Повертає тип події.
    /// </summary>
    public override ActionKind ActionType => ActionKind.EditLibrary;

    /// <summary>
    /// Скидає поточну подію.
    /// </summary>
    public override void Clear()
    {
        groupIndex = -1;
        animation = null;
    }

    /// <summary>
    /// Копіює події з іншого об'єкта.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        AddLibraryAnimationAction obj = (AddLibraryAnimationAction)action;
        groupIndex = obj.groupIndex;
        animation = obj.animation;
    }

    /// <summary>
    /// Клонує події.
    /// </summary>
    public override CommandBase2 Clone()
    {
        AddLibraryAnimationAction obj = new AddLibraryAnimationAction();
        obj.Copy(this);
        return obj;
    }

    /// <summary>
    /// Виконує подію.
    /// </summary>
    public override void Execute(MainViewModel model)
    {
        // groupIndex must be a valid index into Groups. The -1 left by the default constructor or
        // by Clear throws.
        EffectGroup obj = model.Library.Groups[groupIndex];
        // The stored instance itself is added, not a fresh copy.
        obj.Animations.Add(animation);
        ShellWindow newShellWindow = model.NewShellWindow;
        // The new shell window takes precedence. The last opened window is redrawn only when there
        // is no shell window.
        if (newShellWindow != null)
        {
            newShellWindow.ActiveView?.Refresh();
        }
        else
        {
            model.LastOpenedWindow?.Redraw();
        }
    }
}
