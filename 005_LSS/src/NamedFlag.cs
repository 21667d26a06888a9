/// <summary>
/// A label paired with an on/off state.
/// </summary>
public struct NamedFlag
{
	public string Label;

	public bool Enabled;

	// The name NetworkDevice writes the label by.
	public string Name { get => Label; set => Label = value; }
}
