global using SplitMode = SplitAnimationMode2;

/// <summary>
/// What happens when one animation goes to several selected strips: each strip plays its part of
/// the animation (split), each strip plays all of it on its own (no split), or the user is asked
/// each time. Saved as a number in the settings (stripSceneSettings/splitAnimationMode); nothing
/// fixes the numbers, so they follow the order of the menu (yes, no, always ask me). The other
/// names are the same three modes as the files call them.
/// </summary>
public enum SplitAnimationMode2
{
    Always = 0,
    Never = 1,
    AlwaysAskMe = 2,

    DoSplit = Always,
    UsePartOfAnimationOnEachStrip = Always,
    Stretch = Always,
    DontSplit = Never,
    NoSplit = Never,
    PlayIndependentlyOnEachStrip = Never,
    Normal = Never,
    Ask = AlwaysAskMe,
    AskUser = AlwaysAskMe,
    // ALAnimationUC asks "Do you want to split animation(s)?" in this mode.
    Split = AlwaysAskMe,
}
