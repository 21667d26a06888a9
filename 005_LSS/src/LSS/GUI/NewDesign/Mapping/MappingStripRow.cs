/*
 * Mapping row type whose Strip property always returns null.
 */
namespace LSS.GUI.NewDesign.Mapping;
public class MappingStripRow
{
    public LedStrip? Strip => null;
}
