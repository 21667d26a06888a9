/*
 * Holds a primary label, a secondary label and a list of tags behind plain get/set method pairs;
 * each field is null until set, setters store what they are given, and GetTags returns the stored
 * list object itself, so edits through it show in this holder.
 */
using System.Collections.Generic;

public sealed class ChannelLabels
{
    private string primary;
    private string secondary;
    private System.Collections.Generic.List<string> tags;

    public string GetPrimary()
    {
        return primary;
    }
    public void SetPrimary(string value)
    {
        primary = value;
    }
    public string GetSecondary()
    {
        return secondary;
    }
    public void SetSecondary(string value)
    {
        secondary = value;
    }
    public System.Collections.Generic.List<string> GetTags()
    {
        return tags;
    }
    public void SetTags(System.Collections.Generic.List<string> value)
    {
        tags = value;
    }
}
