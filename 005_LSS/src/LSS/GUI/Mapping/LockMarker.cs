using System;

namespace LSS.GUI.Mapping;

/// <summary>
/// Tells a dialog's live handlers whether its owner still listens: it starts with the state the
/// function gives and is cleared when the dialog closes.
/// </summary>
public sealed class LockMarker
{
    public LockMarker(Func<bool> isLocked) => IsLocked = isLocked();

    public bool IsLocked { get; set; }
}
