global using ExampleLocation = ChannelSlot3;
public struct ChannelSlot3
{
  public int ChannelIndex;
  public int GroupIndex;

  public ChannelSlot3()
  {
    ChannelIndex = -1;
    GroupIndex = -1;
  }
  public ChannelSlot3(int location, int marker)
  {
    ChannelIndex = -1;
    GroupIndex = -1;

    ChannelIndex = location;
    GroupIndex = marker;
  }

  public static ChannelSlot3 Unassigned = new ChannelSlot3(-1, -1);

  // The names the callers of the copy left out with src/ExampleLocation.cs use: FirstIndex is
  // ChannelIndex (the group), SecondIndex GroupIndex (the object in it), Empty Unassigned.
  public int FirstIndex { get => ChannelIndex; set => ChannelIndex = value; }
  public int SecondIndex { get => GroupIndex; set => GroupIndex = value; }
  public static ChannelSlot3 Empty => Unassigned;
  // The path the example view's list commands select first, to drop the group selection.
  public static ChannelSlot3 ExampleWorkspaceObject => Unassigned;

  /// <summary>
  /// GroupIndex goes in the upper bits and ChannelIndex in the low 16, with -1 mapping to 0. For
  /// example, (3, 2) gives 4 + (3 &lt;&lt; 16) = 196612. The order holds while ChannelIndex + 1
  /// stays below 65536.
  /// </summary>
  public long SortKey()
  {
    return (ChannelIndex + 1) + ((GroupIndex + 1) << 16);
  }


  #region Conversion

  public static bool operator ==(ChannelSlot3 a, ChannelSlot3 b)
  {
    if (a.ChannelIndex != b.ChannelIndex)
      return false;
    return a.GroupIndex == b.GroupIndex;
  }

  public static bool operator !=(ChannelSlot3 a, ChannelSlot3 b) => !(a == b);

  public static bool operator <(ChannelSlot3 a, ChannelSlot3 b)
  {
    return a.SortKey() < b.SortKey();
  }

  public static bool operator >(ChannelSlot3 a, ChannelSlot3 b)
  {
    return a.SortKey() > b.SortKey();
  }
  public void Reset()
  {
    ChannelIndex = -1;
    GroupIndex = -1;
  }
  #endregion
}
