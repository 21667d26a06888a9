/*
 * Gives MappingWindow a read-only override of the base window's root dock group.
 */
using Avalonia.Controls;
using LEDNetworking;
using NP.Ava.UniDock;

namespace LSS.GUI.Mapping
{
    public partial class MappingWindow : LSSWindow
    {
        /// <summary>
        /// Get-only, so only a MappingWindow constructor can assign it.
        /// </summary>
        public override RootDockGroup RootDockGroup { get; }
    }
}
