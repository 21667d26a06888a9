/*
 * An undoable edit that replaces the contents of one entry in the workspace's example list with a
 * stored object. The constructor keeps a duplicate of the new object. RememberOrigValue snapshots
 * the entry before Execute overwrites it, and InvExecute copies that snapshot back. Copy, Clone
 * and CopyOrigValue move the snapshots between instances by duplicating them, so two instances
 * never hold the same object.
 */
global using ChangeExampleObjectCommand = ChangeExampleWorkspaceObjectAction;
using System.Xml.Serialization;

public sealed class ChangeExampleWorkspaceObjectAction : CommandBase2
{  

    /// <summary>
    /// Duplicate of the object passed to the constructor; Execute copies its contents into the list
    /// entry.
    /// </summary>
    ExampleWorkspaceObject newInitStimuliCombo = null;

    /// <summary>
    /// Snapshot of the entry, set by RememberOrigValue or CopyOrigValue; it is null until one of
    /// them runs.
    /// </summary>
    ExampleWorkspaceObject origInitStimuliCombo = null;
   

    /// <summary>
    /// Position in ExampleList; it stays -1 after the parameterless constructor until Copy sets it.
    /// </summary>
    int exampleIndex = -1;


    public ChangeExampleWorkspaceObjectAction()
    {
    }


    public ChangeExampleWorkspaceObjectAction(int exampleIndex, ExampleWorkspaceObject initStimuliCombo)
    {
        this.exampleIndex = exampleIndex;

        // Because this is a duplicate, later changes to the caller's object do not change what
        // Execute applies.
        this.newInitStimuliCombo = initStimuliCombo.Duplicate(); 
    }     

    public override string TypeName
    {
        get
        {
            return "ChangeExampleWorkspaceObject";
        }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }


    public override string GenerateDescription(MainViewModel histRec)
    {
        return "Change object";
    }
    public override void Clear()
    {                       
        newInitStimuliCombo = null;
        origInitStimuliCombo = null;
    }

    public override void Copy(CommandBase2 rec)
    {
        Clear();

        ChangeExampleWorkspaceObjectAction source =
            (ChangeExampleWorkspaceObjectAction)rec;
        exampleIndex = source.exampleIndex;

        newInitStimuliCombo = source.newInitStimuliCombo.Duplicate();

        origInitStimuliCombo = source.origInitStimuliCombo == null ? null :
            source.origInitStimuliCombo.Duplicate();
    }

    public override CommandBase2 Clone()
    {
        ChangeExampleWorkspaceObjectAction clone = new ChangeExampleWorkspaceObjectAction();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel histRec)
    {          
        // CopyFrom writes into the existing list entry, so the entry keeps its place and identity
        // in the list.
        histRec.WEExamples.ExampleList[exampleIndex].CopyFrom(newInitStimuliCombo);           
    }

    public override void InvExecute(MainViewModel histRec)
    {
        histRec.WEExamples.ExampleList[exampleIndex].CopyFrom(origInitStimuliCombo);

    }

    public override void RememberOrigValue(MainViewModel histRec)
    {
        origInitStimuliCombo = histRec.WEExamples.ExampleList[exampleIndex].Duplicate();
    }
    public override bool CopyOrigValue(CommandBase2 origValue)
    {

        ChangeExampleWorkspaceObjectAction origInit = (ChangeExampleWorkspaceObjectAction)origValue;

        this.origInitStimuliCombo = origInit.origInitStimuliCombo == null ? null :
            origInit.origInitStimuliCombo.Duplicate();

        return true;
    }

    /// <summary>
    /// Only the type name is compared, so any two instances of this type match, whatever their
    /// indexes.
    /// </summary>
    public override bool CompareProperty(CommandBase2 p_Action)
    {
        if (p_Action.TypeName != TypeName)
            return false;                      
        
        return true;
    }
}
