global using CommandBase2 = IEditCommand;
global using EditAction = IEditCommand;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using System;
using System.Linq;
using System.Xml;

/// <summary>
/// Base of undoable edit commands. RememberOrigValue captures the state, Execute applies the change
/// and InvExecute restores the captured state. The defaults do nothing or return false, -1, "" or
/// null, so a subclass overrides only what it uses.
/// </summary>
public abstract class IEditCommand : ReactiveUI.ReactiveObject, IPlugin
{
	#region Abstract Properties

	/// <summary>Gets the action name</summary>
	public abstract string TypeName { get; }

	public abstract ActionKind ActionType { get; }

	#endregion // "Abstract" Properties

	#region Virtual Properties

	public virtual bool IncludeInStatistics { get; protected set; }

	/// <summary>Gets the displayed name of the action</summary>
	public virtual string DisplayName { get { return ""; } }

	public string Description { get { return description; } }

	public override string ToString()
	{
		return description;
	}

	#endregion // Virtual Properties

	#region "Abstract" Functions

	#region "Properties" getters

	/// <summary>
	/// Commands with no such property keep these defaults, which answer false, -1 or "".
	/// </summary>
	public virtual bool TestOption(int propertyType, bool orgValue)
	{
		return Overrides(nameof(MatchesParameter), typeof(int), typeof(bool)) && MatchesParameter(propertyType, orgValue);
	}

	public virtual bool TestOption(int propertyType, int valueType)
	{
		return Overrides(nameof(MatchesParameter), typeof(int), typeof(int)) && MatchesParameter(propertyType, valueType);
	}

	public virtual bool TestOption(int propertyType, double value)
	{
		return Overrides(nameof(MatchesParameter), typeof(int), typeof(double)) && MatchesParameter(propertyType, value);
	}

	public virtual bool TestOption(int propertyType, string value)
	{
		return Overrides(nameof(MatchesParameter), typeof(int), typeof(string)) && MatchesParameter(propertyType, value);
	}

	public virtual bool GetBooleanValue(int propertyType)
	{
		return Overrides(nameof(HasParameter), typeof(int)) && HasParameter(propertyType);
	}

	public virtual int FindIndex(int propertyType)
	{
		return Overrides(nameof(GetParameterIndex), typeof(int)) ? GetParameterIndex(propertyType) : -1;
	}

	public virtual double GetScale(int propertyType)
	{
		return Overrides(nameof(GetParameterValue), typeof(int)) ? GetParameterValue(propertyType) : -1;
	}

	public virtual string GetLabel(int propertyType)
	{
		return Overrides(nameof(GetParameterName), typeof(int)) ? GetParameterName(propertyType) : "";
	}

	#endregion

	/// <summary>
	/// Exact type match: an instance of a subclass does not count as its base type.
	/// </summary>
	public virtual bool IsOfType(Type type)
	{
		return Overrides(nameof(IsObjectType), typeof(Type)) ? IsObjectType(type) : GetType() == type;
	}

	/// <summary>
	/// Method should save action in xml format
	/// </summary>
	/// <param name="xmlSaveFile">Output file</param>
	/// <param name="xmlParNode">XML node to which results should be written</param>
	public virtual void Save(XmlSaveFile xmlSaveFile, XmlElement xmlParNode)
	{
		
	}

	/// <summary>
	/// Method should load action from xml format
	/// </summary>
	/// <param name="xmlLoadFile">Loaded file</param>
	/// <param name="xmlParNode">Parent node</param>
	/// <returns></returns>
	public virtual bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlParNode)
	{
		return false;
	}

	/// <summary>
	/// Executes action
	/// </summary>
	public virtual void Execute(ActionContext context)
	{
		
	}
	
	/// <summary>
	/// Same as <see cref="Execute"/> but invers action
	/// </summary>
	public virtual void InvExecute(ActionContext context)
	{
		
	}

	public virtual void ExecuteCore(ActionContext context)
	{
	
	}

	/// <summary>
	/// By default a single run goes to ExecuteCore, which does nothing unless overridden.
	/// </summary>
	public virtual void ExecuteOnce(ActionContext context)
	{
		if (Overrides(nameof(Run), typeof(ActionContext)))
			Run(context);
		else
			ExecuteCore(context);
	}
	
	public virtual string GenerateDescription(ActionContext context)
	{
		return $"{GetType()}";
	}

	public virtual void RememberOrigValue(ActionContext context)
	{
		
	}

	public virtual bool CopyOrigValue(IEditCommand srcAbsAction)
	{
		return false;
	}

    public virtual bool CompareProperty(IEditCommand absAction)
    {
        return false;
    }

    #endregion // "Abstract" Functions

    #region Functions body

    public virtual bool CanMerge(IEditCommand absAction)
    {
        return Overrides(nameof(IsSameAs), typeof(IEditCommand)) && IsSameAs(absAction);
    }

    public virtual bool IsCreateAction(ActionContext context)
    {
        return Overrides(nameof(CanBeAddedToContext), typeof(ActionContext)) ? CanBeAddedToContext(context) : true;
    }
    
    /// <summary>
    /// The description is generated once and then kept until Clear empties it.
    /// </summary>
    public void EnsureDescription(ActionContext context)
	{
		if (description != "")
			return;

		description = GenerateDescription(context);
	}

	/// <summary>
	/// Inicializuje akci do pocatecniho stavu
	/// </summary>
	public virtual void Clear()
	{
		description = "";
	}

	/// <summary>
	/// Copies only the description; subclasses copy their own fields after calling Clear.
	/// </summary>
	public virtual void Copy(IEditCommand srcAbsAction)
	{
		this.description = srcAbsAction.description;
	}

	/// <summary>
	/// Returns null unless a subclass overrides it.
	/// </summary>
	public virtual IEditCommand Clone()
	{
		return null;
	}

	#endregion Functions body

	/// <summary>
	/// Empty means not generated yet; see EnsureDescription.
	/// </summary>
	protected string description = "";

	#region Names the CommandBase2 callers use (joined from src/CommandBase2.cs)

	// Each default asks the IEditCommand member of the same role, so a command that overrides
	// either name answers both kinds of caller.
	public virtual bool MatchesParameter(int identifier, bool b) => TestOption(identifier, b);
	public virtual bool MatchesParameter(int identifier, int i) => TestOption(identifier, i);
	public virtual bool MatchesParameter(int identifier, double f) => TestOption(identifier, f);
	public virtual bool MatchesParameter(int identifier, string s) => TestOption(identifier, s);
	public virtual bool HasParameter(int identifier) => GetBooleanValue(identifier);
	public virtual int GetParameterIndex(int identifier) => FindIndex(identifier);
	public virtual double GetParameterValue(int identifier) => GetScale(identifier);
	public virtual string GetParameterName(int identifier) => GetLabel(identifier);
	public virtual bool IsObjectType(Type type) => IsOfType(type);
	// MultiCommand2's name for the same test, which it extends to its children.
	public virtual bool __n8d2acbbb4e015cda6870dec6(Type type) => IsOfType(type);
	public virtual void Run(ActionContext visualEditor) => ExecuteOnce(visualEditor);
	public virtual bool IsSameAs(IEditCommand prev) => CanMerge(prev);
	public virtual bool CanBeAddedToContext(ActionContext context) => IsCreateAction(context);
	// DmxProcess asks it as IsActive where DmxLearnController asks CanBeAddedToContext.
	public bool IsActive(ActionContext context) => IsCreateAction(context);

	protected string description5 { get => description; set => description = value; }
	// The same under the names TimelineMarkerAction and SelectHeaderTabAction read it by.
	protected string descriptionText { get => description; set => description = value; }
	protected string ibf { get => description; set => description = value; }

	// The names AddMIDINoteWindow (indexer) and AddKeyboardCommandWindow (SetAttribute) give the
	// int parameter's getter and setter, FindIndex and TestOption(int, int).
	public int this[int propertyType] { get => FindIndex(propertyType); set => TestOption(propertyType, value); }
	public bool SetAttribute(int propertyType, int value) => TestOption(propertyType, value);

	// A command overrides one name of each pair; the other name's default reaches that override,
	// and a command that overrides neither keeps the defaults above.
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, string), bool> s_overrides = new();

	private bool Overrides(string name, params Type[] parameters)
	{
		string key = name + "(" + string.Join(",", parameters.Select(t => t.Name)) + ")";
		return s_overrides.GetOrAdd((GetType(), key),
			k => k.Item1.GetMethod(name, parameters)?.DeclaringType != typeof(IEditCommand));
	}

	#endregion
}
