using Avalonia;

/// <summary>
/// Timeline item that always occupies the unit rectangle
/// </summary>
public sealed class UnitRectEffect : ITimelineItem {
	/// <summary>
	/// Unit rectangle (0, 0, 1, 1)
	/// </summary>
	public Rect Rect => new Rect(0, 0, 1, 1);
}
