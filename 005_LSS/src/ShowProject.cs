using System.Collections.Generic;

/// <summary>
/// Copying this struct shares the Items list. Selected may be null.
/// </summary>
public struct ShowProject
{
    public bool IsEnabled;

    public List<SceneAddress> Items;

    public SceneAddress? Selected;

    public byte Mode;

    public int Index;

    public string Title;

    public string Label;

    public string Description;

    public string Path;

    public int Count;
}
