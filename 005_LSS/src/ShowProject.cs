/*
 * Value type, also usable as ControlState, that holds an enable flag and scene addresses with an
 * optional selected one. It also carries a mode byte, counters and descriptive strings.
 */
global using ControlState = ShowProject;
using System.Collections.Generic;

public struct ShowProject
{
    public bool IsEnabled;

    public List<SceneAddress> Items;

    public SceneAddress? Selected;

    public byte Mode;

    public int Index;

    public string Title;

    public string Description;

    public string Path;

    public string Tag;

    public int Count;
}
