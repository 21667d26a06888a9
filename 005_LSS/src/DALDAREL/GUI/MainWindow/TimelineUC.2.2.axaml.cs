namespace DALDAREL.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
    }
}
