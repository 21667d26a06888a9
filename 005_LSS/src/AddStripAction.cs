global using AddStripCommand = AddStripAction;
using LSS.GUI.MainWindow;
using LSS.Music;
using LSS.SystemUtils;
using LSS.LEDStrip;
using LSS.Labeling;
using LSS.Output;
using LSS.GUI.MTC;
using LSS.Settings.Software.MIDISetup;
using LSS.GUI.NewDesign.Strips;
using LSS.GUI.Strips;

/// <summary>
/// Clear gives index -1, an empty name and a digital strip.
/// </summary>
public sealed class AddStripAction : IEditCommand
{
    int index;
    string name;

    bool isAnalog;

    //implementation of abstract methods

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
