/// <summary>
/// Plain pair of integer X and Y coordinates.
/// </summary>
internal struct Position
{
	public int X;

	public int Y;
}
