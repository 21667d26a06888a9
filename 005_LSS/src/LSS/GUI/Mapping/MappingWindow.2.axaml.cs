using FenbeRa;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using static System.Net.Mime.MediaTypeNames;
using Avalonia.Platform;

using FenbeRa.GUIUtils;
using Avalonia;
using Stream = System.IO.Stream;
using Avalonia.Layout;
using Avalonia.Media.Transformation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.ApplicationLifetimes;
using NP.Ava.UniDock;
using Avalonia.Threading;

namespace LSS.GUI.Mapping
{
    public partial class MappingWindow : LSSWindow
    {
        /// <summary>
        /// Gives the shared window base this window's own docking group, so the base's panel
        /// handling works on the panels laid out here.
        /// </summary>
        public override RootDockGroup RootDockGroup { get => rootDockGroup; }

        public MappingWindow()
        {
            // Loads the window's markup, which declares the dock group that RootDockGroup returns.
            InitializeComponent();
        }
    }
}
