/*
 * Builds this ChildWidget control, whose constructor loads the markup layout and makes the control
 * its own binding source.
 */
using System.Windows;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using LSS.GUI.Interfaces;
using FenbeRa.Models;
using FenbeRa.Utility;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using ReactiveUI;

namespace LSS.GUI.Mapping;

public partial class EthernetUC : ChildWidget
{
    #region Constructor
    public EthernetUC()
    {
        InitializeComponent();
        // Bindings in the markup then resolve against this class's own members instead of an
        // inherited DataContext.
        this.DataContext = this;
    }
    #endregion
}
