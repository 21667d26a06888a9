/*
 * Places a scene from the workspace on a timeline as an effect. Only a key to the scene is stored:
 * the Scene property passes it to the workspace's jil every time it is read, and takes a new key
 * from jim when another scene is assigned. ResetState builds an alpha graph and a phase graph and
 * registers them with the base class. When the clip is prepared, CollectItems uses them to set the
 * clip state's layer byte and phase, then hands the state to the scene's own PrepareForRender. The
 * key and both graphs are written to XML and read back by element name.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using LSS;
using LSS.Data.Timelines;
using FenbeRa.Xml;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SceneEffect : EffectBase
{
    public SceneEffect()
    {
        ResetState();
    }

    /// <summary>
    /// The graphs are built before the scene is attached, so an effect made this way starts with
    /// the same default graphs as one made empty.
    /// </summary>
    public SceneEffect(Scene scene)
    {
        ResetState();
        Scene = scene;
    }

    public override string TypeName => "SceneEffect";

    public override string Name
    {
        get
        {
            Scene scene = Scene;
            // Falls back to the fixed text when jil gives no scene for the stored key.
            return scene is null ? "Scene effect" : scene.Name;
        }
    }

    public override Scene Scene
    {
        get
        {
            Workspace2 workspace = ApplicationHost.GetInstance().Context.Workspace;
            return workspace.jil(sceneKey);
        }

        // Assigning null only resets the key. Otherwise the key is replaced through jim, unless
        // the current key already resolves to the very same object. The cast makes that a
        // reference comparison rather than any Scene equality.
        set
        {
            Scene scene = value;
            if (scene is null)
            {
                sceneKey.Reset();
                return;
            }

            Workspace2 workspace = ApplicationHost.GetInstance().Context.Workspace;
            Scene scene2 = workspace.jil(sceneKey);
            if ((object)scene == scene2)
            {
                return;
            }

            sceneKey = workspace.jim(scene);
        }
    }

    /// <summary>
    /// Reads and writes the raw key without going through the workspace, unlike Scene; LoadXml and
    /// CopyFrom set the scene this way.
    /// </summary>
    public SceneKey SceneAddress
    {
        get => sceneKey;
        set => sceneKey = value;
    }

    public TimeGraph AlphaGraph => alphaGraph;

    public TimeGraph PhaseGraph => phaseGraph;

    public override Point Pos => new Point(posX, posY);

    public override void OnReset()
    {
        ClearGraphs();
    }

    /// <summary>
    /// The base state is reset first, then both graphs are created anew and registered through
    /// AddGraph. The phase graph starts with Type Original, which makes CollectItems take the phase
    /// from the event's timing rather than from the graph.
    /// </summary>
    protected override void ResetState()
    {
        base.ResetState();
        sceneKey.Reset();
        alphaGraph = new TimeGraph("Alpha", "Alpha", this, new Point(0.0, 0.0), new Point(0.0, 1.0),
            new Point(1.0, 1.0), new Point(1.0, 0.0), false, 0.0, 1.0, 0.01, 100.0, true);
        phaseGraph = new TimeGraph("Phase", "Phase", this, new Point(0.0, 0.0), new Point(1.0, 1.0),
            true, -1000000.0, 1000000.0, 0.01, 100.0, true)
        {
            Type = TimeGraphOutsideType.Original
        };
        AddGraph(alphaGraph);
        AddGraph(phaseGraph);
        CurrentGraph = alphaGraph;
    }

    /// <summary>
    /// This nulls phaseGraph, so IsAnimated is false until ResetState runs again.
    /// </summary>
    protected override void ClearGraphs()
    {
        Scene = null;
        sceneKey.Reset();
        phaseGraph = null;
        base.ClearGraphs();
    }

    /// <summary>
    /// The Alpha graph made here is built from a single point, unlike the four-point one ResetState
    /// installs, while Phase is built as in ResetState. Any other name gives null.
    /// </summary>
    public override TimeGraphEffect CreateGraph(string name)
    {
        if (name == "Alpha")
        {
            return new TimeGraph("Alpha", "Alpha", this, new Point(0.5, 1.0), false, 0.0, 1.0,
                0.01, 100.0, true);
        }

        if (name == "Phase")
        {
            return new TimeGraph("Phase", "Phase", this, new Point(0.0, 0.0), new Point(1.0, 1.0),
                true, -1000000.0, 1000000.0, 0.01, 100.0, true)
            {
                Type = TimeGraphOutsideType.Original
            };
        }

        return null;
    }

    /// <summary>
    /// Drops the scene key and the phase graph after the base releases its own resources; like
    /// ClearGraphs, this leaves IsAnimated false.
    /// </summary>
    public override void ReleaseResources()
    {
        base.ReleaseResources();
        Scene = null;
        phaseGraph = null;
    }

    /// <summary>
    /// Copies the key, not the scene, so both effects resolve to the same workspace scene. The cast
    /// throws if effect is not a SceneEffect; graph state is left to base.CopyFrom.
    /// </summary>
    public override void CopyFrom(EffectBase effect)
    {
        base.CopyFrom(effect);
        SceneEffect sceneEffect = (SceneEffect)effect;
        posX = sceneEffect.posX;
        posY = sceneEffect.posY;
        sceneKey = sceneEffect.SceneAddress;
    }

    /// <summary>
    /// The new instance already has default graphs from its constructor before CopyFrom overwrites
    /// its state.
    /// </summary>
    public override EffectBase Clone()
    {
        SceneEffect clone = new SceneEffect();
        clone.CopyFrom(this);
        return clone;
    }

    /// <summary>
    /// True exactly while a phase graph is held: ResetState sets it, and ClearGraphs and
    /// ReleaseResources remove it.
    /// </summary>
    public override bool IsAnimated()
    {
        return phaseGraph is not null;
    }

    /// <summary>
    /// Does nothing when the key resolves to no scene or the scene's Duration is 0.
    /// </summary>
    public override void CollectItems(ref List<RuleBase> allocationTable, ClipState clipState)
    {
        Scene scene = Scene;
        if (scene is null || scene.Duration == 0L)
        {
            return;
        }

        // isEnabled is saved here and written back after the scene has prepared, so the caller's
        // clip state keeps the value it came in with.
        bool isEnabled = clipState.isEnabled;
        // The alpha graph's __n3edaed5d3d0783891a8645a7 is applied to the incoming fadeLevel
        // before fadeLevel is overwritten below. The result times 255 is truncated into a byte, so
        // 0.5 gives 127 and 1.0 gives 255.
        double num = alphaGraph.__n3edaed5d3d0783891a8645a7(clipState.fadeLevel);
        clipState.layerOrder = (byte)(num * 255.0);
        clipState.loopEndMs = scene.Duration;
        // With Type Original, the phase is the clip's in point measured from the parent event's
        // start, as a fraction of the scene's length. For example, in point 1500 ms, event at 500
        // ms and scene 4000 ms give (1500 - 500) / 4000 = 0.25. A negative Duration gives 0.
        if (phaseGraph.Type == TimeGraphOutsideType.Original)
        {
            clipState.fadeLevel = (0 < scene.Duration)
                ? ((double)(clipState.inPointMs - ParentEvent.Time) / scene.Duration)
                : 0;
        }
        else
        {
            // Otherwise the phase graph's __n3edaed5d3d0783891a8645a7 maps the incoming fadeLevel
            // instead.
            clipState.fadeLevel = phaseGraph.__n3edaed5d3d0783891a8645a7(clipState.fadeLevel);
        }

        scene.PrepareForRender(ref allocationTable, clipState);
        clipState.isEnabled = isEnabled;
    }

    /// <summary>
    /// Elements are written as SceneAddress, Phase, Alpha, SelectedGraph. LoadXml matches them by
    /// name, so their order does not matter on load.
    /// </summary>
    // The timeline event saves and loads its effect through Effect's Save and Load.
    public override void Save(XmlSaveFile xsf, System.Xml.XmlElement retNode) => SaveXml(xsf, retNode);
    public override bool Load(XmlLoadFile xlf, System.Xml.XmlNode elementNode) => LoadXml(xlf, elementNode);

    public void SaveXml(XmlSaveFile xsf, System.Xml.XmlElement retNode)
    {
        System.Xml.XmlElement xmlElement = xsf.XmlDoc.CreateElement("SceneAddress");
        SceneAddress.Save(xsf, xmlElement);
        retNode.AppendChild(xmlElement);
        System.Xml.XmlElement node = xsf.XmlDoc.CreateElement("Phase");
        phaseGraph.SaveXml(xsf, node);
        retNode.AppendChild(node);
        System.Xml.XmlElement node2 = xsf.XmlDoc.CreateElement("Alpha");
        alphaGraph.SaveXml(xsf, node2);
        retNode.AppendChild(node2);
        XmlUtils.AppendElement(xsf.XmlDoc, retNode, "SelectedGraph", SelectedGraphIndex.ToString());
    }

    /// <summary>
    /// Counts the recognised elements that load successfully and returns true when at least one
    /// did, so a node holding only SelectedGraph still succeeds. Unknown elements are ignored, and
    /// a node with no recognised element gives false.
    /// </summary>
    public bool LoadXml(XmlLoadFile xlf, System.Xml.XmlNode elementNode)
    {
        int num = 0;
        // The key is parsed into a fresh SceneKey and assigned only when that succeeds, so a bad
        // SceneAddress leaves the current key in place.
        SceneKey loadedKey = new SceneKey();
        foreach (System.Xml.XmlNode childNode in elementNode.ChildNodes)
        {
            if (childNode.Name == "SceneAddress")
            {
                if (loadedKey.Load(xlf, childNode))
                {
                    SceneAddress = loadedKey;
                    num++;
                }
            }
            else if (childNode.Name == "Phase")
            {
                // Both graphs load into the instances ResetState created, so these fields must be
                // set before LoadXml runs.
                if (phaseGraph.__nd496c0d3b0269c6eaca56868(xlf, childNode))
                {
                    num++;
                }
            }
            else if (childNode.Name == "Alpha")
            {
                if (alphaGraph.__nd496c0d3b0269c6eaca56868(xlf, childNode))
                {
                    num++;
                }
            }
            else if (childNode.Name == "SelectedGraph")
            {
                // SelectedGraphIndex changes only when TryToLoadInt reports success.
                int value = -1;
                if (XmlUtils.TryToLoadInt(childNode, "SelectedGraph", 0, int.MaxValue, ref value))
                {
                    SelectedGraphIndex = value;
                    num++;
                }
            }
        }

        return 1 <= num;
    }

    private TimeGraph phaseGraph;

    private TimeGraph alphaGraph;

    private double posX;

    private double posY;

    /// <summary>
    /// Starts as SceneKey.Unset; ResetState, ClearGraphs and assigning a null Scene call Reset on
    /// it.
    /// </summary>
    private SceneKey sceneKey = SceneKey.Unset;
}
