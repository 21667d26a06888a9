/*
 * Undoable command that switches the mapping editor between its Ethernet and DMX pages. The mode
 * constructor stores the requested page and, as the undo target, the opposite one. Execute and
 * InvExecute share one path: when the new shell shows a mapping view they only refresh it;
 * otherwise they cast the last opened window to a MappingWindow and select the page on its
 * control.
 */
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed partial class SelectEthernetOrDmxAction : CommandBase2
{
    public enum SelectionMode
    {
        None,
        Select_Ethernet,
        Select_DMX,
        // The names the callers use (MappingUC, McpCommands.5).
        Ethernet = Select_Ethernet,
        Dmx = Select_DMX,
        EthernetPage = Select_Ethernet,
        DMXPage = Select_DMX
    }

    /// <summary>
    /// Page shown by Execute; OrigValue is the page InvExecute restores.
    /// </summary>
    private SelectionMode Option;
    private SelectionMode OrigValue;

    public SelectEthernetOrDmxAction()
    {
    }

    public SelectEthernetOrDmxAction(SelectionMode o)
    {
        Option = o;

        // None leaves OrigValue at None, so both Execute and InvExecute then select nothing.
        if (o == SelectionMode.Select_Ethernet)
            OrigValue = SelectionMode.Select_DMX;
        else if (o == SelectionMode.Select_DMX)
            OrigValue = SelectionMode.Select_Ethernet;
    }


    public override string TypeName { get => "SelectEthernetOrDMX";}

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel context)
    {
        if (Option == SelectionMode.Select_Ethernet)
            return "Select Ethernet";
        else if (Option == SelectionMode.Select_DMX)
            return "Select DMX";

        // No description for None.
        return "";
    }

    public override void Clear()
    {
        Option = SelectionMode.None;
        OrigValue = SelectionMode.None;
    }

    public override void Copy(CommandBase2 a)
    {
        Clear();

        // A direct cast: passing another command type throws InvalidCastException.
        SelectEthernetOrDmxAction command = (SelectEthernetOrDmxAction)a;

        Option = command.Option;
        OrigValue = command.OrigValue;
    }

    public override CommandBase2 Clone()
    {
        SelectEthernetOrDmxAction p = new SelectEthernetOrDmxAction();
        p.Copy(this);

        return p;
    }

    public override void Execute(MainViewModel context)
    {
        // In the new shell this path only refreshes the mapping view; the page is not switched.
        if (context.NewShellWindow is not null)
        {
            if (context.NewShellWindow.ActiveView is MappingView mappingView)
            {
                mappingView.Refresh();
                return;
            }
        }

        LSSWindow window = context.LastOpenedWindow;
        // Throws InvalidCastException if the last opened window is not a MappingWindow.
        MappingWindow mw = (MappingWindow)window;

        if (Option == SelectionMode.Select_Ethernet)
        {
            mw.MappingDockWindow.UC.SelectEthernet();
        }
        else
        if (Option == SelectionMode.Select_DMX)
        {
            mw.MappingDockWindow.UC.SelectDMX();
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        if (context.NewShellWindow is not null)
        {
            if (context.NewShellWindow.ActiveView is MappingView view)
            {
                view.Refresh();
                return;
            }
        }

        LSSWindow window = context.LastOpenedWindow;
        MappingWindow mw = (MappingWindow)window;

        if (OrigValue == SelectionMode.Select_Ethernet)
        {
            mw.MappingDockWindow.UC.SelectEthernet();
        }
        else
        if (OrigValue == SelectionMode.Select_DMX)
        {
            mw.MappingDockWindow.UC.SelectDMX();
        }
    }

    public override bool CompareProperty(CommandBase2 a)
    {
        CommandBase2 i = a;

        // Matches on type name alone, so any two instances count as the same property whatever
        // their Option.
        return i.TypeName == TypeName;
    }
}
