/*
 * Shows one layer of a multi-scene, fits the scene-name text into its parent grid, and lets the
 * user edit or remove that layer. The Layer property, edits and removals run under the LockManager
 * write lock. Scenes saved in the strip or video editor dialog are passed on to the parent
 * window's OnSceneChanged. The text width is recalculated when the control is attached to the
 * visual tree and on every size change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.StripScenes;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;
using System;
using MultiScene = LSS.Data.Scenes.MultiScenes.MultiScene;

namespace LSS.GUI.MultiScenes
{
    public partial class MultiSceneLayerUC : ChildWidget
    {
        private SceneLayer layer;

        public SceneLayer Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        /// <summary>
        /// Registered under the name "MultiSceneLayer" with two-way binding by default. Values set
        /// through the property system take the write lock, but assigning the plain Layer setter
        /// does not.
        /// </summary>
        public static readonly DirectProperty<MultiSceneLayerUC, SceneLayer> LayerProperty =
            AvaloniaProperty.RegisterDirect<MultiSceneLayerUC, SceneLayer>(
                "MultiSceneLayer",
                o => o.Layer,
                (o, v) => { using (LockManager.Instance.WriteLock()) o.Layer = v; },
                unsetValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        public MultiSceneLayerUC()
        {
            InitializeComponent();
            // UpdateTextWidth returns early while ParentGrid is null, so it is run again once the
            // control is in the visual tree.
            this.AttachedToVisualTree += (a, b) => UpdateTextWidth();
            UpdateControls();
        }

        public MultiSceneWindow MultiSceneWindow
        {
            get { return ParentWindow as MultiSceneWindow; }
        }

        public override void UpdateControls()
        {
        }

        private double GetTextWidth(string text, double fontSize, string fontFamily)
        {
            var typeface = new Avalonia.Media.Typeface(fontFamily);
            var formattedText = new Avalonia.Media.FormattedText(
                textToFormat: text ?? string.Empty,
                culture: System.Globalization.CultureInfo.CurrentUICulture,
                flowDirection: Avalonia.Media.FlowDirection.LeftToRight,
                typeface: typeface,
                emSize: fontSize,
                foreground: Avalonia.Media.Brushes.Transparent
            );

            // Trailing spaces count toward the width, and null text is measured as an empty
            // string.
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        private void UpdateTextWidth()
        {
            if (sceneNameTextBlock?.Text == null || ParentGrid == null)
                return;

            var textWidth = GetTextWidth(sceneNameTextBlock.Text, sceneNameTextBlock.FontSize, sceneNameTextBlock.FontFamily.Name);
            // Ten units of padding are added to the measured text width.
            textWidth += 10;


            // 156 units of the grid width are reserved. For example, text measuring 120 becomes
            // 130, and a grid 250 wide leaves 94, so the block is set to 94 and the text is
            // clipped.
            var gridWidth = ParentGrid.Bounds.Width - 156; // Ajusta el valor si es necesario.

            // When the grid is narrower than 156, the previous width is kept.
            if (gridWidth < 0)
            {
                return;
            }

            // Si el ancho del texto es mayor al disponible, limita al espacio disponible con (...)
            sceneNameTextBlockOfParent.Width = Math.Min(textWidth, gridWidth);
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateTextWidth();
        }

        private void editButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Only LedStripScene and VideoScene layers open an editor; any other scene type
                // does nothing.
                if (Layer.Scene is LedStripScene)
                {
                    LedStripScene scene = Layer.Scene as LedStripScene;
                    StripSceneWindow window = new StripSceneWindow(scene);
                    window.OpenDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow, true);
                    // Saved edits reach SceneWindow_Saved only through this subscription.
                    window.SceneSaved += SceneWindow_Saved;
                }
                else if (Layer.Scene is VideoScene)
                {
                    VideoScene scene = Layer.Scene as VideoScene;
                    VideoSceneWindow window = new VideoSceneWindow(scene);
                    window.OpenDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow, true);
                    window.SceneSaved += SceneWindow_Saved;
                }
            }

        }

        private void SceneWindow_Saved(SceneAddress sceneAddress, SceneItem origScene, SceneItem newScene)
        {
            using (LockManager.Instance.WriteLock())
            {
                ParentWindow.OnSceneChanged(sceneAddress, origScene, newScene);
            }
        }

        private void removeButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                MultiScene multiScene = MultiSceneWindow.MultiSceneWindowModel.MultiScene;
                // The index is looked up before the command runs, while the layer is still in the
                // multi-scene.
                int layerIndex = multiScene.LayerIndexOf(Layer);
                // The composite first clears the selection with -1, then removes the layer at that
                // index. It is labelled "Remove" plus the scene name.
                WindowContext.ExecuteCommand(
                        new CompositeCommand(new SelectLayerAction(-1),
                                             new RemoveMultiSceneLayerAction(layerIndex),
                                             true, "Remove " + Layer.Scene.Name),
                        explicitRemember: true);
            }

        }


    }
}
