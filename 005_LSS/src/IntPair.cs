/*
 * Holds a pair of integers, Start and End, set through its constructors.
 */
using Avalonia;
using LSS.GUI;
using LSS.GUI.Controls;
using FenbeRa;
using LSS.CommunityUtils;
using LSS.Render;
using LSS.Utils;
using Microsoft.ApplicationInsights;
using MsBox.Avalonia;
using NP.Ava.UniDock;
using PortAudioSharp;
using System.Net.NetworkInformation;

using LSS.GUI.Start;
using FenbeRa.Xml;
using LSS.GUI.MainWindow;
using Avalonia.Controls;
using DynamicData;
using Newtonsoft.Json;
using LSS.Timelines;
using FenbeRa.Mathematics;
using LSS.GUI.Containers.VTM;
using LSS.Plugins.MTCBase;
using FenbeRa.IO;
using LSS.Data;
using LSS.Data.MainWindow;
using LSS.Data.MidiChannel;
using LSS.Data.Shows;

public sealed class IntPair
{
    public int Start;

    public int End;
    /// <summary>
    /// Only Start is set here; End keeps the int default of 0.
    /// </summary>
    public IntPair(int oldPosition)
    {
        Start = oldPosition;
    }

    /// <summary>
    /// oldPosition becomes Start and newPosition becomes End.
    /// </summary>
    public IntPair(int oldPosition, int newPosition)
    {
        Start = oldPosition;
        End = newPosition;
    }

}
