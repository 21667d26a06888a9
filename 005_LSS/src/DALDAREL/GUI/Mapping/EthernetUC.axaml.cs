namespace LSS.GUI.Mapping
{
    public partial class EthernetUC : ChildWidget
    {
    }
}
