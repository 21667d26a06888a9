/// <summary>
/// Edit command typed OrderMappings with a fixed description and no state of its own, so Clear does
/// nothing, Copy only calls Clear, and Clone returns a new instance.
/// </summary>
public sealed class OrderNetMappings : IEditCommand
{
    public override string TypeName => "OrderMappings";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext descriptionSettings)
    {
        return "Order Net Mappings";
    }

    public override void Clear()
    {
    }

    public override void Copy(IEditCommand com)
    {
        Clear();
    }

    public override IEditCommand Clone()
    {
        OrderNetMappings ret = new OrderNetMappings();
        ret.Copy(this);
        return ret;
    }
}
