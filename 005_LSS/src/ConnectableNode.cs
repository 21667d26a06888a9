/*
 * Abstract base for a node that renders LED output. Subclasses create, compare and copy instances,
 * handle activation and start and end, render into a LedStripSet and a list of output strips, and
 * save and load themselves as XML. The base keeps only a parent NetMapping reference and read-only
 * name and state fields, which the virtual properties return unless a subclass overrides them.
 */
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using ReactiveUI;
using FenbeRa.SystemUtils;

public abstract class ConnectableNode : ReactiveObject, IPlugin
{
    private readonly string typeName;
    private readonly string displayTypeName;
    private readonly bool isConnected;
    private readonly bool isEmptySource;

    private NetMapping parentBank = null;

    public abstract void CopyFrom(ConnectableNode original);

    public abstract ConnectableNode CreateNew();
    public abstract bool IsSameAs(ConnectableNode obj);

    public abstract void Activate();
    public abstract void Deactivate();

    public abstract void Render(
        LedStripSet renderGroups,
        System.Collections.Generic.IList<LedStrip> outputs,
        EthernetDevice parentStrip,
        bool showTestPoints
        );

    public abstract void OnStart();

    public virtual string TypeName => typeName;
    public virtual string DisplayName => displayTypeName;
    public virtual bool IsConnected => isConnected;
    public virtual bool IsEmpty => isEmptySource;

    /// <summary>
    /// The base only stores this reference; nothing here reads it except this property.
    /// </summary>
    public virtual NetMapping Parent { get => parentBank; set => parentBank = value; }

    public abstract void OnEnd();

    public abstract void Save(XmlSaveFile saveFile, System.Xml.XmlElement parentElement);
    public abstract bool Load(XmlLoadFile loadFile, System.Xml.XmlNode strip);
}
