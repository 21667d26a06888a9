/*
 * Records a switch between Ethernet and DMX connections in the mapping editor as an undoable
 * command. The constructor stores the chosen target and its opposite, and InvExecute applies the
 * opposite to undo the switch. Both directions first look for a mapping view in the new shell and
 * only refresh it if one is found. Otherwise they call SelectEthernet or SelectDMX on the last
 * opened mapping window.
 */
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

/// <summary>
/// Action for select between Ethernet and DMX connections.
/// </summary>
public sealed partial class SelectEthernetOrDmxAction : IEditCommand
{
    public  enum SelectionTarget
    {
        SelectEthernetOrDmx_None,
        SelectEthernetOrDmx_Ethernet,
        SelectEthernetOrDmx_DMX
    }
    
    private SelectionTarget mType;
    /// <summary>
    /// The opposite of mType, used by InvExecute; it stays None when the target is None, because
    /// None is the enum's first and default value.
    /// </summary>
    private SelectionTarget mInvType;

    /* Constructor */

    public SelectEthernetOrDmxAction(SelectionTarget type)
    {
        mType = type;

        if (type == SelectionTarget.SelectEthernetOrDmx_Ethernet)
            mInvType = SelectionTarget.SelectEthernetOrDmx_DMX;
        else if (type == SelectionTarget.SelectEthernetOrDmx_DMX)
            mInvType = SelectionTarget.SelectEthernetOrDmx_Ethernet;
    }

    /* Action Interface */

    public override string TypeName => "SelectEthernetOrDMX";
    
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext context)
    {
        if (mType == SelectionTarget.SelectEthernetOrDmx_Ethernet)
            return "Select Ethernet";
        if (mType == SelectionTarget.SelectEthernetOrDmx_DMX)
            return "Select DMX";
        // Returns an empty string when the target is None.
        return "";
    }

    public override void Clear()
    {
        mType = SelectionTarget.SelectEthernetOrDmx_None;
        mInvType = SelectionTarget.SelectEthernetOrDmx_None;
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        // The cast throws if the action is a different command type.
        SelectEthernetOrDmxAction cmd = (SelectEthernetOrDmxAction)action;

        mType = cmd.mType;
        mInvType = cmd.mInvType;
    }

    public override IEditCommand Clone()
    {
        SelectEthernetOrDmxAction result = new();
        result.Copy(this);
        return result;
    }
    
    public override void Execute(ActionContext context)
    {
        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            // When the new shell shows a mapping view, that view is only refreshed and neither
            // selection method is called.
            MappingView view = shell.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }

        LSSWindow windowAsLSS = context.LastOpenedWindow;
        // The cast throws if the last opened window is not a MappingWindow; when the target is
        // None, nothing is selected.
        MappingWindow windowAsMapping = (MappingWindow)windowAsLSS;

        if (mType == SelectionTarget.SelectEthernetOrDmx_Ethernet)
            windowAsMapping.MappingDockWindow.UC.SelectEthernet();
        else if (mType == SelectionTarget.SelectEthernetOrDmx_DMX) 
            windowAsMapping.MappingDockWindow.UC.SelectDMX();
    }

    public override void InvExecute(ActionContext context)
    {
        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            MappingView view = shell.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }

        LSSWindow window = context.LastOpenedWindow;
        MappingWindow mappingWindow = (MappingWindow)window;
        // Undo follows Execute but selects mInvType, so undoing an Ethernet selection selects DMX
        // and the other way round.
        if (mInvType == SelectionTarget.SelectEthernetOrDmx_Ethernet)
            mappingWindow.MappingDockWindow.UC.SelectEthernet();
        else if (mInvType == SelectionTarget.SelectEthernetOrDmx_DMX)
            mappingWindow.MappingDockWindow.UC.SelectDMX();
    }

    /// <summary>
    /// Matches any action with the same TypeName, so two instances of this action match whatever
    /// targets they hold.
    /// </summary>
    public override bool CompareProperty(IEditCommand action)
    {
        return action.TypeName == this.TypeName;
    }
}
