/// <summary>
/// Value type that groups a version number with an int index array and a uint array named Colors.
/// </summary>
public struct ConfigurationSet
{
    public int Version;

    public int[] Indices;

    public uint[] Colors;
}
