using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using ReactiveUI;
using Avalonia.Collections;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using LSS;
using LSS.GUI;
using LSS.GUI.Tabs.Program.Effects.AudioCustomFunction;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.Tabs.Program.Effects;
using LSS.GUI.Tabs.Program.Effects.CustomFunction;
using LSS.GUI.Tabs.Program.Effects.Loops;
using LSS.GUI.MIDI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;
using LSS.REST;
using LSS.Render;
using LSS.GUI.CommonUtils;
using LSS.Stages;
using LSS.GUI.CommonOperations;
using LSS.Logging.Events;
using LSS.SystemUtils;
using LSS.GUI.HardwareSetup;
using LSS.GUI.Utils;
using LSS.GUI.CustomEffects;
using LSS.GUI.CustomEffects.Semitones;
using FenbeRa.CustomEffects;
using FenbeRa.Xml;
using LSS.GUI.Opera.Designer;
using Avalonia.Controls.Templates;
using SearchOption = System.IO.SearchOption;

public sealed class InsertStripSegmentCommand : CommandBase2
{
    private BezierPointRef mStripAddress = BezierPointRef.Invalid();
    private LedBezierCurve mSegment = null;

    public InsertStripSegmentCommand()
    {
    }

    public InsertStripSegmentCommand(BezierPointRef stripAddress, LedBezierCurve segment)
    {
        mStripAddress = stripAddress;
        mSegment = segment;
    }

    public override string TypeName => "InsertStripSegment";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel c)
    {
        return "Insert segment";
    }

    public override void Clear()
    {
        mStripAddress = BezierPointRef.Invalid();
        mSegment = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();

        InsertStripSegmentCommand del = (InsertStripSegmentCommand)other;
        mStripAddress = del.mStripAddress;
        // The segment is deep-copied so the two commands never share one curve.
        mSegment = del.mSegment.CloneCurve();
    }

    public override CommandBase2 Clone()
    {
        InsertStripSegmentCommand del = new InsertStripSegmentCommand();
        del.Copy(this);
        return del;
    }

    public override void Execute(MainViewModel c)
    {
        if (c.NewShellWindow is ShellWindow shellWindow)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                // A clone is inserted so the stored segment stays untouched and redo can insert it
                // again.
                strip.Segments.Insert(mStripAddress.PointIndex, mSegment.CloneCurve());
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                mappingView.Refresh();

                return;
            }
        }

        // This is the fallback when the shell's active view is not the mapping view. If neither
        // editor is open, the command changes nothing.
        if (c.FindOpenedWindowOfType(typeof(MappingWindow)) is MappingWindow mappingWindow)
        {
            StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

            if (uc.EditorContext != null)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                strip.Segments.Insert(mStripAddress.PointIndex, mSegment.CloneCurve());
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                uc.Redraw();

                return;
            }
        }
    }

    public override void InvExecute(MainViewModel c)
    {
        if (c.NewShellWindow is ShellWindow shellWindow)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                LedBezierCurve segment = strip.Segments[mStripAddress.PointIndex];

                // This runs before RemoveAt, while the strip still holds the segment whose LED
                // count is passed.
                EnanchStripOutput(c, strip, segment.NumOfLEDs);

                strip.Segments.RemoveAt(mStripAddress.PointIndex);
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                mappingView.Refresh();

                return;
            }
        }

        if (c.FindOpenedWindowOfType(typeof(MappingWindow)) is MappingWindow mappingWindow)
        {
            StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

            if (uc.EditorContext != null)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                LedBezierCurve segment = strip.Segments[mStripAddress.PointIndex];

                EnanchStripOutput(c, strip, segment.NumOfLEDs);

                strip.Segments.RemoveAt(mStripAddress.PointIndex);
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                uc.Redraw();

                return;
            }
        }
    }

    /// <summary>
    /// Every connected device's output that drives the strip is adjusted, not only the first one
    /// found.
    /// </summary>
    private void EnanchStripOutput(MainViewModel c, LedStrip strip, int ledsToRemove)
    {
        AvaloniaList<NetworkDevice> nets = c.WEMapping.NetMappings;

        LedOutput output;

        for (int i = 0; i < nets.Count; ++i)
        {
            var net = nets[i];

            if (net.IsDisconnected)
            {
                continue;
            }

            var outputs = net.Ethernet.Outputs;

            for (int j = 0; j < outputs.Count; ++j)
            {
                output = outputs[j];

                bool contained = false;

                foreach (var w in output.Strips)
                {
                    if (w.Strip == strip)
                    {
                        contained = true;
                        break;
                    }
                }

                if (contained)
                {
                    int endCh = 0;

                    foreach (var w in output.Strips)
                    {
                        endCh += w.LEDsCount;
                    }

                    // endCh is the sum of LEDsCount over all strips on the output. Example: strips
                    // of 100 and 50 with 20 LEDs removed give 130 and 150.
                    net.Ethernet.EnanchOutput(j, endCh - ledsToRemove, endCh);
                }
            }
        }
    }
}
