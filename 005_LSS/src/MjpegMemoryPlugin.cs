/*
 * Keeps one MemoryPoolHandler for MJPEG frames behind the plugin interfaces. Stop and Initialize
 * empty the pools and rebuild them with Init(6, 8294400), while Start only empties them. Duplicate
 * returns this same object, so every copy shares one handler. Load and Save store nothing.
 */
global using MemoryPoolPlugin = MjpegMemoryPlugin;
using System.Xml;
using FenbeRa.Performance.Memory;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

/// <summary>
/// Plugin holding the memory pools used for MJPEG frames.
/// </summary>
internal sealed class MjpegMemoryPlugin : IPluginController, IPlugin
{
    private MemoryPoolHandler memoryPoolHandler = new MemoryPoolHandler();

    public MjpegMemoryPlugin()
    {
    }

    public string TypeName => "MjpegMemoryPools";

    public MemoryPoolHandler GetMemoryPoolHandler()
    {
        return memoryPoolHandler;
    }

    public void Stop()
    {
        memoryPoolHandler.Clear();
        // Clear runs before Init so the pools are rebuilt from empty rather than on top of old
        // entries.
        memoryPoolHandler.Init(6, 8294400);
    }

    public void Start()
    {
        memoryPoolHandler.Clear();
    }

    public void Initialize()
    {
        Stop();
    }

    public IPluginController Duplicate()
    {
        return this;
    }

    public bool Load(XmlLoadFile lf, XmlNode root)
    {
        return true;
    }

    public void Save(XmlSaveFile of, XmlElement root)
    {
    }
}
