/*
 * Abstract plugin base that ties a synchronizer to the Show it belongs to, leaving length,
 * description, player creation, copying and XML save and load to subclasses. The owner is set at
 * construction and can be replaced through SetOwner, and GetOwner returns whichever was set last.
 */
using FenbeRa.SystemUtils.Plugins;
using LSS.GUI.Timelines;
using FenbeRa.Xml;
using System.Xml;

public abstract class ActiveSynchronizer : IPlugin
{
    protected Show Owner;

    public ActiveSynchronizer(Show effect)
    {
        Owner = effect;
    }

    public abstract string TypeName { get; }

    public abstract long GetLength();

    public abstract string GetDescription();

    public abstract bool CanExecute();

    public abstract void SetEnabled(bool isSelected);

    public abstract void Reset();

    public abstract void Initialize();

    public abstract TimelinePlayer CreatePlayer(Show effect);

    public abstract ActiveSynchronizer Clone();

    public abstract void CopyFrom(ActiveSynchronizer other);

    public abstract void Clear();

    public abstract void Save(XmlSaveFile sf, System.Xml.XmlElement node);

    public abstract bool Load(XmlLoadFile sf, System.Xml.XmlNode mainNode);

    public Show GetOwner()
    {
        return Owner;
    }

    public void SetOwner(Show effect)
    {
        Owner = effect;
    }
}
