global using ToggleMultiSceneSelectedBankWindowContent = SelectBankAction;
using System;
using System.Xml;

using FenbeRa.Xml;
using ReactiveUI;

using LSS.GUI;
using LSS.GUI.NewDesign.MultiSceneWindow;

/// <summary>
/// Demo action to select the bank in the multiscene window overview.
/// </summary>
public sealed class SelectBankAction : CommandBase2
{
    /// <summary>
    /// Type of the action.
    /// </summary>
    override public string TypeName { get { return "SelectMultisceneBank"; } }

    /// <summary>
    /// Name of the action that appears in a list of actions.
    /// </summary>
    override public string DisplayName { get { return "Select bank"; } }

    /// <summary>
    /// The action type.
    /// </summary>
    override public ActionKind ActionType { get { return ActionKind.Select; } }

    /// <summary>
    /// The bank index. 
    /// </summary>
    /// <remarks>
    /// Actually, the image in the bank is selected and not the bank itself.
    /// </remarks>
    public int BankIndex
    {
        get { return bankIndex; }
        set
        {
            // Nothing is raised when the value is unchanged. BankIndexReadonly is notified too
            // because it reads the same field.
            if (this.bankIndex != value)
            {
                this.bankIndex = value;
                this.RaisePropertyChanged(nameof(BankIndex));
                this.RaisePropertyChanged(nameof(BankIndexReadonly));
            }
        }
    }

    /// <summary>
    /// The bank index. 
    /// </summary>
    /// <remarks>
    /// Actually, the image in the bank is selected and not the bank itself.
    /// </remarks>
    public int BankIndexReadonly { get { return bankIndex; } }


    #region Backup variables
    /// <summary>
    /// The selected bank index.
    /// </summary>
    int bankIndex = -1;

    /// <summary>
    /// The bank index before the action.
    /// </summary>
    int bankBackup = -1;
    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public SelectBankAction() : base()
    {
        // Bank selection is kept out of the statistics.
        IncludeInStatistics = false;
    }


    /// <summary>
    /// Constructor (set the bank index).
    /// </summary>
    public SelectBankAction(int ind) : base()
    {
        IncludeInStatistics = false;
        // Setting the field directly raises no change notification during construction.
        this.bankIndex = ind;
    }

    /// <summary>
    /// Clear the action.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        bankIndex = -1;
        bankBackup = -1;
    }

    /// <summary>
    /// Copy action.
    /// </summary>
    public override void Copy(CommandBase2 source)
    {
        // base.Copy runs first. bankBackup is copied as well, so a clone can still undo.
        base.Copy(source);

        var sourceAction = source as SelectBankAction;

        bankIndex = sourceAction.bankIndex;
        bankBackup = sourceAction.bankBackup;
    }

    /// <summary>
    /// Clone action.
    /// </summary>
    public override CommandBase2 Clone()
    {
        var newAction = new SelectBankAction();
        newAction.Copy(this);
        return newAction;
    }

    /// <summary>
    /// Get the original integer value of property with a given ID.
    /// </summary>
    /// <param name="id"></param>
    public override int GetParameterIndex(int id)
    {
        // Only parameter ID 0 exists here; every other ID returns -1.
        if (id == 0)
        {
            return BankIndex;
        }
        return -1;
    }

    /// <summary>
    /// Set the original integer value of property with a given ID.
    /// </summary>
    /// <param name="id"></param>
    public override bool MatchesParameter(int id, int value)
    {
        if (id == 0)
        {
            // This goes through the property so that both change notifications are raised. Other
            // IDs leave the action unchanged and return false.
            this.BankIndex = value;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Remember the original value of the Action.
    /// </summary>
    /// <param name="gui"></param>
    public override void RememberOrigValue(MainViewModel gui)
    {
        // The backup comes from the multiscene window when it is the last opened shell view,
        // otherwise from the application's selected bank.
        var multiSceneView = gui.LastOpenedShellView as MultiSceneView;

        if (multiSceneView?.Workspace is MultiSceneWindowModel model)
        {
            this.bankBackup = model.SelectedBankIndex;
        }
        else
        {
            this.bankBackup = gui.SelBankIndex;
        }
     }

    #region Persistence
    /// <summary>
    /// Save the Action.
    /// </summary>
    public override void Save(XmlSaveFile xmlSaveFile, XmlElement actionNode)
    {
        // Only bankIndex is written. bankBackup is not persisted and is filled again by
        // RememberOrigValue.
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, actionNode, "BankIndex", "" + bankIndex);
    }

    /// <summary>
    /// Load the Action.
    /// </summary>
    public override bool Load(XmlLoadFile xmlLoadFile, XmlNode actionNode)
    {
        int matches = 0;
        foreach (XmlNode node in actionNode.ChildNodes)
        {
            // Only values from 0 to Int32.MaxValue are accepted.
            if (XmlUtils.TryToLoadInt(node, "BankIndex", 0, Int32.MaxValue, ref this.bankIndex))
                matches++;
        }
        // Exactly one BankIndex element must match. None, or a repeated one, makes the load fail.
        return matches == 1;
    }
    #endregion

}
