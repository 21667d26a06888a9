/*
 * Combines several child scenes into one scene that are played together as stacked layers. Each
 * layer is a SceneItemViewModel wrapping a child Scene; duration, readiness, render tasks,
 * resources and persistence are all derived from the layer list in order. UpdateScenePreview runs
 * the same render pipeline twice, once into a full-size preview bitmap and once into a square
 * thumbnail. Layer changes raise property notifications so bound views can re-read the layer
 * lists.
 */
using Avalonia;
using Avalonia.Collections;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using FenbeRa.SystemUtils.Plugins;
using System.Reflection;
using FenbeRa.SystemUtils;

namespace LSS.Data.Scenes.MultiScenes
{
    public class MultiScene: Scene, IXmlPersistable
    {
        /// <summary>
        /// Ordered layers; index 0 is the first layer added, and ReversedLayers puts the last one
        /// first.
        /// </summary>
        private AvaloniaList<SceneItemViewModel> layers = new AvaloniaList<SceneItemViewModel>();

        public MultiScene()
        {
            // The reversed and visible lists are built on demand, so they need a notification
            // whenever this collection changes.
            layers.CollectionChanged += Layers_CollectionChanged;
        }

        public override string TypeName => nameof(MultiScene);

        public override bool PreviewShowStrips => false;

        /// <summary>
        /// The longest child scene's duration, e.g. layers of 3000 and 5000 give 5000; with no
        /// layers it is 0. The setter ignores assignments because the value is always derived.
        /// </summary>
        public override long Duration
        {
            get
            {
                SceneItemViewModel? layer2 = null;
                long duration = 0;
                foreach (var layer in layers)
                {
                    layer2 = layer;

                    long d = layer2?.Scene.Duration ?? 0;

                    if (d > duration)
                        duration = d;
                }
                
                return duration;
            }
            set
            {
            }
        }

        /// <summary>
        /// True only when every layer's scene is ready; an empty scene counts as ready.
        /// </summary>
        public override bool IsReadyToRendering
        {
            get
            {
                SceneItemViewModel? layer2 = null;
                foreach (var layer in layers)
                {
                    layer2 = layer;
                    if (!layer2.Scene.IsReadyToRendering)
                        return false;
                }

                return true;
            }
        }

        public bool IsEmpty => this.layers.Count == 0;

        public IAvaloniaReadOnlyList<SceneItemViewModel> Layers => this.layers;

        /// <summary>
        /// A new snapshot list on every read, so later layer changes are not reflected in lists
        /// already handed out.
        /// </summary>
        internal IAvaloniaReadOnlyList<SceneItemViewModel> ReversedLayers => new AvaloniaList<SceneItemViewModel>(layers.Reverse());

        public IAvaloniaReadOnlyList<SceneItemViewModel> VisibleLayers => ApplicationHost.GetInstance().Context.PrioritizeTopLayers ? ReversedLayers : Layers;

        /// <summary>
        /// Compares only this scene's own type; the child layers' types are not examined.
        /// </summary>
        public override bool ContainsSceneType(Type type) => this.GetType() == type;

        /// <summary>
        /// Throws away both cached bitmaps and redraws them from the current layers, application
        /// settings and strip mask.
        /// </summary>
        public override void UpdateScenePreview(bool updateGUI)
        {
            if (this.scenePreview != null)
            {
                this.scenePreview.Dispose();
                this.scenePreview = null;
            }
            if (this.smallScenePreview != null)
            {
                this.smallScenePreview.Dispose();
                this.smallScenePreview = null;
            }
            
            ViewPreviewSettings viewModel = ApplicationHost.GetInstance().Context.WEViews;

            int width = ApplicationHost.GetInstance().Context.WESettings.SceneWidth;
            int height = ApplicationHost.GetInstance().Context.WESettings.SceneWidth;

            this.scenePreview = new SKBitmap(width, height, false);
            using (SKCanvas skCanvas = new SKCanvas(this.scenePreview))
            {
                skCanvas.Clear(SKColors.Black);

                LedStripCollection sm = ApplicationHost.GetInstance().Context.WEStrips;
                // Starts at full level and layer order 255 across all strips, looping over the
                // whole combined duration.
                ClipState rcontext = new ClipState() { fadeLevel = 0, layerOrder = 255, mask = sm, loopEndMs = Duration, blendMode = ClipState.BlendMode.Perspective };
                List<RuleBase> tasks = new List<RuleBase>();

                PrepareForRender(ref tasks, rcontext);

                RenderContext rt = new RenderContext();

                // Each task fills its own RenderContext, and the non-null ones are merged into rt
                // in task order.
                foreach (var task in tasks)
                {
                    RenderContext rg = new RenderContext();
                    List<ThumbnailPair> events = null;
                    task.Process(ref rg, ref events);

                    if (rg != null)
                    {
                        rt.Add(rg);
                    }
                }

                Rect perspectiveRect = GetPerspectiveFov(rcontext.fadeLevel, width, height);
                if (viewModel.ScenePreviewImage != null)
                {
                    // Converts the 0 to 100 background intensity into a byte, e.g. 40 gives 40 *
                    // 255 / 100 = 102.
                    DrawPreviewWindow(viewModel.ScenePreviewImage, skCanvas, perspectiveRect, width, height, (byte)(viewModel.BackgroundIntensityInt * 255f / 100f));
                }
                // Stretches and shifts the render area by the perspective rectangle; with width
                // 800, X 0.1 and Width 0.8 the area starts at -100 and is 1000 wide.
                ApplicationHost.GetInstance().Context.PreviewRenderer.Render(rt, skCanvas, new Rect(-width * perspectiveRect.X / perspectiveRect.Width,
                        -height * perspectiveRect.Y / perspectiveRect.Height, width / perspectiveRect.Width, height / perspectiveRect.Height), 1.35f);
            }

            

            int trackH = ApplicationHost.GetInstance().Context.WESettings.TrackHeight;
            // The thumbnail is a square whose side is the track height.
            this.smallScenePreview = new SKBitmap(trackH, trackH, false);
            using (SKCanvas skCanvas = new SKCanvas(this.smallScenePreview))
            {
                // Unlike the full preview, the thumbnail has a transparent background and a fixed
                // background intensity of 160.
                skCanvas.Clear(SKColors.Transparent);

                MainViewModel context = ApplicationHost.GetInstance().Context;

                LedStripCollection stripsManager = context.WEStrips;

                ClipState rcontext = new ClipState() { fadeLevel = 0, layerOrder = 255, mask = stripsManager, loopEndMs = Duration, blendMode = ClipState.BlendMode.Perspective };
                List<RuleBase> tasks = new List<RuleBase>();

                PrepareForRender(ref tasks, rcontext);

                RenderContext rt = new RenderContext();

                foreach (var task in tasks)
                {
                    RenderContext rg = new RenderContext();
                    List<ThumbnailPair> events = null;
                    task.Process(ref rg, ref events);

                    if (rg != null)
                    {
                        rt.Add(rg);
                    }
                }

                Rect perspectiveRect = GetPerspectiveFov(rcontext.fadeLevel, width, height);
                if (viewModel.ScenePreviewImage != null)
                {
                    DrawPreviewWindow(viewModel.ScenePreviewImage, skCanvas, perspectiveRect, trackH, trackH, 160);
                }

                 ApplicationHost.GetInstance().Context.PreviewRenderer.Render(rt, skCanvas, new Rect(-trackH * perspectiveRect.X / perspectiveRect.Width,
                        -trackH * perspectiveRect.Y / perspectiveRect.Height, trackH / perspectiveRect.Width, trackH / perspectiveRect.Height), 1.35f);

                
            }

            // Runs only after both bitmaps have been rebuilt.
            RenderPreviewImage();

            // The GUI is told to re-read the images only when the caller asks for it.
            if (updateGUI)
            {
                this.RaisePropertyChanged("PreviewImage");
                this.RaisePropertyChanged("PreviewImageSource");
                this.RaisePropertyChanged("SmallPreviewImage");
            }
        }
        /// <summary>
        /// Each layer appends its own tasks to the shared list in layer order, all using the same
        /// ClipState. The read lock and the ToList snapshot keep the loop from iterating the live
        /// collection while it changes.
        /// </summary>
        public override void PrepareForRender(ref List<RuleBase> refRenderTasks, ClipState rc)
        {
            using (LockManager.Instance.ReadLock())
            {
                foreach (var layer in this.layers.ToList())
                    layer.Scene.PrepareForRender(ref refRenderTasks, rc);
            }

        }

        /// <summary>
        /// Sets the back-reference so the layer knows which scene owns it.
        /// </summary>
        public void AddLayer(SceneItemViewModel layer)
        {
            this.layers.Add(layer);
            layer.ParentMultiScene = this;

            this.RaisePropertyChanged("Layers");
            this.RaisePropertyChanged("IsEmpty");
        }

        /// <summary>
        /// Inserting shifts the positions of the later layers, so every layer re-announces its
        /// order.
        /// </summary>
        public void InsertLayer(int index, SceneItemViewModel layer)
        {
            this.layers.Insert(index, layer);
            layer.ParentMultiScene = this;

            this.RaisePropertyChanged("Layers");
            this.RaisePropertyChanged("IsEmpty");

            NotifyLayersOrderChanged();
        }

        /// <summary>
        /// Clears the back-reference and renumbers the remaining layers.
        /// </summary>
        public void RemoveLayer(SceneItemViewModel layer)
        {
            this.layers.Remove(layer);
            layer.ParentMultiScene = null;

            this.RaisePropertyChanged("Layers");
            this.RaisePropertyChanged("IsEmpty");

            NotifyLayersOrderChanged();
        }

        public bool ContainsLayer(SceneItemViewModel layer) => this.layers.Contains(layer);

        public int LayerIndexOf(SceneItemViewModel layer) => this.layers.IndexOf(layer);

        /// <summary>
        /// Each layer's scene is written as a "Scene" plugin element in list order, and LoadProps
        /// reads them back in that order.
        /// </summary>
        protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var layer in this.layers)
            {
                PluginUtils.SavePlugin("Scene", layer.Scene, saveFile, parent);
            }
        }

        /// <summary>
        /// Nodes that cannot be loaded as a Scene plugin are skipped, and loaded layers are
        /// appended after any existing ones. The method returns true even if no node loads.
        /// </summary>
        protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (!PluginUtils.TryToLoadPlugin("Scene", loadFile, node, typeof(Scene),
                    Assembly.GetExecutingAssembly(), out IPlugin deserializedPlugin))
                    continue;

                var scene = (Scene)deserializedPlugin;
                var layer = new SceneItemViewModel(scene);

                layers.Add(layer);
                layer.ParentMultiScene = this;
            }
            return true;
        }

        /// <summary>
        /// Concatenates the children's resource lists in layer order; duplicates are kept.
        /// </summary>
        public override List<string> GetResources()
        {
            var ret = new List<string>();
            lock (this)
            {
                    foreach (var layer in this.layers)
                    {
                            ret.AddRange(layer.Scene.GetResources());
                    }
                }
            return ret;
        }

        /// <summary>
        /// Always the full unit rectangle (0, 0, 1, 1), whatever the time.
        /// </summary>
        public override Rect GetBoundsAtTime(double relTime)
        {
            double outX = 0;
            double outY = 0;
            double outW = 1 - outX;
            double outH = 1 - outY;

            return new Rect(outX, outY, outW, outH);
        }

        /// <summary>
        /// Deep copy: each child scene is cloned and wrapped in a new view model whose parent is
        /// the copy.
        /// </summary>
        protected override Scene CreateCopy()
        {
            MultiScene scene = new MultiScene();

            foreach (var layer in this.layers)
            {
                var layerCopy = new SceneItemViewModel(layer.Scene.Clone());
                scene.layers.Add(layerCopy);
                layerCopy.ParentMultiScene = scene;
            }

            return scene;
        }

        /// <summary>
        /// A source that is not a MultiScene leaves this scene unchanged; otherwise the current
        /// layers are replaced by clones of the source's layers.
        /// </summary>
        protected override void CopyMembers(Scene scene)
        {
            if (!(scene is MultiScene copy))
                return;

            this.layers.Clear();
            foreach (var layer in copy.layers)
            {
                var layerCopy= new SceneItemViewModel(layer.Scene.Clone());
                this.layers.Add(layerCopy);
                layerCopy.ParentMultiScene = this;

            }
        }

        /// <summary>
        /// Child plugin data is cleared before the list is emptied, while the layers can still be
        /// reached.
        /// </summary>
        protected override void ClearInnerData()
        {
            foreach (var layer in this.layers)
            {
                layer.Scene.ClearPluginData();
            }

            this.layers.Clear();
        }

        /// <summary>
        /// XOR of the layer view models' hash codes, so the layer order does not change the result;
        /// with no layers it is 0.
        /// </summary>
        public override long GetUploadCRC()
        {
            long ret = 0;
            foreach (var layer in this.layers)
            {
                ret ^= layer.GetHashCode();
            }
            return ret;
        }

        /// <summary>
        /// Lets each layer's bound views refresh its position and the title derived from it.
        /// </summary>
        private void NotifyLayersOrderChanged()
        {
            foreach (var layer in this.layers)
            {
                layer.RaisePropertyChanged("Order");
                layer.RaisePropertyChanged("OrderTitle");
            }
        }

        private void Layers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("ReversedLayers");
            this.RaisePropertyChanged("VisibleLayers");       
        }
    }
}
