global using ReplaceMode = ReplacingAnimationMode2;

/// <summary>
/// What loading an animation onto a strip that has one does: replace it, or ask first. Saved as
/// its number in settings.xml (stripSceneSettings/@replacingAnimationMode); the order is the one
/// the strip scene window's two choices and MainViewModel's ReplacingANimation_Yes/_AlwaysAskMe
/// show, nothing else fixes it. The other names are the callers' names for the same two.
/// </summary>
public enum ReplacingAnimationMode2
{
    Always,
    AlwaysAskMe,

    ReplaceAutomatically = Always,
    Automatically = Always,
    Yes = Always,
    Ask = AlwaysAskMe,
    AskUser = AlwaysAskMe,
    // ALAnimationUC asks "Do you want to replace animation(s)?" in this mode.
    Replace = AlwaysAskMe,
    AlwaysAskUser = AlwaysAskMe,
}
