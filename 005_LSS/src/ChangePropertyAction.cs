global using CommandRequest = ChangePropertyAction;
using System;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.MultiSceneWindow;

/// <summary>
/// Edit action to change the properties.
/// </summary>
public sealed class ChangePropertyAction : CommandBase2
{
    /// <summary>
    /// The kind of the changed value.
    /// </summary>
    public enum ChangeValueKind { None, Bool, Int, Double, String }

    /// <summary>
    /// Type of the action.
    /// </summary>
    override public string TypeName { get { return "ChangeCommandProperty2"; } }

    /// <summary>
    /// The action type.
    /// </summary>
    override public ActionKind ActionType { get { return ActionKind.Edit; } 
    }

    #region Private variables

    /// <summary>
    /// Origin command ID.
    /// </summary>
    ControlSlot originCommandID = ControlSlot.Empty;

    /// <summary>
    /// Property ID.
    /// </summary>
    int idProperty = -1;

    /// <summary>
    /// The property type (int, bool, double...)
    /// </summary>
    ChangeValueKind propType = ChangeValueKind.None;

    /// <summary>
    /// The new boolean value.
    /// </summary>
    bool boolValue = false;

    /// <summary>
    /// The old boolean value.
    /// </summary>
    bool boolBackup = false;

    /// <summary>
    /// The new integer value.
    /// </summary>
    int intValue = -1;

    /// <summary>
    /// The old integer value.
    /// </summary>
    int intBackup = -1;

    /// <summary>
    /// The new double value.
    /// </summary>
    double doubleValue = -1;

    /// <summary>
    /// The old double value.
    /// </summary>
    double doubleBackup = -1;

    /// <summary>
    /// The new string value.
    /// </summary>
    string stringValue = "";

    /// <summary>
    /// The old string value.
    /// </summary>
    string stringBackup = "";

    #endregion

    #region Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ChangePropertyAction() : base()
    {

    }

    /// <summary>
    /// Constructor of a boolean property.
    /// </summary>
    public ChangePropertyAction(ControlSlot commandID, int idProperty, bool boolVal) : base()
    {
        // The overload, and so propType, follows the static type of the value. For example, (slot,
        // 3, 2.5) picks Double, while (slot, 3, 2) picks Int.
        originCommandID = commandID;
        this.idProperty = idProperty;
        this.propType = ChangeValueKind.Bool;
        this.boolValue = boolVal;
    }

    /// <summary>
    /// Constructor of a integer property.
    /// </summary>
    public ChangePropertyAction(ControlSlot commandID, int idProperty, int intVal) : base()
    {
        originCommandID = commandID;
        this.idProperty = idProperty;
        this.propType = ChangeValueKind.Int;
        this.intValue = intVal;
    }

    /// <summary>
    /// Constructor of a double property.
    /// </summary>
    public ChangePropertyAction(ControlSlot commandID, int idProperty, double doubleVal) : base()
    {
        originCommandID = commandID;
        this.idProperty = idProperty;
        this.propType = ChangeValueKind.Double;
        this.doubleValue = doubleVal;
    }

    /// <summary>
    /// Constructor of a string property.
    /// </summary>
    public ChangePropertyAction(ControlSlot commandID, int idProperty, string stringVal) : base()
    {
        originCommandID = commandID;
        this.idProperty = idProperty;
        this.propType = ChangeValueKind.String;
        this.stringValue = stringVal;
    }

    #endregion

    #region Copy, Execute, Revert functions

    /// <summary>
    /// Clear all.
    /// </summary>
    public override void Clear()
    {
        originCommandID = ControlSlot.Empty;
        idProperty = -1;

        propType = ChangeValueKind.None;

        boolValue = false;
        boolBackup = false;

        intValue = -1;
        intBackup = -1;

        doubleValue = -1;
        doubleBackup = -1;

        stringValue = "";
        stringBackup = "";
    }

    /// <summary>
    /// Copy action.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();

        // The cast throws InvalidCastException for any other action type.
        var copyAction = (ChangePropertyAction)action;

        // Every value and backup pair is copied whatever propType is, so a clone keeps its undo
        // data.
        originCommandID = copyAction.originCommandID;
        idProperty = copyAction.idProperty;

        propType = copyAction.propType;

        boolValue = copyAction.boolValue;
        boolBackup = copyAction.boolBackup;

        intValue = copyAction.intValue;
        intBackup = copyAction.intBackup;

        doubleValue = copyAction.doubleValue;
        doubleBackup = copyAction.doubleBackup;

        stringValue = copyAction.stringValue;
        stringBackup = copyAction.stringBackup;
    }

    /// <summary>
    /// Clone action.
    /// </summary>
    public override CommandBase2 Clone()
    {
        var newAction = new ChangePropertyAction();
        newAction.Copy(this);
        return newAction;
    }

    /// <summary>
    /// Actually change the value.
    /// </summary>
    public override void Execute(MainViewModel app)
    {
        // Location the command and apply the property
        var command = app.ResolveCommand(originCommandID);

        // Only the pair matching propType is applied, and MatchesParameter's result is not
        // checked. With None, only the displays are refreshed.
        if (propType == ChangeValueKind.Bool)
        {
            command.MatchesParameter(idProperty, boolValue);
        }
        else if (propType == ChangeValueKind.Int)
        {
            command.MatchesParameter(idProperty, intValue);
        }
        else if (propType == ChangeValueKind.Double)
        {
            command.MatchesParameter(idProperty, doubleValue);
        }
        else if (propType == ChangeValueKind.String)
        {
            command.MatchesParameter(idProperty, stringValue);
        }

        // The last opened window and the dock widgets of the active view are refreshed, so they
        // show the changed value.
        if (app.LastOpenedWindow != null)
            app.LastOpenedWindow.UpdateControls();

        if (app.NewMainWindow is MainView view)
        {
            (view.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    /// <summary>
    /// Revert action.
    /// </summary>
    public override void InvExecute(MainViewModel app)
    {
        // Location the command and apply the property
        var command = app.ResolveCommand(originCommandID);

        // Undo writes the backup recorded by RememberOrigValue. If that never ran, the field
        // defaults are written: false, -1, -1 or an empty string.
        if (propType == ChangeValueKind.Bool)
        {
            command.MatchesParameter(idProperty, boolBackup);
        }
        else if (propType == ChangeValueKind.Int)
        {
            command.MatchesParameter(idProperty, intBackup);
        }
        else if (propType == ChangeValueKind.Double)
        {
            command.MatchesParameter(idProperty, doubleBackup);
        }
        else if (propType == ChangeValueKind.String)
        {
            command.MatchesParameter(idProperty, stringBackup);
        }

        if (app.LastOpenedWindow != null)
            app.LastOpenedWindow.UpdateControls();

        if (app.NewMainWindow is MainView view)
        {
            (view.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    /// <summary>
    /// Execute the core of the action.
    /// </summary>
    public override void ExecuteCore(MainViewModel app)
    {
        // This only delegates to the base class.
        base.ExecuteCore(app);
    }

    #endregion

    #region Original Value Store

    /// <summary>
    /// Remember the original value of the Action.
    /// </summary>
    /// <param name="app"></param>
    public override void RememberOrigValue(MainViewModel app)
    {
        // Locate the command and read the property
        var command = app.ResolveCommand(originCommandID);

        // This must run before Execute, since reading afterwards would record the new value as the
        // backup. Each kind has its own getter, and only the backup matching propType is filled.
        if (propType == ChangeValueKind.Bool)
        {
            boolBackup = command.HasParameter(idProperty);
        }
        else if (propType == ChangeValueKind.Int)
        {
            intBackup = command.GetParameterIndex(idProperty);
        }
        else if (propType == ChangeValueKind.Double)
        {
            doubleBackup = command.GetParameterValue(idProperty);
        }
        else if (propType == ChangeValueKind.String)
        {
            stringBackup = command.GetParameterName(idProperty);
        }

    }
    #endregion

}
