/*
 * Child widget that only loads its markup and does nothing on dispose.
 */
namespace LSS.GUI.StripScenes;

public partial class TestUC : ChildWidget
{
    public TestUC()
    {
        InitializeComponent();
    }

    protected override void OnDispose()
    {
    }
}
