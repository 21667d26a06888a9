namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
    }
}
