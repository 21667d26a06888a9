/// <summary>
/// Produces a new instance filled from this one through the inherited CopyFrom.
/// </summary>
public sealed class CopyableItem : DmxChannel
{
	public CopyableItem CreateCopy()
	{
		CopyableItem copy = new CopyableItem();
		copy.CopyFrom(this);
		return copy;
	}
}
