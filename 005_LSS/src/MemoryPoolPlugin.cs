/*
 * Wraps one MemoryPoolHandler and exposes it through GetMemoryPool. Activate empties the pool,
 * while Deactivate and Configure empty it and then reinitialize it. CreateCopy returns this same
 * instance, so all copies share one pool, and Load and Save persist nothing.
 */
using FenbeRa.Performance.Memory;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using System.Xml;

internal sealed class MemoryPoolPlugin : IMappingPlugin, IPlugin
{
    private MemoryPoolHandler memoryPool = new MemoryPoolHandler();

    public string TypeName => "MjpegMemoryPools";

    public MemoryPoolHandler GetMemoryPool()
    {
        return memoryPool;
    }

    public IMappingPlugin CreateCopy()
    {
        return this;
    }

    public void Activate()
    {
        memoryPool.Clear();
    }

    public void Deactivate()
    {
        memoryPool.Clear ();
        // One 4k frame: 3840 x 2160 pixels.
        memoryPool.Init(6, 3840 * 2160);
    }

    public void Configure()
    {
        Deactivate();
    }

    public bool Load(XmlLoadFile file, XmlNode parentElement)
    {
        return true;
    }

    public void Save(XmlSaveFile file, XmlElement parentElement)
    {
    }
}
