/*
 * Holds an index, a label and two offsets, using -1 and an empty label to mean unset.
 */
using System;
using FenbeRa.Performance;

public struct CursorState
{
    public int Index;
    public string Label;
    public int StartOffset;
    public int EndOffset;
    /// <summary>
    /// default(CursorState) skips this constructor and gives 0 and null instead of -1 and an empty
    /// label.
    /// </summary>
    public CursorState()
    {
        Index = -1;
        Label = "";
        StartOffset = -1;
        EndOffset = -1;
    }
    public CursorState(int servoTest, string type, int value, int increment)
    {
        Index = -1;
        Label = "";
        StartOffset = -1;
        EndOffset = -1;
        Index = servoTest;
        Label = type;
        StartOffset = value;
        EndOffset = increment;
    }
    /// <summary>
    /// Restores the same unset values as the parameterless constructor.
    /// </summary>
    public void Reset() // Cleans the struct
    {
        Index = -1;
        Label = "";
        StartOffset = -1;
        EndOffset = -1;
    }
}
