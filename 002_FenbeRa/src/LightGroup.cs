using System.Collections.Generic;

/// <summary>
/// A group of lights kept by LightGroupManager under its id, with the groups that depend on it.
/// </summary>
internal sealed class LightGroup
{
    private readonly List<uint> lights = new List<uint>();
    private readonly List<LightGroup> dependents = new List<LightGroup>();

    /// <summary>
    /// Empties the group: no lights and no dependents are left.
    /// </summary>
    public void Clear()
    {
        lights.Clear();
        dependents.Clear();
    }

    /// <summary>
    /// Drops the dependents that were emptied since they were added, then checks the rest the
    /// same way.
    /// </summary>
    public void CheckDependencies()
    {
        dependents.RemoveAll(group => group.lights.Count == 0);
        foreach (var group in dependents)
        {
            group.CheckDependencies();
        }
    }
}
