global using IPluginController = IMappingPlugin;
using FenbeRa.SystemUtils.Plugins;

/// <summary>
/// Plugin that adds Configure, Activate, Deactivate and CreateCopy to the base IPlugin contract.
/// </summary>
public interface IMappingPlugin : IPlugin
{
    void Configure() => Initialize();

    void Activate() => Start();

    void Deactivate() => Stop();

    IMappingPlugin CreateCopy() => Duplicate();

    // The names the IPluginController implementers and callers use; a plugin implements one of
    // the two sets, and the other set answers through it.
    void Initialize() => Configure();

    void Start() => Activate();

    void Stop() => Deactivate();

    IMappingPlugin Duplicate() => CreateCopy();
}
