/*
 * Defines two undoable edit commands: a speed command that writes a percentage into the live
 * animation settings, and a command that moves a DMX output from one address to another in the
 * selected mapping. Each command is filled through a constructor, through TestOption or by Copy
 * from another instance, and Clone relies on Copy to duplicate it. The move command refreshes
 * whichever mapping view is showing after each run or undo.
 */
global using MoveDmxItemCommand = MoveDmxItemAction;
global using SetSpeedAction = SpeedCommand;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI;
using FenbeRa.Xml;
using Spectra.Capture.TextureShare;
using System;
using System.Xml;

public sealed partial class SpeedCommand : IEditCommand
{
    /// <summary>
    /// Speed percentage written to the live settings; it stays 0 unless the constructor or
    /// TestOption sets it.
    /// </summary>
    int speed;

    public SpeedCommand() { }

    public SpeedCommand(int speed)
    {
        this.speed = speed;
    }

    public override string TypeName { get { return "SetSpeed"; } }
    public override string DisplayName { get { return "Speed"; } }
    public override ActionKind ActionType { get { return ActionKind.Control; } }
    /// <summary>
    /// Option 0 takes a fraction and scales it to a percentage, e.g. 0.75 gives 750 after
    /// Math.Round; any other index is rejected with false.
    /// </summary>
    public override bool TestOption(int index, double value)
    {
        if (index == 0)
        {
            speed = (int)Math.Round(value * 1000d);
            return true;
        }
        return false;
    }
    public override string GenerateDescription(ActionContext obj)
    {
        return "Speed";
    }
    public override void Clear()
    {
        speed = 0;
    }
    /// <summary>
    /// Throws InvalidCastException if the source is not a SpeedCommand.
    /// </summary>
    public override void Copy(IEditCommand source_action)
    {
        Clear();

        SpeedCommand action = (SpeedCommand)source_action;
        speed = action.speed;
    }
    public override IEditCommand Clone()
    {
        SpeedCommand clone = new SpeedCommand();
        clone.Copy(this);
        return clone;
    }
    public override void Execute(ActionContext obj)
    {
        obj.LiveSettings.AnimationSpeedPerc = speed;
    }
    /// <summary>
    /// Undo leaves the live speed as it is.
    /// </summary>
    public override void InvExecute(ActionContext obj)
    {
    }
    /// <summary>
    /// Previews are redrawn only for windows that do not already redraw on their own, so the new
    /// speed shows at once without a second redraw pass.
    /// </summary>
    public override void ExecuteCore(ActionContext obj)
    {
        if (obj.MainWindow != null && !obj.MainWindow.IsRegularRedrawing)
        {
            obj.MainWindow.RedrawPreviews();
        }
        if (obj.NewMainWindow != null && !obj.NewMainWindow.IsRegularRedrawing)
        {
            obj.NewMainWindow.RedrawPreviews();
        }
    }
    /// <summary>
    /// Reads nothing from the node and reports success, so a loaded command keeps its current
    /// speed.
    /// </summary>
    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        return true;
    }
}

public sealed class MoveDmxItemAction : IEditCommand
{
    /// <summary>
    /// -1 marks an address that has not been set.
    /// </summary>
    int source_address = -1;
    int target_address = -1;

    public MoveDmxItemAction()
    {
    }
    public MoveDmxItemAction(int source_address, int target_address)
    {
        this.source_address = source_address;
        this.target_address = target_address;
    }

    public override string TypeName { get { return "MoveDMXItem"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }
    public override string GenerateDescription(ActionContext obj)
    {
        return "Move DMX item";
    }
    /// <summary>
    /// Only the target is reset; Copy then overwrites both addresses.
    /// </summary>
    public override void Clear()
    {
        target_address = -1;
    }
    public override void Copy(IEditCommand source_action)
    {
        Clear();

        MoveDmxItemAction action = (MoveDmxItemAction)source_action;
        source_address = action.source_address;
        target_address = action.target_address;
    }
    public override IEditCommand Clone()
    {
        MoveDmxItemAction clone = new MoveDmxItemAction();
        clone.Copy(this);
        return clone;
    }
    /// <summary>
    /// Expects an output at source_address; the new mapping view is refreshed when it is active,
    /// otherwise the last opened window must be a MappingWindow.
    /// </summary>
    public override void Execute(ActionContext obj)
    {
        DmxMapping dmx = obj.SelectedMapping.DMX;
        DmxOutput output = dmx.FindByAddress(source_address);
        output.Address = target_address;
        dmx.UpdateMaxSizes();

        ShellWindow new_window = obj.NewShellWindow;
        if (new_window != null)
        {
            MappingView view = new_window.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }
        MappingWindow window = (MappingWindow)obj.LastOpenedWindow;
        window.MappingDockWindow.UC.UpdateControls();
    }
    /// <summary>
    /// Mirror of Execute: the output now at target_address is returned to source_address, with the
    /// same refresh order.
    /// </summary>
    public override void InvExecute(ActionContext obj)
    {
        DmxMapping dmx = obj.SelectedMapping.DMX;
        DmxOutput output = dmx.FindByAddress(target_address);
        output.Address = source_address;
        dmx.UpdateMaxSizes();

        ShellWindow new_window = obj.NewShellWindow;
        if (new_window != null)
        {
            MappingView view = new_window.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }
        MappingWindow window = (MappingWindow)obj.LastOpenedWindow;
        window.MappingDockWindow.UC.UpdateControls();
    }
    /// <summary>
    /// Any two moves match by type name alone, whatever their addresses.
    /// </summary>
    public override bool CompareProperty(IEditCommand source_action)
    {
        return source_action.TypeName == TypeName;
    }
    /// <summary>
    /// Adopts the other move's source as its own and puts the output found at this move's source at
    /// that address. For example, with this source 8 and the other source 5, the output at 8 is set
    /// to 5 and this move's source becomes 5.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand source_action)
    {
        MoveDmxItemAction action = (MoveDmxItemAction)source_action;
        ActionContext context = ApplicationController.GetInstance().Context;
        DmxMapping dmx = context.SelectedMapping.DMX;
        DmxOutput output = dmx.FindByAddress(source_address);
        output.Address = action.source_address;
        source_address = action.source_address;
        return true;
    }
}
