/// <summary>
/// Callback type that takes one IEditCommand and returns nothing.
/// </summary>
public delegate void FrameCallback(IEditCommand command);
