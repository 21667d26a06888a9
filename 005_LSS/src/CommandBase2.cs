/*
 * Base for editor commands that are also plugins and raise property-change notifications.
 * Subclasses must supply a type name and an action kind; every other hook defaults to doing
 * nothing or returning false, -1, an empty string or null. A caller runs a command through Run,
 * which forwards to ExecuteCore. It fills the cached description through EnsureDescription, which
 * asks GenerateDescription. Clear and Copy handle only the description; subclasses extend them for
 * their own fields.
 */
using System;
using System.Xml;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public abstract class CommandBase2 : ReactiveUI.ReactiveObject, IPlugin
{
    bool _includeInStatistics;
    public virtual bool IncludeInStatistics
    {
        get { return _includeInStatistics; }
        protected set { _includeInStatistics = value; }
    }

    protected string description5;

    public virtual string DisplayName
    {
        get { return ""; }
    }

    public string Description
    {
        get { return description5; }
    }

    public abstract string TypeName { get; }
    public abstract ActionKind ActionType { get; }

    public override string ToString()
    {
        return description5;
    }

    /// <summary>
    /// Each parameter query defaults to no match, index -1, value -1 and an empty name, so a
    /// command that overrides none of them takes part in no parameter lookup.
    /// </summary>
    public virtual bool MatchesParameter(int identifier, bool b)
    {
        return false;
    }

    public virtual bool MatchesParameter(int identifier, int i)
    {
        return false;
    }

    public virtual bool MatchesParameter(int identifier, double f)
    {
        return false;
    }

    public virtual bool MatchesParameter(int identifier, string s)
    {
        return false;
    }

    public virtual bool HasParameter(int identifier)
    {
        return false;
    }

    public virtual int GetParameterIndex(int identifier)
    {
        return -1;
    }
    
    public virtual double GetParameterValue(int identifier)
    {
        return -1;
    }

    public virtual string GetParameterName(int identifier)
    {
        return "";
    }
    
    /// <summary>
    /// Compares exact runtime types, so an instance of a subclass does not match its base type.
    /// </summary>
    public virtual bool IsObjectType(Type type)
    {
        return GetType() == type;
    }

    public virtual void Save(XmlSaveFile xSave, XmlElement objNode)
    {
    }

    public virtual bool Load(XmlLoadFile xLoad, XmlNode objNode)
    {
        return false;
    }

    public virtual void Execute(MainViewModel visualEditor)
    {
    }

    public virtual void InvExecute(MainViewModel visualEditor)
    {
    }

    public virtual void ExecuteCore(MainViewModel visualEditor)
    {
    }

    public virtual void Run(MainViewModel visualEditor)
    {
        ExecuteCore(visualEditor);
    }

    public virtual string GenerateDescription(MainViewModel visualEditor)
    {
        return GetType().ToString() ?? "";
    }

    public virtual void RememberOrigValue(MainViewModel visualEditor)
    {

    }

    public virtual bool CopyOrigValue(CommandBase2 lwOpOthersBeforeMe)
    {
        return false;
    }

    public virtual bool CompareProperty(CommandBase2 lwOpOrigValue)
    {
        return false;
    }

    public virtual bool IsSameAs(CommandBase2 prev)
    {
        return false;
    }

    virtual public bool CanBeAddedToContext(MainViewModel context)
    {
        return true;
    }

    /// <summary>
    /// Generates the text only while description5 is the empty string; once set, the cached text
    /// stays until Clear resets it.
    /// </summary>
    public void EnsureDescription(MainViewModel visualEditor)
    {
        if (description5 != "")
            return;
        description5 = GenerateDescription(visualEditor);
    }

    public virtual void Clear()
    {
        description5 = "";
    }

    public virtual void Copy(CommandBase2 lwOp)
    {
        description5 = lwOp.description5;
    }

    /// <summary>
    /// Returns null unless overridden; subclasses such as AddStripCommand build a new instance and
    /// Copy into it.
    /// </summary>
    public virtual CommandBase2 Clone()
    {
        return null;
    }
}
