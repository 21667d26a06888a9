/*
 * Sequential-layout record of a scene segment holding an index, a label, and start and end
 * indexes. The field initializers and the parameterless constructor set each index to -1 and the
 * label to empty.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct SceneSegment
{
    public int Index = -1;
    public string Label = "";
    public int StartIndex = -1;
    public int EndIndex = -1;

    public SceneSegment()
    {
        ResetFields();
    }

    public SceneSegment(int index, string label, int startIndex, int endIndex)
    {
        Index = index;
        Label = label;
        StartIndex = startIndex;
        EndIndex = endIndex;
    }

    private void ResetFields()
    {
        Index = -1;
        Label = "";
        StartIndex = -1;
        EndIndex = -1;
    }
}
