/*
 * Bundles one strip index with two separate lists of analog and digital strip indexes.
 */
using System.Collections.Generic;

namespace LSS.GUI.Mapping;

public struct DraggedStrips
{
    private int        stripIndex;

    private List<int>  analogStripIndexes;

    private List<int>  digitalStripIndexes;

    public DraggedStrips()
    {
        // -1 means no strip; default(DraggedStrips) skips this constructor, leaving 0 and null
        // lists.
        stripIndex = -1;

        analogStripIndexes   = new List<int>();
        digitalStripIndexes  = new List<int>();
    }

    public int StripIndex
    {
        get => stripIndex;
        set => stripIndex = value;
    }

    /// <summary>
    /// Copies of this struct share the same list objects.
    /// </summary>
    public List<int> AnalogStripIndexes
    {
        get => analogStripIndexes;
        set => analogStripIndexes = value;
    }

    public List<int> DigitalStripIndexes
    {
        get => digitalStripIndexes;
        set => digitalStripIndexes = value;
    }
}
