using Avalonia.Collections;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Sets NumOfLEDs of one or more curves to one value. RememberOrigValue must run before InvExecute,
/// which reads _origCounts at each point's index in _points.
/// </summary>
public sealed class SetLedCountAction : CommandBase2
{
    #region Felder
    private int _ledCount;
    private List<BezierPointRef> _points = new();
    /// <summary>
    /// _origCounts[i] holds the count of _points[i] from before Execute.
    /// </summary>
    private List<int> _origCounts = new();
    #endregion

    public SetLedCountAction()
    {
    }

    public SetLedCountAction(BezierPointRef point, int ledCount)
    {
        _points.Add(point);
        _ledCount = ledCount;
    }

    public SetLedCountAction(IEnumerable<BezierPointRef> points, int ledCount)
    {
        foreach (var point in points)
        {
            _points.Add(point);
        }

        _ledCount = ledCount;
    }

    /// <summary>
    /// Der Name als Text in das Redo Tool.
    /// </summary>
    public override string TypeName => "SetCurveLEDs";

    /// <summary>
    /// Tool Redo Icons.
    /// </summary>
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Text der im Undo Tool angezeigt wird.
    /// </summary>
    /// <param name="main">Main window command.</param>
    /// <returns>Der Ausgabe Text.</returns>
    public override string GenerateDescription(MainViewModel main)
    {
        return $"Set {_ledCount} points";
    }

    /// <summary>
    /// Sets temporary variables to default value.
    /// </summary>
    public override void Clear()
    {
        _points.Clear();
        _ledCount = 0;
        _origCounts.Clear();
    }

    /// <summary>
    /// Copy the LED commands.
    /// </summary>
    /// <param name="command">The command whose values we want.</param>
    public override void Copy(CommandBase2 command)
    {
        // Only the LED count and the original counts are taken from the source. The points are not
        // copied.
        Clear();

        // ReSharper disable once PossibleInvalidCastException
        var source = (SetLedCountAction)command;

        _ledCount = source._ledCount;
        _origCounts = source._origCounts;
    }

    /// <summary>
    /// Baut eine geklonte Kopie des bestehenden SetCurveLEDs-Commands.
    /// </summary>
    /// <returns>Neuer SetCurveLEDs-Command wie die Kopie von diesem.</returns>
    public override CommandBase2 Clone()
    {
        var clone = new SetLedCountAction();

        clone.Copy(this);

        return clone;
    }

    /// <summary>
    /// Starten eines Commands im Redo.
    /// </summary>
    /// <param name="main">Hauptfenster-Command für den Zugang zu Workspace und anderen Elementen.</param>
    public override void Execute(MainViewModel main)
    {
        LedStrip strip;

        // Baseinfo
        main.NumberOfLEDs = _ledCount;

        var changedStrips = new List<LedStrip>();

        // Visual punkte in der CurveTool
        foreach (var point in _points)
        {
            strip = main.Workspace.jiw(point.StripIndex);

            var curve = main.Workspace.jiu(point);

            // Beim Verkleinern müssen die ArtNet-Mappings angepasst werden
            if (_ledCount < curve.NumOfLEDs)
            {
                // AdjustMappings needs the old count, so it runs before NumOfLEDs is overwritten.
                // Growing a curve leaves the mappings as they are.
                AdjustMappings(main, strip, curve.NumOfLEDs, _ledCount);
            }

            curve.NumOfLEDs = _ledCount;

            // A strip shared by several points is rebuilt only once.
            if (!changedStrips.Contains(strip))
            {
                changedStrips.Add(strip);
            }
        }

        // update GUI
        foreach (var changedStrip in changedStrips)
        {
            changedStrip.RebuildRepresentations();
        }

        // Count of LEDs in Workspace
        foreach (var mapping in main.WEMapping.NetMappings)
        {
            foreach (var output in mapping.Ethernet.Outputs)
            {
                // Raised so bindings re-read the output counts after the curves changed.
                output.RaisePropertyChanged(nameof(LedOutput.LEDsCount));
                output.RaisePropertyChanged(nameof(LedOutput.IsOverSize));
                output.RaisePropertyChanged(nameof(LedOutput.IsNotOverSize));
            }
        }

        // Refresh in Hardware
        main.WEArtNet.MappingChanged = true;

        var shell = main.NewShellWindow;

        // Update visual Mapping
        if (shell != null && shell.ActiveView is MappingView mappingView)
        {
            // Either the mapping view or the control in an open MappingWindow is refreshed, never
            // both.
            mappingView.Refresh();
        }
        else
        {
            // Update in CurveTool
            var mappingControl = GetArtNetMappingControl(main);

            mappingControl?.DataChanged(null);
        }

        main.PreviewRenderer.jld();

    }

    /// <summary>
    /// Hole das gemachte wieder zurück.
    /// </summary>
    /// <param name="main">Hauptfenster-Command für den Zugang zu Workspace und anderen Elementen.</param>
    public override void InvExecute(MainViewModel main)
    {
        // Visual punkte in der CurveTool
        var changedStrips = new List<LedStrip>();

        for (var i = 0; i < _points.Count; i++)
        {
            var point = _points[i];

            var strip = main.Workspace.jiw(point.StripIndex);

            var curve = main.Workspace.jiu(point);

            // Restores by index, so _origCounts needs at least _points.Count entries.
            curve.NumOfLEDs = _origCounts[i];

            if (!changedStrips.Contains(strip))
            {
                changedStrips.Add(strip);
            }
        }

        // update GUI
        foreach (var changedStrip in changedStrips)
        {
            changedStrip.RebuildRepresentations();
        }

        // Count of LEDs in Workspace
        foreach (var mapping in main.WEMapping.NetMappings)
        {
            foreach (var output in mapping.Ethernet.Outputs)
            {
                output.RaisePropertyChanged(nameof(LedOutput.LEDsCount));
                output.RaisePropertyChanged(nameof(LedOutput.IsOverSize));
                output.RaisePropertyChanged(nameof(LedOutput.IsNotOverSize));
            }
        }

        main.PreviewRenderer.jld();

        var shell = main.NewShellWindow;

        // Update visual Mapping
        if (shell != null)
        {
            // ReSharper disable once PossibleInvalidCastException
            if (shell.ActiveView is MappingView mappingView)
            {
                mappingView.Refresh();
            }
        }

    }

    /// <summary>
    /// Adjusts the ArtNet mappings of the outputs that contain the strip after reducing the LED count.
    /// </summary>
    /// <param name="main">Hauptfenster-Command für den Zugang zu Workspace und anderen Elementen.</param>
    /// <param name="strip">LED-Strip.</param>
    /// <param name="oldCount">Alter wert.</param>
    /// <param name="newCount">Neuer wert.</param>
    private void AdjustMappings(MainViewModel main, LedStrip strip, int oldCount, int newCount)
    {
        // EthernetMapping 
        foreach (var mapping in main.WEMapping.NetMappings)
        {
            // Disconnected mappings are left unchanged.
            if (mapping.IsDisconnected)
            {
                continue;
            }

            // Strip mappings
            var outputs = mapping.Ethernet.Outputs;

            for (var outputIndex = 0; outputIndex < outputs.Count; outputIndex++)
            {

                var output = outputs[outputIndex];

                var containsStrip = false;

                // Only outputs that contain this strip are passed on.
                foreach (OutputStrip outputStrip in output.Strips)
                {
                    if (outputStrip.Strip != strip)
                    {
                        continue;
                    }

                    containsStrip = true;

                    break;
                }

                if (!containsStrip)
                {
                    continue;
                }

                // Get the total LEDs so far
                var totalLeds = 0;

                foreach (OutputStrip outputStrip in output.Strips)
                {
                    totalLeds += outputStrip.LEDsCount;
                }

                // Example: the output's strips total 300 LEDs and the curve shrinks from 120 to
                // 100, so the call gets (outputIndex, 280, 300).
                mapping.Ethernet.lyo(outputIndex, totalLeds - (oldCount - newCount), totalLeds);

            }
        }
    }

    /// <summary>
    /// Compares this command to another one.
    /// </summary>
    /// <param name="command">Command which wants to compare to.</param>
    /// <returns>True if both have the same type name.</returns>
    public override bool CompareProperty(CommandBase2 command)
    {
        var other = command;

        // Any two SetCurveLEDs actions compare equal, whatever their count or points.
        return other.TypeName == TypeName;
    }

    /// <summary>
    /// Remembers the orig values.
    /// </summary>
    /// <param name="main">Main window command.</param>
    public override void RememberOrigValue(MainViewModel main)
    {
        _origCounts.Clear();

        foreach (var point in _points)
        {
            var curve = main.Workspace.jiu(point);

            _origCounts.Add(curve.NumOfLEDs);
        }
    }

    /// <summary>
    /// Copy the orig original values.
    /// </summary>
    /// <param name="command">The command whose values we want.</param>
    /// <returns>True when value is changed.</returns>
    public override bool CopyOrigValue(CommandBase2 command)
    {
        var source = (SetLedCountAction)command;

        _origCounts.Clear();

        foreach (var count in source._origCounts)
        {
            _origCounts.Add(count);
        }

        // Always reports a change, even when the source list is empty.
        return true;
    }

    /// <summary>
    /// Sucht das ArtNet Mapping Control im geöffneten Mapping-Fenster.
    /// </summary>
    /// <param name="main">Hauptfenster-Command für den Zugang zu Workspace und anderen Elementen.</param>
    /// <returns>Das ArtNet Mapping Control oder null.</returns>
    private ArtNetMappingUC? GetArtNetMappingControl(MainViewModel main)
    {
        ArtNetDockWindow dockWindow;

        var viewModel = main;

        if (viewModel.FindOpenedWindowOfType(typeof(MappingWindow)) is not MappingWindow mappingWindow)
        {
            return null;
        }
        else
        {
            dockWindow = mappingWindow.ArtNetDockWindow;
        }

        // Null when no MappingWindow is open or it has no dock window.
        return dockWindow == null ? null : dockWindow.UC;
    }
}
