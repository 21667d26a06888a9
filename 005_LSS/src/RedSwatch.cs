/*
 * Defines the red option value, shown with the name and title R and a red brush, and makes it
 * available under the global alias RedChannel throughout the project. CreateCopy returns a new
 * RedSwatch, and this class declares no fields to carry over.
 */
global using RedChannel = RedSwatch;
using System.Buffers.Binary;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DynamicData;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LSS.GUI;
using FenbeRa;
using FenbeRa.SystemUtils.Plugins;
using Newtonsoft.Json;
using ReactiveUI;

public sealed class RedSwatch : OptionalValue
{
    public override string Name
    {
        get
        {
            return "R";
        }
    }

    public override string Title
    {
        get
        {
            return "R";
        }
    }

    public override IBrush ViewColor
    {
        get
        {
            return Brushes.Red;
        }
    }

    public override OptionalValue CreateCopy()
    {
        return new RedSwatch();
    }
}
