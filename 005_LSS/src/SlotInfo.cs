/// <summary>
/// Describes a slot by index, label and first and last command numbers. -1 and an empty label mark
/// the unset state, which the parameterless constructor and Reset both restore.
/// </summary>
public struct SlotInfo
{
    public int Index;
    public string Label;
    public int FirstCommand;
    public int LastCommand;

    public SlotInfo()
    {
        Index = -1;
        Label = "";
        FirstCommand = -1;
        LastCommand = -1;
    }

    public SlotInfo(int type, string name, int num, int variant)
    {
        Index = type;
        Label = name;
        FirstCommand = num;
        LastCommand = variant;
    }

    public void Reset()
    {
        Index = -1;
        Label = "";
        FirstCommand = -1;
        LastCommand = -1;
    }
}
