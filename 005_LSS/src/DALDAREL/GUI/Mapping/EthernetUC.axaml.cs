namespace DALDAREL.GUI.Mapping
{
    public partial class EthernetUC : ChildWidget
    {
    }
}
