/*
 * Exposes a color balance set as a mapping plugin: Configure empties its items, Activate does
 * nothing, and CreateCopy returns a new instance filled by CopyFrom.
 */
using FenbeRa.SystemUtils.Plugins;

public sealed class ColorBalanceCollection : ColorBalanceSet, IMappingPlugin, IPlugin
{
    public string TypeName => "VideoColorBalance";

    public void Configure()
    {
        this.items.Clear();
    }

    public void Activate()
    {
    }

    public IMappingPlugin CreateCopy()
    {
        var shader = new ColorBalanceCollection();

        shader.CopyFrom(this);

        return shader;
    }
}
