/// <summary>
/// Holds a universe and channel pair in which -1 for both means unassigned. The parameterless
/// constructor, Reset and Unassigned all give that state, and == is true only when both universe
/// and channel match.
/// </summary>
public struct AddressKind
{
    public int Universe;
    public int Channel;
    public AddressKind()
    {
        Universe = -1;
        Channel = -1;
    }
    public AddressKind(int universe, int channel)
    {
        Universe = -1;
        Channel = -1;
        Universe = universe;
        Channel = channel;
    }
    public static AddressKind Unassigned = new AddressKind(-1, -1);
    public void Reset()
    {
        Universe = -1;
        Channel = -1;
    }
    public static bool operator == (AddressKind r1, AddressKind r2)
    {
        if(r1.Universe == r2.Universe)
        {
            return r1.Channel == r2.Channel;
        }
        return false;
    }
    public static bool operator != (AddressKind r1, AddressKind r2)
    {
        return !(r1 == r2);
    }
}
