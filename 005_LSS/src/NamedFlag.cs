/// <summary>
/// A label paired with an on/off state.
/// </summary>
public struct NamedFlag
{
	public string Label;

	public bool Enabled;
}
