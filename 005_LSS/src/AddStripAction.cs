global using AddStripCommand = AddStripAction;
using LSS.GUI.MainWindow;

/// <summary>
/// Clear gives index -1, an empty name and a digital strip.
/// </summary>
public sealed class AddStripAction : IEditCommand
{
    int index;
    string name;

    bool isAnalog;

    //implementation of abstract methods

    public AddStripAction() { }

    public AddStripAction(int index, string name, bool isAnalog)
    {
        this.index = index;
        this.name = name;
        this.isAnalog = isAnalog;
    }

    public override string TypeName
    {
        get
        {
            return "AddStrip";
        }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// With an empty name this yields "Add strip " with a trailing space.
    /// </summary>
    public override string GenerateDescription(ActionContext runner)
    {
        return "Add strip " + this.name;
    }

    /// <summary>
    /// Adds a new, empty strip with this id (-1 takes the next free one), name and type to the
    /// workspace's strips.
    /// </summary>
    public override void Execute(ActionContext runner)
    {
        var strip = new LedStrip { Id = this.index, Name = this.name, IsAnalog = this.isAnalog };
        // Its point sets are built (as a loaded strip's are) before the renderer can see it.
        strip.RebuildRepresentations();
        this.index = runner.WEStrips.AddStrip(strip);
    }

    public override void InvExecute(ActionContext runner)
    {
        runner.WEStrips.RemoveStripById(this.index);
    }

    public override void Clear()
    {
        this.index = -1;
        this.name = "";
        this.isAnalog = false;
    }

    public override void Copy(IEditCommand action)
    {
        // Reset first so the copy starts from the cleared state before the fields are overwritten.
        Clear();

        var a = (AddStripAction)action;

        this.index = a.index;
        this.name = a.name;
        this.isAnalog = a.isAnalog;
    }
    public override IEditCommand Clone()
    {
        var a = new AddStripAction();
        a.Copy(this);
        return a;
    }
}
