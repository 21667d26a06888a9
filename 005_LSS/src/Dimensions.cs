/// <summary>
/// Represents width and height pair.
/// </summary>
public sealed class Dimensions
{
	int width;
	int height;

  /// <summary>
  /// Both values pass through the setters, which store them unchecked, so zero or negative sizes
  /// are kept as given.
  /// </summary>
  public Dimensions(int widthValue, int heightValue)
  {
    SetWidth(widthValue);
    SetHeight(heightValue);
  }

  public int GetWidth()
  {
    return width;
  }

  public void SetWidth(int widthValue)
  {
    width = widthValue;
  }

  public int GetHeight()
  {
    return height;
  }

  public void SetHeight(int heightValue)
  {
    height = heightValue;
  }
}
