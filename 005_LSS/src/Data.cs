/*
 * Keeps a per-strip copy of LED layouts that can be captured from a strip provider, compared
 * against it, cloned, cleared of colour, and remapped into a view rectangle. The global alias also
 * makes it usable as LayerCollection. Capture fills the map with clones of each strip's layout,
 * and IsOutdated compares the provider's current layouts against that map. Each snapshot gets an
 * id from a static counter, which Clone and RemapToView carry over rather than renew. Most methods
 * branch on the application's UseParallel flag and do the same work in chunks across processor
 * cores. The file also holds a plain index-range struct and an edit command that sets the live red
 * level.
 */
global using LayerCollection = LedSnapshot;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;
using FenbeRa.Performance;
using FenbeRa.Xml;
using System.Xml;

public sealed class LedSnapshot
{
    /// <summary>
    /// Instance id taken from NextOid at construction. Clone and RemapToView overwrite it with the
    /// source's id, so copies report the same id as their origin.
    /// </summary>
    private ulong Version;
    /// <summary>
    /// Maps a strip id to that strip's layout. Capture fills it with clones, but RemapToView
    /// inserts newData's layout objects themselves.
    /// </summary>
    private Dictionary<int, StripLayout> WELEDs = new Dictionary<int, StripLayout>();

    public LedSnapshot()
    {
        // Hands out the current counter value, then advances it. If the increment wraps to 0 it is
        // bumped again, so 0 is never issued as an id.
        Version = NextOid;
        NextOid++;
        if (NextOid == 0)
            NextOid++;
    }

    private static UInt64 NextOid = 1;
    /// <summary>
    /// Returns the live dictionary, not a copy, so callers that add, remove or edit entries change
    /// this snapshot directly.
    /// </summary>
    public Dictionary<int, StripLayout> GetStrips() { return WELEDs; }
    // The names the colour mapping, the 2D colour effects and the text generator walk the strips by.
    public Dictionary<int, StripLayout> lox() => GetStrips();
    /// <summary>
    /// Same dictionary as GetStrips, under another name.
    /// </summary>
    public Dictionary<int, StripLayout> GetLayouts() => GetStrips();
    public Dictionary<int, StripLayout> GetPointsData() => GetStrips();
    public ulong GetInstanceId() { return Version; }

    /// <summary>
    /// Reports true as soon as one provider strip is missing from the map or its layout is not
    /// equal to the stored one. Strips held here but absent from the provider are not checked. For
    /// example, stored ids {1, 2} with a provider holding only an unchanged strip 1 gives false.
    /// </summary>
    public bool IsOutdated(ILedStripProvider LEDInfo)
    {
        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            // Shared by all chunk workers: any worker that finds a difference sets it, and the
            // others stop at their next item. A worker that has already passed that check may
            // still finish its current item.
            bool needsUpdate = false;

            System.Threading.Tasks.Parallel.ForEach(
                ChunkIterators.ChunkIndexedAvaloniaLists(LEDInfo.LEDStrips, ChunkIterators.DefaultChunkSize),
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                listStrip =>
                {
                    foreach (var keyval in listStrip)
                    {
                        if (needsUpdate)
                            break;

                        var LS = keyval.Value;
                        if (!WELEDs.ContainsKey(LS.Id))
                        {
                            needsUpdate = true;
                            break;
                        }
                        
                        if (!StripLayout.AreEqual(LS.LEDRepresentation, WELEDs[LS.Id], true))
                        {
                            needsUpdate = true;
                            break;
                        }
                    }
                });

            return needsUpdate;
        }
        else
        {
            foreach (LedStrip LS in LEDInfo.LEDStrips)
            {
                if (!WELEDs.ContainsKey(LS.Id))
                    return true;
                if (!StripLayout.AreEqual(LS.LEDRepresentation, WELEDs[LS.Id], true))
                    return true;
            }

            return false;
        }
    }

    public void Capture(ILedStripProvider LEDInfo)
    {
        // Rebuilds from scratch, so strips no longer in the provider drop out. Two provider strips
        // with the same Id would make Add throw.
        WELEDs.Clear();
        foreach (LedStrip LS in LEDInfo.LEDStrips)
        {
            WELEDs.Add(LS.Id, LS.LEDRepresentation.Clone());
        }
    }

    /// <summary>
    /// Deep-copies each layout via its Clone and keeps this snapshot's id in the copy.
    /// </summary>
    public LedSnapshot Clone()
    {
        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            // Snapshotting the pairs into a list fixes an order. Each chunk writes its clones at
            // its own offset into the two arrays, so the copy gets the same insertion order as
            // this map.
            var listWEL = WELEDs.ToList();
            var arrKeys = new int[listWEL.Count];
            var arrValues = new StripLayout[listWEL.Count];

            System.Threading.Tasks.Parallel.ForEach(
                ChunkIterators.ChunkKeyValueTuples(listWEL, ChunkIterators.DefaultChunkSize),
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                chunk =>
                {
                    var items = chunk.Item1;
                    int offset = chunk.Item2;
                    for (int i = 0; i < items.Count; i++)
                    {
                        arrKeys[offset + i] = items[i].Key;
                        arrValues[offset + i] = items[i].Value.Clone();
                    }
                });

            // Filled sequentially after the parallel pass, because Dictionary is not safe for
            // concurrent Add.
            var newLD = new LedSnapshot();
            for (int i = 0; i < listWEL.Count; i++)
            {
                newLD.WELEDs.Add(arrKeys[i], arrValues[i]);
            }
            newLD.Version = Version;
            return newLD;
        }
        else
        {
            var newLD = new LedSnapshot();
            foreach (var w in WELEDs)
            {
                newLD.WELEDs.Add(w.Key, w.Value.Clone());
            }
            newLD.Version = Version;
            return newLD;
        }
    }

    /// <summary>
    /// Sets R, G, B, W and A of every point in every entry of every strip to 0 while keeping each
    /// point's X and Y.
    /// </summary>
    public void ClearColors()
    {
        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            var listWEL = WELEDs.ToList();

            System.Threading.Tasks.Parallel.ForEach(
                ChunkIterators.ChunkKeyValueRanges(listWEL, ChunkIterators.DefaultChunkSize),
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                listWELPart =>
                {
                    // Each worker builds its own zero colour, so the chunks share no state beyond
                    // the layouts they edit.
                    var backupColor = new ColorRGBW((byte)0, (byte)0, (byte)0, (byte)0, (byte)0);
                    foreach (var keyval in listWELPart)
                    {
                        var wel = keyval.Value;
                        for (int j = 0; j < wel.EntryCount(); j++)
                        {
                            var weli = wel[j];
                            for (int k = 0; k < weli.PointCount(); k++)
                            {
                                var weleval = weli.Points()[k];
                                // A new Vertex is written back into the list slot rather than
                                // editing the value read out. The same write-back is done in the
                                // sequential branch.
                                weli.Points()[k] = new Vertex(weleval.X, weleval.Y,
                                    backupColor.R, backupColor.G, backupColor.B, backupColor.W, backupColor.A);
                            }
                        }
                    }
                });
        }
        else
        {
            ColorRGBW backupColor = new ColorRGBW((byte)0, (byte)0, (byte)0, (byte)0, (byte)0);
            foreach (StripLayout wel in WELEDs.Values)
            {
                for (int i = 0; i < wel.EntryCount(); i++)
                {
                    PixelGroup2 weli = wel[i];
                    for (int j = 0; j < weli.PointCount(); j++)
                    {
                        Vertex weleval = weli.Points()[j];
                        weli.Points()[j] = new Vertex(weleval.X, weleval.Y,
                            backupColor.R, backupColor.G, backupColor.B, backupColor.W, backupColor.A);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes newData's id and strip objects into this snapshot. It then rewrites each point of
    /// every entry into coordinates relative to the selector's rectangle, optionally mirrored.
    /// Dictionary.Add throws if this snapshot already holds one of newData's strip ids.
    /// </summary>
    public void RemapToView(LedSnapshot newData, SceneElement selector)
    {
        Version = newData.Version;

        foreach (KeyValuePair<int, StripLayout> keyval in newData.GetStrips())
        {
            // The layouts are inserted as the same objects newData holds. WELEDs[stripId] below is
            // therefore keyval.Value itself, and the rewritten points land in lists that newData
            // also sees.
            WELEDs.Add(keyval.Key, keyval.Value);
        }

        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            var listWEL = newData.GetStrips().ToList();

            System.Threading.Tasks.Parallel.ForEach(
                ChunkIterators.ChunkKeyValueRanges(listWEL, ChunkIterators.DefaultChunkSize),
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                listWELPart =>
                {
                    foreach (var keyval in listWELPart)
                    {
                        int stripId = keyval.Key;
                        var weli = keyval.Value;

                        // Called once per strip before that strip's points are rewritten.
                        ApplicationController.GetInstance().Context.WEStrips.UpdateStrip(stripId);
                        for (int i = 0; i < weli.Entries().Count; i++)
                        {
                            var wels = weli.Entries()[i];
                            var retwels = WELEDs[stripId].Entries()[i];

                            var list1 = retwels.Points();
                            var list2 = wels.Points();

                            // If the counts differ, the target list is rebuilt with placeholder
                            // vertices to the source's length, so the indexed writes below stay in
                            // range.
                            if (wels.PointCount() != retwels.PointCount())
                            {
                                list1.Clear();
                                for (int j = 0; j < wels.PointCount(); j++) list1.Add(new Vertex(0f, 0f));
                            }

                            for (int j = 0; j < wels.PointCount(); j++)
                            {
                                Vertex wele = list2[j];
                                var rectTV = selector.Rect;
                                // Maps X from the rectangle's span to 0–1. With Left 100, Width
                                // 200 and X 150: (150 − 100) / 200 = 0.25, or 0.75 when InvertX is
                                // set. A width at or below 0.0001 gives no usable scale, so X is
                                // set to Left instead.
                                if (rectTV.Width > 0.0001f)
                                    wele.X = (float)((wele.X - rectTV.Left) / rectTV.Width);
                                else
                                    wele.X = (float)rectTV.Left;

                                if (selector.InvertX)
                                    wele.X = 1 - wele.X;

                                // Same mapping on the vertical axis, using Top and Height.
                                if (rectTV.Height > 0.0001f)
                                    wele.Y = (float)((wele.Y - rectTV.Top) / rectTV.Height);
                                else
                                    wele.Y = (float)rectTV.Top;

                                if (selector.InvertY)
                                    wele.Y = 1 - wele.Y;

                                list1[j] = wele;
                            }
                        }
                    }
                });
        }
        else
        {
            // Sequential twin of the parallel branch above, with the same steps in the same order
            // per strip.
            foreach (KeyValuePair<int, StripLayout> keyval in newData.GetStrips())
            {
                int stripId = keyval.Key;
                StripLayout weli = keyval.Value;
                ApplicationController.GetInstance().Context.WEStrips.UpdateStrip(stripId);
                for (int i = 0; i < weli.Entries().Count; i++)
                {
                    PixelGroup2 wels = weli.Entries()[i];
                    PixelGroup2 retwels = WELEDs[stripId].Entries()[i];

                    var list1 = retwels.Points();
                    var list2 = wels.Points();

                    if (wels.PointCount() != retwels.PointCount())
                    {
                        retwels.Points().Clear();
                        for (int j = 0; j < wels.PointCount(); j++) list1.Add(new Vertex(0f, 0f));
                    }

                    for (int j = 0; j < wels.PointCount(); j++)
                    {
                        Vertex wele = list2[j];
                        var rectTV = selector.Rect;
                        if (rectTV.Width > 0.0001f)
                            wele.X = (float)((wele.X - rectTV.Left) / rectTV.Width);
                        else
                            wele.X = (float)rectTV.Left;

                        if (selector.InvertX)
                            wele.X = 1 - wele.X;

                        if (rectTV.Height > 0.0001f)
                            wele.Y = (float)((wele.Y - rectTV.Top) / rectTV.Height);
                        else
                            wele.Y = (float)rectTV.Top;

                        if (selector.InvertY)
                            wele.Y = 1 - wele.Y;

                        list1[j] = wele;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs up strips by id and calls CopyPointsFrom on this snapshot's layout, with other's
    /// layout of the same id as the argument. Ids present in only one of the two snapshots are
    /// skipped.
    /// </summary>
    public void CopyStateTo(LedSnapshot other)
    {
        foreach (KeyValuePair<int, StripLayout> SM in WELEDs)
        {
            if (!other.WELEDs.ContainsKey(SM.Key))
                continue;
            SM.Value.CopyPointsFrom(other.WELEDs[SM.Key]);
        }
    }
}

/// <summary>
/// Holds a start and end index together with a scene bank and a scene item. It is used only through
/// its getters and setters.
/// </summary>
public struct LedSegment
{
    private int StartIndex;
    private int EndIndex;
    private SceneBank Source;
    private SceneItem Target;

    /// <summary>
    /// Marked readonly so it can be called on a readonly instance without a defensive copy of the
    /// struct.
    /// </summary>
    public readonly int GetStartIndex()
    {
        return StartIndex;
    }

    public void SetStartIndex(int startIndex)
    {
        this.StartIndex = startIndex;
    }

    public readonly int GetEndIndex()
    {
        return EndIndex;
    }

    public void SetEndIndex(int endIndex)
    {
        this.EndIndex = endIndex;
    }

    public readonly SceneBank GetSource()
    {
        return Source;
    }

    public void SetSource(SceneBank source)
    {
        this.Source = source;
    }

    public readonly SceneItem GetTarget()
    {
        return Target;
    }

    public void SetTarget(SceneItem target)
    {
        this.Target = target;
    }
}

public sealed partial class SetRedAction : IEditCommand
{
    /// <summary>
    /// Red level in 0–255 when set through TestOption. The int constructor stores its argument
    /// unscaled.
    /// </summary>
    private int redToSet;

    public SetRedAction() { }

    public SetRedAction(int colorSet) { redToSet = colorSet; }

    public override string TypeName => "SetRed";

    public override string DisplayName => "Red";

    public override ActionKind ActionType => ActionKind.Control;

    /// <summary>
    /// Only option 0 is recognised, and it takes a fraction that is scaled to a byte level. For
    /// example, 0.5 × 255 = 127.5 rounds to 128 under Math.Round's round-half-to-even. Any other
    /// option id leaves the value untouched and returns false.
    /// </summary>
    public override bool TestOption(int name, double value)
    {
        switch (name)
        {
            case 0:
                redToSet = (int)Math.Round(value * 255);
                return true;
        }
        return false;
    }

    public override string GenerateDescription(ActionContext classInfo) { return "SetRed"; }

    public override void Clear()
    {
        redToSet = 0;
    }

    /// <summary>
    /// The cast throws InvalidCastException if copyFrom is a different command type.
    /// </summary>
    public override void Copy(IEditCommand copyFrom)
    {
        Clear();
        SetRedAction action = (SetRedAction)copyFrom;
        redToSet = action.redToSet;
    }

    /// <summary>
    /// Builds through the parameterless constructor plus Copy, so the duplicate carries the same
    /// red level.
    /// </summary>
    public override IEditCommand Clone()
    {
        SetRedAction dup = new SetRedAction();
        dup.Copy(this);
        return dup;
    }

    /// <summary>
    /// Writes the level into the live settings; redrawing is left to ExecuteCore.
    /// </summary>
    public override void Execute(ActionContext classInfo) 
    {
        classInfo.LiveSettings.Red = redToSet;
    }

    public override void InvExecute(ActionContext classInfo)
    {
        // Not supported
    }

    /// <summary>
    /// Redraws previews on each main window that exists and is not already redrawing on a regular
    /// cycle, so the new value shows without waiting.
    /// </summary>
    public override void ExecuteCore(ActionContext classInfo)
    {
        if (classInfo.MainWindow != null && !classInfo.MainWindow.IsRegularRedrawing)
        {
            classInfo.MainWindow.RedrawPreviews();
        }
        if (classInfo.NewMainWindow != null && !classInfo.NewMainWindow.IsRegularRedrawing)
        {
            classInfo.NewMainWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// Reads nothing from the node and always reports success, so a loaded command keeps the red
    /// level it had when constructed.
    /// </summary>
    public override bool Load(XmlLoadFile XmlF, XmlNode N)
    {
        return true;
    }
}
