/*
 * A child widget that only loads its markup and releases nothing when disposed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System.Diagnostics.CodeAnalysis;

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
