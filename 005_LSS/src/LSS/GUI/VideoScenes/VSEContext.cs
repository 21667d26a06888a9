/*
 * Keeps the video scene editor's drawing state: a fixed set of colors, the editor's bounds and
 * Width1px, and the active editing tool. The constructor creates one instance of every VSETool
 * subclass found in the executing assembly and activates VSETEdit; after that, SetTool switches
 * between those cached instances. UpdateBoundsAndScale must be called with the editor control to
 * refresh the bounds and Width1px, which otherwise keep their starting value of 1.
 */
using Avalonia;
using Avalonia.Controls;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Reflection;
using static FenbeRa.SystemUtils.LockManager;

namespace LSS.GUI.VideoScenes
{
    [ByteTag(1)]
    public class VSEContext
    {
        readonly SKColor BlankColorF = new SKColor(80, 80, 80);
        readonly SKColor PointColorF = new SKColor(238, 130, 238);
        readonly SKColor AnalogColorF = new SKColor(80, 160, 255);
        readonly SKColor AnalogSelColorF = new SKColor(187, 67, 196);
        readonly SKColor AnalogSelSegColorF = new SKColor(255, 0, 196);
        readonly SKColor DigitalColorF = new SKColor(135, 206, 235);
        readonly SKColor DigitalSelColorF = new SKColor(187, 67, 196);
        readonly SKColor DigitalSelSegColorF = new SKColor(247, 0, 124);
        readonly SKColor RectColorF = new SKColor(255, 255, 255);
        readonly SKColor SelRectColorF = new SKColor(192, 64, 64);
        readonly SKColor HighlightedRectColorF = new SKColor(255, 120, 120);
        readonly SKColor HighlightedLineColorF = new SKColor(255, 96, 96);

        float x, y;
        float width = 1f;
        float height = 1f;
        float width1px = 1f;

        VSETool tool;
        VSETool rememberTool;

        /// <summary>
        /// Holds one instance per tool type, created once, so any state a tool keeps survives
        /// switching away from it and back.
        /// </summary>
        Dictionary<Type, VSETool> tools = new Dictionary<Type, VSETool>();

        VideoSceneEditorUC editorWindow;

        public VSEContext(VideoSceneEditorUC editorWindow)
        {
            this.editorWindow = editorWindow;

            tool = null;
            rememberTool = null;

            var toolTypes = InheritedFinder.FindInheritedTypes(typeof(VSETool), Assembly.GetExecutingAssembly());

            foreach (var toolType in toolTypes)
            {
                // Activator.CreateInstance needs a parameterless constructor on every tool type
                // that is found.
                var theTool = Activator.CreateInstance(toolType) as VSETool;
                tools.Add(toolType, theTool);
            }

            SetTool(typeof(VSETEdit));
        }

        public float Width1px { get { return width1px; } }

        public void UpdateBoundsAndScale(VideoSceneEditorUC editorUC)
        {
            x = (float)editorUC.Bounds.X;
            y = (float)editorUC.Bounds.Y;

            this.width = (float)editorUC.Bounds.Width;
            this.height = (float)editorUC.Bounds.Height;

            width1px = (float)editorUC.InvProjSize(1);
        }

        public VideoSceneEditorUC EditorWindow { get { return editorWindow; } }


        public void SetTool(Type toolType)
        {
            var prevTool = tool;

            // A type that is not registered throws KeyNotFoundException here, before any tool
            // state changes.
            var newTool = tools[toolType];

            tool = newTool;

            // The tool receives both contexts before Copy and Activate run, so both calls can use
            // them.
            newTool.SetContexts(editorWindow.WindowContext, this);

            if (prevTool != null)
            {
                // State is copied while the previous tool is still active, and only then is that
                // tool deactivated. If the current type is set again, prevTool is newTool, so it
                // copies from itself, is deactivated, and is then activated again.
                newTool.Copy(prevTool);
                prevTool.Unactivate();
            }

            newTool.Activate();
        }

        public VSETool Tool { get { return tool; } }

        /// <summary>
        /// Fixed colors; AnalogSelColor and DigitalSelColor return the same value.
        /// </summary>
        public SKColor BlankColor { get { return BlankColorF; } }
        public SKColor PointColor { get { return PointColorF; } }
        public SKColor AnalogColor { get { return AnalogColorF; } }
        public SKColor AnalogSelColor { get { return AnalogSelColorF; } }
        public SKColor AnalogSelSegColor { get { return AnalogSelSegColorF; } }
        public SKColor DigitalColor { get { return DigitalColorF; } }
        public SKColor DigitalSelColor { get { return DigitalSelColorF; } }
        public SKColor DigitalSelSegColor { get { return DigitalSelSegColorF; } }
        public SKColor RectColor { get { return RectColorF; } }
        public SKColor SelRectColor { get { return SelRectColorF; } }
        public SKColor HighlightedRectColor { get { return HighlightedRectColorF; } }
        public SKColor HighlightedLineColor { get { return HighlightedLineColorF; } }
    }
}
