/*
 * Defines a scene that plays a sequence of colour-fade steps over a chosen set of LED strips. A
 * new instance starts with two one-second steps: white to black, then black to white. Its duration
 * is the sum of all step durations. At render time it snapshots every strip layout of the render
 * source and passes them, with the steps and the render progress, to a ColorSequenceRenderer.
 * Saving and loading share one convention: an empty strip list stands for all strips, so the full
 * set is never written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using FenbeRa.FileUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

public sealed class PlaybackScene : SceneItem, IXmlPersistable
{
    #region Properties
    public override string TypeName { get { return "PixelScene"; } }

    public override bool IsReadyToRendering { get { return true; } }
    #endregion //Properties

    public PlaybackScene()
    {
        // Each default step lasts 1000 and fades out over 0.1 of it. Assigning Steps replaces both
        // of them.
        ColorFadeSettings firstStep = new ColorFadeSettings();
        firstStep.SetColors(new List<ColorRGBW>() { new ColorRGBW(255, 255, 255), new ColorRGBW(0, 0, 0) });
        firstStep.SetDuration(1000);
        firstStep.SetFadeoutPerc(0.1f);

        ColorFadeSettings secondStep = new ColorFadeSettings();
        secondStep.SetColors(new List<ColorRGBW>() { new ColorRGBW(0, 0, 0), new ColorRGBW(255, 255, 255) });
        secondStep.SetDuration(1000);
        secondStep.SetFadeoutPerc(0.1f);

        steps = new List<ColorFadeSettings>() { firstStep, secondStep };
    }

    #region Public
    public override long Duration
    {
        // The duration is computed on every read, so the setter ignores its value. With the two
        // default steps this gives 1000 + 1000 = 2000.
        get { return Steps.Sum(step => step.GetDuration()); }
        set { }
    }

    public List<int> UsedStrips { get { return usedStrips; } set { usedStrips = value; } }

    public List<ColorFadeSettings> Steps { get { return steps; } set { steps = value; } }

    public int SelectedStep { get { return selectedStep; } set { selectedStep = value; } }
    #endregion //Public

    #region TheScene Overrides
    public override bool ContainsSceneType(Type sceneType)
    {
        return (GetType() == sceneType);
    }

    public override void PrepareForRender(ref List<ExtensionBase> items, RenderState2 renderContext)
    {
        // Each layout is cloned so the renderer works on its own copies. Dictionary.Add throws if
        // two strips of the source share an Id.
        Dictionary<int, StripLayout> localStrips = new Dictionary<int, StripLayout>();

        foreach (var stripsContext in renderContext.Source.LEDStrips)
        {
            localStrips.Add(stripsContext.Id, stripsContext.LEDRepresentation.Clone());
        }

        // The step list is handed over by reference, together with the selected step index and the
        // progress and pixel range of this render pass.
        ColorSequenceRenderer newItem = new ColorSequenceRenderer(localStrips, usedStrips, steps, SelectedStep,
            renderContext.Progress, renderContext.FirstPixel, renderContext.LastPixel);

        items.Add(newItem);
    }
    #endregion //TheScene Overrides

    #region TheNode Stuff
    private int selectedStep = -1;

    private List<int> usedStrips = new List<int>();

    private List<ColorFadeSettings> steps = new List<ColorFadeSettings>();

    protected override void CopyMembers(SceneItem o)
    {
        // A source of any other SceneItem type leaves this instance unchanged. Each step is
        // duplicated, so the copy can be edited without touching the source.
        if (o is PlaybackScene)
        {
            PlaybackScene src = (PlaybackScene)o;

            UsedStrips = new List<int>();
            foreach (int stripId in src.UsedStrips)
            {
                UsedStrips.Add(stripId);
            }

            steps = new List<ColorFadeSettings>();
            foreach (var step in src.steps)
            {
                steps.Add(step.Duplicate());
            }
        }
    }

    protected override SceneItem CreateCopy()
    {
        // The two steps created by the constructor are discarded here, because CopyMembers assigns
        // a new step list.
        var copy = new PlaybackScene();

        copy.CopyMembers(this);

        return copy;
    }

    protected override void SaveProps(XmlSaveFile saveFile, System.Xml.XmlElement propsNode)
    {
        string stringUsed = "";
        StripCollection allStrips = ApplicationController.GetInstance().Context.WEStrips;

        // Strip ids are written only when they form a proper subset, each in its own UsedStrips
        // element. For example, with 4 strips the ids {1, 3} give two elements, while all 4 ids
        // give none and load back as an empty list.
        if (usedStrips.Count < allStrips.LEDStrips.Count)
        {
            foreach (int stripId in usedStrips)
            {
                XmlUtils.AppendElement(saveFile.XmlDoc, propsNode, "UsedStrips", stringUsed + stripId);
            }
        }

        foreach (ColorFadeSettings step in steps)
        {
            System.Xml.XmlElement stepNode = saveFile.XmlDoc.CreateElement("Step");

            step.SaveXml(saveFile, stepNode);

            propsNode.AppendChild(stepNode);
        }
    }

    protected override bool LoadProps(XmlLoadFile loadFile, System.Xml.XmlNode propsNode)
    {
        // Clearing first drops the constructor's default steps, so only the steps found in the XML
        // remain.
        steps.Clear();
        usedStrips.Clear();
        foreach (System.Xml.XmlNode node in propsNode.ChildNodes)
        {
            if (node.Name == "UsedStrips")
            {
                int Id = 0;
                // An id that fails to parse or falls outside 0..int.MaxValue is skipped.
                if (XmlUtils.TryToLoadInt(node, "UsedStrips", 0, int.MaxValue, ref Id))
                {
                    usedStrips.Add(Id);
                }
                continue;
            }

            if (node.Name == "Step")
            {
                ColorFadeSettings step = new ColorFadeSettings();
                // A step whose LoadXml returns false is dropped.
                if (step.LoadXml(loadFile, node))
                {
                    steps.Add(step);
                }
                continue;
            }
        }

        StripCollection allStrips = ApplicationController.GetInstance().Context.WEStrips;
        // A list naming as many ids as there are strips is reduced to empty, which matches the
        // all-strips form that SaveProps writes.
        if (allStrips.LEDStrips.Count == usedStrips.Count)
        {
            usedStrips.Clear();
        }

        return XmlLoadObject.Load(this, loadFile, propsNode);
    }
    #endregion //TheNode Stuff
}
