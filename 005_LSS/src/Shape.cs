/*
 * Defines a Cartesian grid annotation, two undoable edit commands, and two abstract bases, and
 * adds global aliases so other code can use alternate names for these types. The grid spaces its
 * rows and columns evenly between StartPt and EndPt and builds three point sets from that spacing:
 * a node cache, line-segment endpoints for drawing, and projected nodes for hit testing.
 * IncreaseSceneIndexesCommand shifts the scene index of selected timeline scene effects by a
 * stored offset per event, and its inverse subtracts the same offsets. ChangePointPropertyCommand
 * splits a LED strip Bezier segment at one point, and its inverse joins the two parts again.
 */
global using IncreaseSceneIndexesAction2 = IncreaseSceneIndexesCommand;
global using ConnectableNode = PluginNodeBase;
global using ChangePointAction = ChangePointPropertyCommand;
global using CartesianGrid = CartesianGridShape;
global using ControlCommandSet = CommandBase;
using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed class CartesianGridShape : AnnotationElement
{
    public CartesianGridShape()
    {
    }

    public override string TypeName => "CartesianGrid";

    public static int DefaultResolution() => 20;
    // SETAddCartesianGrid starts a new grid at MinResolution, as SETAddPolarGrid at PolarGrid.DefaultRadialResolution.
    public static int MinResolution() => DefaultResolution();

    /// <summary>
    /// Builds the title from both resolutions, so the default grid reads "Cartesian 20x20"; both
    /// resolution setters raise Title for this reason.
    /// </summary>
    public override string Title => "Cartesian " + horizResolution.ToString() + "x" + vertResolution.ToString();

    public override string IconPath => "Assets/Shapes/cartesianGrid.png";

    public override bool IsCartesian => true;

    /// <summary>
    /// Saved, loaded, copied and compared along with the resolutions. Changing it also rebuilds the
    /// node cache.
    /// </summary>
    private bool lockScalling = true;

    private int horizResolution = DefaultResolution();

    private int vertResolution = DefaultResolution();

    public int HorizResolution
    {
        get => horizResolution;
        // The equality check returns early, so setting the same value raises no notifications and
        // skips the cache rebuild. The Readonly twin and Title are raised too because both are
        // derived from this field.
        set
        {
            if (horizResolution == value)
                return;

            horizResolution = value;
            this.RaisePropertyChanged("HorizResolution");
            this.RaisePropertyChanged("HorizResolutionReadonly");
            this.RaisePropertyChanged("Title");
            updatePointCache();
        }
    }

    public int HorizResolutionReadonly => horizResolution;

    public int VertResolution
    {
        get => vertResolution;
        set
        {
            if (vertResolution == value)
                return;

            vertResolution = value;
            this.RaisePropertyChanged("VertResolution");
            this.RaisePropertyChanged("VertResolutionReadonly");
            this.RaisePropertyChanged("Title");
            updatePointCache();
        }
    }

    public int VertResolutionReadonly => vertResolution;

    public bool LockScalling
    {
        get => lockScalling;
        set
        {
            if (lockScalling == value)
                return;

            lockScalling = value;

            this.RaisePropertyChanged("LockScalling");
            this.RaisePropertyChanged("LockScallingReadonly");

            updatePointCache();
        }
    }

    public bool LockScallingReadonly => lockScalling;

    /// <summary>
    /// Returns false for null or for any element that is not a CartesianGridShape. Otherwise it
    /// also requires ActiveFlag, both resolutions, the start and end values and the lock flag to
    /// match.
    /// </summary>
    public override bool IsEquivalentTo(AnnotationElement a)
    {
        CartesianGridShape other = a as CartesianGridShape;
        if (other == null)
            return false;

        if (ActiveFlag != other.ActiveFlag)
            return false;

        return horizResolution == other.horizResolution
            && vertResolution == other.vertResolution
            && StartPointValue == other.StartPointValue
            && EndPointValue == other.EndPointValue
            && LockScalling == other.LockScalling;
    }

    public override AnnotationElement Clone()
    {
        CartesianGridShape a = new CartesianGridShape();
        a.CopyFrom(this);
        return a;
    }

    public override void CopyFrom(AnnotationElement a0)
    {
        // The direct cast throws InvalidCastException if a0 is another element type. Assigning
        // through the properties raises change notifications only for values that actually differ.
        var cartesianGrid = (CartesianGridShape)a0;
        base.CopyFrom(cartesianGrid);
        HorizResolution = cartesianGrid.horizResolution;
        VertResolution = cartesianGrid.vertResolution;
        LockScalling = cartesianGrid.lockScalling;
        // Needed even when no resolution changed, because base.CopyFrom may have moved the start
        // and end points that the cache is built from.
        updatePointCache();
    }

    // AnnotationElement calls this node rebuild OnUpdateGridSize.
    public override void OnUpdateGridSize() => updatePointCache();

    /// <summary>
    /// Fills GridNodeArray row by row, with vertResolution rows of horizResolution nodes each. Node
    /// (i, j) is stored at i*horizResolution+j. With horizResolution 3, StartPt.X 0 and EndPt.X 10,
    /// the X values in each row are 0, 5 and 10. A resolution of 0 gives an empty array.
    /// </summary>
    public void updatePointCache()
    {
        GridNodeArray = new System.Drawing.PointF[vertResolution * horizResolution];

        int outerIndex = 0;

        for (int i = 0; i < vertResolution; i++)
        {
            var temp = StartPt.Y + (EndPt.Y - StartPt.Y) * ((float)i / (float)(vertResolution - 1));

            for (int j = 0; j < horizResolution; j++)
            {
                var temp1 = StartPt.X + (EndPt.X - StartPt.X) * ((float)j / (float)(horizResolution - 1));

                GridNodeArray[outerIndex++] = new System.Drawing.PointF(temp1, temp);
            }
        }
    }

    /// <summary>
    /// Returns line segments as consecutive point pairs, each projected through the PlotContext.
    /// The first 2*vertResolution points are horizontal lines, one per row at a fixed Y from
    /// StartPt.X to EndPt.X. The rest are vertical lines, one per column. A 20x20 grid yields 80
    /// points, which make 40 segments.
    /// </summary>
    public override SKPoint[] GetDrawPoints(PlotContext a)
    {
        int outerIndex;

        var pts = new SKPoint[vertResolution * 2 + horizResolution * 2];

        outerIndex = 0;

        for (int i = 0; i < vertResolution; i++)
        {
            var temp = StartPt.Y + (EndPt.Y - StartPt.Y) * ((float)i / (float)(vertResolution - 1));

            pts[outerIndex++] = a.Proj(new SKPoint(StartPt.X, temp));
            pts[outerIndex++] = a.Proj(new SKPoint(EndPt.X, temp));
        }

        for (int j = 0; j < horizResolution; j++)
        {
            var temp1 = StartPt.X + (EndPt.X - StartPt.X) * ((float)j / (float)(horizResolution - 1));

            pts[outerIndex++] = a.Proj(new SKPoint(temp1, StartPt.Y));
            pts[outerIndex++] = a.Proj(new SKPoint(temp1, EndPt.Y));
        }

        return pts;
    }

    /// <summary>
    /// Projects the same row-major node layout as updatePointCache but computes it again instead of
    /// reading GridNodeArray. The array has one slot more than the node count, and the loop never
    /// writes that last slot, so it keeps its default value.
    /// </summary>
    public override SKPoint[] GetHitPoints(PlotContext a)
    {
        var pts = new SKPoint[vertResolution * horizResolution + 1];

        int outerIndex = 0;

        for (int j = 0; j < vertResolution; j++)
        {
            var temp = StartPt.Y + (EndPt.Y - StartPt.Y) * ((float)j / (float)(vertResolution - 1));

            for (int i = 0; i < horizResolution; i++)
            {
                var temp1 = StartPt.X + (EndPt.X - StartPt.X) * ((float)i / (float)(horizResolution - 1));
                pts[outerIndex++] = a.Proj(new SKPoint(temp1, temp));
            }
        }

        return pts;
    }

    /// <summary>
    /// Base fields are written first, then the three grid values as child elements of parentEl.
    /// Integers use ToString, and the bool is written as "True" or "False".
    /// </summary>
    public override void Save(XmlSaveFile a, XmlElement parentEl)
    {
        base.Save(a, parentEl);

        XmlUtils.AppendElement(a.XmlDoc, parentEl, "HorizResolution", horizResolution.ToString());

        XmlUtils.AppendElement(a.XmlDoc, parentEl, "VertResolution", vertResolution.ToString());

        XmlUtils.AppendElement(a.XmlDoc, parentEl, "LockScalling", lockScalling.ToString());
    }

    /// <summary>
    /// Stops and returns false if the base load fails. Unknown child elements are ignored.
    /// Resolutions outside 0..int.MaxValue are left to TryToLoadInt. The fields are written
    /// directly, so this method raises no change notification and does not rebuild GridNodeArray.
    /// </summary>
    public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        if (!base.Load(xmlLoadFile, xmlNode))
            return false;

        foreach (XmlNode childNode in xmlNode.ChildNodes)
        {
            if (childNode.Name == "HorizResolution")
                XmlUtils.TryToLoadInt(childNode, "HorizResolution", 0, int.MaxValue, ref horizResolution);
            else if (childNode.Name == "VertResolution")
                XmlUtils.TryToLoadInt(childNode, "VertResolution", 0, int.MaxValue, ref vertResolution);
            else if (childNode.Name == "LockScalling")
                XmlUtils.TryToLoadBool(childNode, "LockScalling", ref lockScalling);
        }

        return true;
    }
}

/// <summary>
/// Undoable edit that adds a per-event offset to the scene index of SceneEffect events. Execute and
/// InvExecute are exact opposites when applied to the same timeline.
/// </summary>
public sealed class IncreaseSceneIndexesCommand : CommandBase2
{
    private ShowSelection selection = ShowSelection.Empty;

    /// <summary>
    /// Maps the event index passed to Timeline.izl to the signed amount added to that event's scene
    /// index.
    /// </summary>
    private Dictionary<int, int> sceneOffsets = new Dictionary<int, int>();

    public IncreaseSceneIndexesCommand()
    {
    }

    /// <summary>
    /// Copies the entries one by one, so later changes to b do not affect the command. Keys cannot
    /// repeat because b is already a dictionary.
    /// </summary>
    public IncreaseSceneIndexesCommand(ShowSelection a, IDictionary<int, int> b)
    {
        selection = a;

        foreach (var key in b.Keys)
        {
            sceneOffsets.Add(key, b[key]);
        }
    }

    public override string TypeName => "IncreaseSceneIndexes";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel appData)
    {
        return "Increase scene indexes";
    }

    public override void Clear()
    {
        selection.Clear();
        sceneOffsets.Clear();
    }

    public override void Copy(CommandBase2 a)
    {
        // Clearing first empties sceneOffsets, so the Add calls below cannot hit a duplicate key.
        Clear();
        IncreaseSceneIndexesCommand increaseSceneIndexes = (IncreaseSceneIndexesCommand)a;
        selection = increaseSceneIndexes.selection;

        foreach (int key in increaseSceneIndexes.sceneOffsets.Keys)
        {
            sceneOffsets.Add(key, increaseSceneIndexes.sceneOffsets[key]);
        }
    }

    public override CommandBase2 Clone()
    {
        IncreaseSceneIndexesCommand increaseSceneIndexes = new IncreaseSceneIndexesCommand();
        increaseSceneIndexes.Copy(this);
        return increaseSceneIndexes;
    }

    /// <summary>
    /// For each stored event index, looks the event up in the timeline resolved from selection. It
    /// then replaces its SceneKey with the scene index plus the offset, keeping the bank index.
    /// Example: scene 3 with offset 2 becomes scene 5. Each indexed event must carry a SceneEffect,
    /// otherwise the cast yields null and the property access throws.
    /// </summary>
    public override void Execute(MainViewModel a)
    {
        SceneEffect newCmmSceneIndex;

        Timeline timeline = Timeline.izk(selection);
        foreach (int index in sceneOffsets.Keys)
        {
            var sceneIndex = sceneOffsets[index];

            TimelineEvent temp = Timeline.izl(timeline, index);
            newCmmSceneIndex = temp.Effect as SceneEffect;
            newCmmSceneIndex.SceneAddress = new SceneKey(newCmmSceneIndex.SceneAddress.SceneIndexValue + sceneIndex, newCmmSceneIndex.SceneAddress.BankIndexValue);
        }
    }

    /// <summary>
    /// Mirror of Execute that subtracts the same offset, so scene 5 with offset 2 returns to 3. The
    /// bank index is again kept.
    /// </summary>
    public override void InvExecute(MainViewModel a)
    {
        SceneEffect cmmSceneIndex;

        Timeline timeline = Timeline.izk(selection);
        foreach (int num in sceneOffsets.Keys)
        {
            var sceneIndex = sceneOffsets[num];

            TimelineEvent temp = Timeline.izl(timeline, num);
            cmmSceneIndex = temp.Effect as SceneEffect;
            cmmSceneIndex.SceneAddress = new SceneKey(cmmSceneIndex.SceneAddress.SceneIndexValue - sceneIndex, cmmSceneIndex.SceneAddress.BankIndexValue);
        }
    }
}

/// <summary>
/// Edit that splits a segment of the selected LedStrip. pointKey.animIndex selects the segment in
/// strip.Segments, and pointKey.keyIndex selects the point where it splits.
/// </summary>
public sealed class ChangePointPropertyCommand : CommandBase2
{
    private SortKey pointKey = SortKey.CreateInvalid();

    public ChangePointPropertyCommand()
    {
    }

    public ChangePointPropertyCommand(SortKey a)
    {
        pointKey = a;
    }

    public override string TypeName => "ChangePointProperty";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        pointKey.Reset();
    }

    public override void Copy(CommandBase2 a)
    {
        Clear();
        ChangePointPropertyCommand changePointProperty = (ChangePointPropertyCommand)a;
        pointKey = changePointProperty.pointKey;
    }

    public override CommandBase2 Clone()
    {
        ChangePointPropertyCommand changePointProperty = new ChangePointPropertyCommand();
        changePointProperty.Copy(this);
        return changePointProperty;
    }

    /// <summary>
    /// Uses the new-design MappingView when it is the active view, otherwise the strip editor of an
    /// open MappingWindow. Both branches do the same split and differ only in which view is
    /// refreshed. In the fallback branch, a MappingWindow must be open, otherwise mappingWindow is
    /// null and the next line throws.
    /// </summary>
    public override void Execute(MainViewModel a)
    {
        LSS.GUI.NewDesign.Mapping.MappingView newMappingView = null;

        var newShellWindow = a.NewShellWindow;
        if (newShellWindow != null)
        {
            newMappingView = newShellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        }

        if (newMappingView != null)
        {
            LedStrip strip1 = a.SelectedStrip;

            LedBezierCurve strip = strip1.Segments[pointKey.animIndex];
            LedBezierCurve segment = new LedBezierCurve();
            // Moves every point after keyIndex into the new segment. Taking from the end and
            // inserting at index 0 keeps their order. Example: points P0..P4 with keyIndex 2 leave
            // P0,P1,P2 here and put P3,P4 into segment.
            while (strip.Points.Count > pointKey.keyIndex + 1)
            {
                segment.Points.Insert(0, strip.Points.Last().Clone());
                strip.Points.RemoveAt(strip.Points.Count - 1);
            }

            // A clone of the split point becomes the new segment's first point, so both segments
            // meet at the same position: P0,P1,P2 and P2',P3,P4.
            var bezierPt = strip.Points.Last().Clone();
            segment.Points.Insert(0, bezierPt);
            // Inserted right after the original, which lets InvExecute find it at animIndex + 1.
            // The strip's representations and the preview are rebuilt before the view refreshes.
            strip1.Segments.Insert(pointKey.animIndex + 1, segment);
            strip1.RebuildRepresentations();
            a.PreviewRenderer.jld();
            newMappingView.Refresh();
        }
        else
        {
            var mappingWindow = a.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
            LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;

            LedStrip strip2 = a.SelectedStrip;
            LedBezierCurve strip = strip2.Segments[pointKey.animIndex];
            LedBezierCurve segment = new LedBezierCurve();
            while (strip.Points.Count > pointKey.keyIndex + 1)
            {
                segment.Points.Insert(0, strip.Points.Last().Clone());
                strip.Points.RemoveAt(strip.Points.Count - 1);
            }

            var bezierPt = strip.Points.Last().Clone();
            segment.Points.Insert(0, bezierPt);
            strip2.Segments.Insert(pointKey.animIndex + 1, segment);
            strip2.RebuildRepresentations();
            a.PreviewRenderer.jld();
            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// Reverses Execute by appending clones of all points of the following segment to the original.
    /// It then removes the point at keyIndex and deletes the following segment. It assumes
    /// Execute's layout is still in place at animIndex and animIndex + 1.
    /// </summary>
    public override void InvExecute(MainViewModel a)
    {
        LSS.GUI.NewDesign.Mapping.MappingView newMappingView = null;

        var newShellWindow = a.NewShellWindow;
        if (newShellWindow != null)
        {
            newMappingView = newShellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        }

        if (newMappingView != null)
        {
            LedStrip strip1 = a.SelectedStrip;

            LedBezierCurve strip = strip1.Segments[pointKey.animIndex];
            LedBezierCurve segment = strip1.Segments[pointKey.animIndex + 1];
            for (int index = 0; index < segment.Points.Count; ++index)
            {
                strip.Points.Add(segment.Points[index].Clone());
            }

            // After the append, index keyIndex holds the original split point, and the clone from
            // the second segment's start now follows it. Removing it leaves a single copy:
            // P0,P1,P2,P2',P3,P4 becomes P0,P1,P2',P3,P4.
            strip.Points.RemoveAt(pointKey.keyIndex);

            strip1.Segments.RemoveAt(pointKey.animIndex + 1);
            strip1.RebuildRepresentations();
            a.PreviewRenderer.jld();
            newMappingView.Refresh();
        }
        else
        {
            var mappingWindow = a.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
            LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;

            LedStrip activeTimelineUc = a.SelectedStrip;

            LedBezierCurve strip = activeTimelineUc.Segments[pointKey.animIndex];
            LedBezierCurve segment = activeTimelineUc.Segments[pointKey.animIndex + 1];
            for (int pointIndex = 0; pointIndex < segment.Points.Count; ++pointIndex)
            {
                strip.Points.Add(segment.Points[pointIndex].Clone());
            }

            strip.Points.RemoveAt(pointKey.keyIndex);

            activeTimelineUc.Segments.RemoveAt(pointKey.animIndex + 1);
            activeTimelineUc.RebuildRepresentations();
            a.PreviewRenderer.jld();
            stripEditor.Redraw();
        }
    }
}

/// <summary>
/// Abstract base for a set of control commands, with XML persistence, cloning and clearing left to
/// derived classes. It also provides the Dispose pattern and default lookup methods that find
/// nothing.
/// </summary>
public abstract class CommandBase : ReactiveObject, IDisposable
{
    private bool disposed;

    public abstract string TypeName { get; }

    public abstract void SaveToXml(XmlSaveFile xmlSaveFile_0, XmlElement xmlElement_0);

    public abstract void LoadFromXml(XmlLoadFile xmlLoadFile_0, XmlNode xmlNode_0);

    public abstract CommandBase Clone();

    public abstract void CopyFrom(CommandBase p0);

    public abstract void Clear2();

    /// <summary>
    /// Each instance builds its own list of prototype control commands with default arguments.
    /// SupportedCommands exposes that list read-only.
    /// </summary>
    private Avalonia.Collections.IAvaloniaReadOnlyList<CommandBase2> supportedCommands = new Avalonia.Collections.AvaloniaList<CommandBase2>()
    {
        new LSS.Commands.Controls.SceneControl(0, 0, false, true, true),
        new LSS.Commands.Controls.UnselectScene(),
        new LSS.Commands.Controls.SelectBank(0),
        new LSS.Commands.Controls.ShowOverlayScene(0, 0, false, new FadeTimingSettings(500L, 1000L, 500L)),
        new LSS.Commands.Controls.ShowControl(0, LSS.Commands.Controls.ShowControl.Type.Data, 0L, false, false),
        new LSS.Commands.Controls.ActivateDemo(0, true),
        new LSS.Commands.Controls.ExecuteProgram("", ""),
        new LSS.Commands.Controls.PlaySound(""),
        new LSS.Commands.Controls.StopSound()
    };

    public CommandBase()
    {
    }

    public Avalonia.Collections.IAvaloniaReadOnlyList<CommandBase2> SupportedCommands => supportedCommands;

    /// <summary>
    /// The disposed flag makes Clear2 run at most once. It runs only when a is true, meaning when
    /// called from Dispose.
    /// </summary>
    protected virtual void Dispose2(bool a)
    {
        if (disposed)
            return;

        if (a)
            Clear2();

        disposed = true;
    }

    /// <summary>
    /// Calls SuppressFinalize after the dispose work so the GC skips any finalizer for this object.
    /// </summary>
    public void Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Both ReadPayload overloads do nothing by default, leaving the caller's list unchanged.
    /// </summary>
    public virtual void ReadPayload(ref List<CommandEntry2> a, XmlPersistableObject b)
    {
    }

    public virtual void ReadPayload(ref List<CommandEntry2> a, byte[] b)
    {
    }

    /// <summary>
    /// The default returns null for every index, and IndexOfCommand returns -1 for every command,
    /// as for an empty set.
    /// </summary>
    public virtual CommandBase2 GetCommandAt(int a0)
    {
        return null;
    }

    public virtual int IndexOfCommand(CommandBase2 actionUndo0)
    {
        return -1;
    }

    // Names the ControlCommandSet callers use (joined from src/Datablock.Base.cs).
    public void SaveXml(XmlSaveFile fs, XmlElement xElem) => SaveToXml(fs, xElem);
    public void LoadXml(XmlLoadFile fs, XmlNode xNode) => LoadFromXml(fs, xNode);
    public void ClearAll() => Clear2();
    /// <summary>
    /// Passes the list by ref, so if a ReadPayload override replaces the list, the caller sees the
    /// new list.
    /// </summary>
    public void ReadCommands(ref List<RenderItem> blks, XmlPersistableObject state) => ReadPayload(ref blks, state);
    public void ReadCommands(ref List<RenderItem> blks, byte[] commandBuffer) => ReadPayload(ref blks, commandBuffer);
}

/// <summary>
/// Abstract plugin node that connects to devices and applies effects to LED strips. Cloning,
/// comparison, lifecycle, effect application and XML persistence are left to derived classes.
/// </summary>
public abstract class PluginNodeBase : ReactiveObject, FenbeRa.SystemUtils.Plugins.IPlugin
{
    private readonly string typeName;

    private readonly string displayName;

    private readonly bool isConnected;

    private readonly bool isEmpty;

    private NetworkDevice parent;

    public abstract void CopyFrom(PluginNodeBase p0);

    public abstract PluginNodeBase Clone();

    public abstract bool IsEqualTo(PluginNodeBase p0);

    public abstract void Initialize();

    public abstract void Disconnect();

    public abstract void ApplyEffect(
      RenderContext renderContext_0,
      IList<LedStrip> list_0,
      EthernetDevice ethernetDevice_0,
      bool addToPerspectiveCache);

    public abstract void Reset();

    public abstract void Clear();

    public abstract void Save(XmlSaveFile xmlSaveFile0, XmlElement xmlElement0);

    public abstract bool Load(XmlLoadFile xmlLoadFile0, XmlNode xmlNode0);

    /// <summary>
    /// The four descriptive properties are virtual and return their readonly backing fields, so
    /// derived classes can override them.
    /// </summary>
    public virtual string TypeName => this.typeName;

    public virtual string DisplayName => this.displayName;

    public virtual bool IsConnected => this.isConnected;

    public virtual bool IsEmpty => this.isEmpty;

    /// <summary>
    /// Plain read/write link to the owning NetworkDevice with no notification or validation.
    /// </summary>
    public virtual NetworkDevice Parent
    {
        get => parent;
        set => parent = value;
    }
}
