/*
 * Removes one DMX item from a mapping's DMX list as an edit command and adds it back on
 * InvExecute. Both directions work on the DMX list returned by getDMX, call NotifyOfChange and
 * refresh an open mapping view. RememberOrigValue must run before Execute: it reads the item at
 * the stored index, and once Execute removes that item the index would point to a different one or
 * none.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class RemoveDmxItemCommand : IEditCommand
{
    public override string TypeName => "RemoveDMXItem";

    public override ActionKind ActionType => ActionKind.Edit;

    public RemoveDmxItemCommand()
    {
    }

    public RemoveDmxItemCommand(int itemOfNetMappingIndex)
    {
        _itemOfNetMappingIndex = itemOfNetMappingIndex;
    }

    public RemoveDmxItemCommand(int netMappingIndex, int itemOfNetMappingIndex)
    {
        _netMappingIndex = netMappingIndex;
        _itemOfNetMappingIndex = itemOfNetMappingIndex;
    }

    public override string GenerateDescription(ActionContext ctx)
    {
        return "Remove DMX item";
    }

    /// <summary>
    /// A value of -1 means "use the context's selected mapping"; the one-argument constructor
    /// leaves it at -1.
    /// </summary>
    private int _netMappingIndex = -1;
    private int _itemOfNetMappingIndex = -1;

    /// <summary>
    /// Set only by RememberOrigValue; Clear and Copy leave it alone, so a Clone starts with no
    /// remembered item.
    /// </summary>
    private DmxOutput _origValue = null!;

    public override void Clear()
    {
        _netMappingIndex = -1;
        _itemOfNetMappingIndex = -1;
    }

    public override void Copy(IEditCommand baseSrc)
    {
        Clear();
        var src = (RemoveDmxItemCommand)baseSrc;

        _netMappingIndex = src._netMappingIndex;
        _itemOfNetMappingIndex = src._itemOfNetMappingIndex;
    }

    public override IEditCommand Clone()
    {
        var r = new RemoveDmxItemCommand();
        r.Copy(this);
        return r;
    }

    private DmxMapping getDMX(ActionContext ctx)
    {
        // With _netMappingIndex 2 this is ctx.WEMapping.NetMappings[2].DMX; with -1 it is
        // ctx.SelectedMapping.DMX, read at call time, so InvExecute acts on whatever mapping is
        // selected then.
        return (_netMappingIndex == -1 ? ctx.SelectedMapping : ctx.WEMapping.NetMappings[_netMappingIndex]).DMX;
    }

    public override void Execute(ActionContext ctx)
    {
        var dmx = getDMX(ctx);

        var item = dmx.GetDMXItem(_itemOfNetMappingIndex);
        dmx.RemoveDMXItem(item);
        dmx.NotifyOfChange();
        UpdateOpenedMappingView(ctx);
    }

    private static void UpdateOpenedMappingView(ActionContext ctx)
    {
        ShellWindow? tWin = ctx.NewShellWindow;
        // Refreshes only when a shell window exists and its active view is a MappingView;
        // otherwise the change is just notified.
        if (tWin != null)
        {
            if (tWin.ActiveView is MappingView t)
            {
                t.Refresh();
            }
        }
    }

    public override void InvExecute(ActionContext ctx)
    {
        var dmx = getDMX(ctx);

        // Adds the remembered item object back rather than rebuilding it from the index.
        dmx.AddDMXItem(_origValue);
        dmx.NotifyOfChange();
        UpdateOpenedMappingView(ctx);
    }

    public override void RememberOrigValue(ActionContext ctx)
    {
        var dmx = getDMX(ctx);
        _origValue = dmx.GetDMXItem(_itemOfNetMappingIndex);
    }
}
