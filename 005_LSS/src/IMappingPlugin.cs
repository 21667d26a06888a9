using FenbeRa.SystemUtils.Plugins;

/// <summary>
/// Plugin that adds Configure, Activate, Deactivate and CreateCopy to the base IPlugin contract.
/// </summary>
public interface IMappingPlugin : IPlugin
{
    void Configure();

    void Activate();

    void Deactivate();

    IMappingPlugin CreateCopy();
}
