/// <summary>
/// What happens when an animation goes to a strip that already has one: it is replaced at once, or
/// the user is asked first. Saved as a number in the settings
/// (stripSceneSettings/replacingAnimationMode); nothing fixes the numbers, so they follow the order
/// of the menu (yes, always ask me). The other names are the same two modes as the files call them.
/// </summary>
public enum ReplaceMode
{
    Always = 0,
    AlwaysAskMe = 1,

    ReplaceAutomatically = Always,
    Automatically = Always,
    Ask = AlwaysAskMe,
    AskUser = AlwaysAskMe,
    // ALAnimationUC asks "Do you want to replace animation(s)?" in this mode.
    Replace = AlwaysAskMe,
}
