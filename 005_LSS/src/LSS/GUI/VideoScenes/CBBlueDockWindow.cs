/*
 * Dock window whose content is a CBBlueUC created in the constructor; the UC property gives
 * callers typed access to that control.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Timers;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;
using System.Reactive.Subjects;
using System.Numerics;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Newtonsoft.Json;
using Spectra;
using NP.Utilities;

namespace LSS.GUI.VideoScenes;

public class CBBlueDockWindow : ParentDockWindow
{
    public CBBlueDockWindow()
    {
        Content = new CBBlueUC();
    }

    /// <summary>
    /// The cast relies on Content still being the CBBlueUC set in the constructor; if Content is
    /// replaced with another type, this getter throws InvalidCastException.
    /// </summary>
    public CBBlueUC UC => (CBBlueUC) Content;
        
}
