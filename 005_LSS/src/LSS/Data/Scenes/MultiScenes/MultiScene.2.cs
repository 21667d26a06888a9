/*
 * Combines several scenes into one scene item by stacking them as an ordered list of layers, each
 * wrapping a child scene. Duration, readiness, rendering, resources, persistence, copying and
 * clearing are all obtained by walking the layers and delegating to each child scene. The layer
 * list is private and changed through AddLayer, InsertLayer and RemoveLayer, which keep each
 * layer's ParentMultiScene back-reference in step with its membership. Collection changes raise
 * notifications for the derived ReversedLayers and VisibleLayers views. The preview is rendered by
 * merging the LED strip output of every child's render tasks onto SkiaSharp bitmaps.
 */
namespace LSS.Data.Scenes.MultiScenes;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml;

using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using Avalonia;
using ReactiveUI;
using Avalonia.Collections;

public class MultiScene : SceneItem, IXmlPersistable
{
	private AvaloniaList<SceneLayer> layers = new();
	public MultiScene()
	{
		((INotifyCollectionChanged)this.Layers).CollectionChanged += this.OnCollectionChanged;
	}
	public override string TypeName
	{
		get
		{
			return "MultiScene";
		}
	}
	public override bool PreviewShowStrips
	{
		get
		{
			return false;
		}
	}
	/// <summary>
	/// The combined length is the longest child duration, so layers of 5000 and 8000 give 8000, and
	/// an empty list gives 0. The setter discards any assigned value because the length is always
	/// derived.
	/// </summary>
	public override long Duration
	{
		get
		{
            SceneLayer c = null;
            long max = 0;
			foreach (SceneLayer t in this.layers)
			{
                c = t;
                long d = 0;
				if (c != null)
				{
					d = c.Scene.Duration;
				}
				if (d > max)
				{
					max = d;
				}
			}
			return max;
        }
		set
		{
		}
	}
	/// <summary>
	/// Returns false at the first layer whose scene is not ready. With no layers it returns true.
	/// </summary>
	public override bool IsReadyToRendering
	{
		get
		{
			SceneLayer c = null;
			foreach (SceneLayer t in this.layers)
			{
                c = t;
				if (c.Scene.IsReadyToRendering)
				{
					continue;
				}
				bool result = false;
				return result;
			}
			return true;
		}
	}
	public bool IsEmpty
	{
		get
		{
			return this.layers.Count == 0;
		}
	}
	public IAvaloniaReadOnlyList<SceneLayer> Layers
	{
		get
		{
			return this.layers;
		}
	}
	/// <summary>
	/// Builds a new reversed list on every access, so the result is a snapshot that does not follow
	/// later changes.
	/// </summary>
	internal IAvaloniaReadOnlyList<SceneLayer> ReversedLayers
	{
		get
		{
			return new AvaloniaList<SceneLayer>(this.layers.Reverse());
		}
	}
	/// <summary>
	/// The context's PrioritizeTopLayers setting chooses between the stored order and the reversed
	/// snapshot.
	/// </summary>
	internal IAvaloniaReadOnlyList<SceneLayer> VisibleLayers
	{
		get
		{
			if (!ApplicationController.GetInstance().Context.PrioritizeTopLayers)
			{
				return this.Layers;
			}
			return this.ReversedLayers;
		}
	}
	/// <summary>
	/// Both views are computed from the layer list, so they must be re-announced whenever it
	/// changes.
	/// </summary>
	private void OnCollectionChanged(object? _, NotifyCollectionChangedEventArgs __)
	{
		this.RaisePropertyChanged(nameof(ReversedLayers));
		this.RaisePropertyChanged(nameof(VisibleLayers));
	}
	/// <summary>
	/// Compares only this object's own runtime type and does not look into the child scenes.
	/// </summary>
	public override bool ContainsSceneType(Type type)
	{
		return base.GetType() == type;
	}
	public override void UpdateScenePreview(bool updateGUI)
	{
		// Old bitmaps are disposed before being replaced, so repeated preview updates do not keep
		// the previous native pixel buffers.
		if (this.previewBitmap != null)
		{
			this.previewBitmap.Dispose();
			this.previewBitmap = null;
		}
		if (this.smallPreviewBitmap != null)
		{
			this.smallPreviewBitmap.Dispose();
			this.smallPreviewBitmap = null;
		}
		int width = ApplicationController.GetInstance().Context.WESettings.SceneWidth;
		// Height is also read from SceneWidth, so the large preview is a square of SceneWidth
		// pixels.
		int height = ApplicationController.GetInstance().Context.WESettings.SceneWidth;
		this.previewBitmap = new SkiaSharp.SKBitmap(width, height, false);
		using (SkiaSharp.SKCanvas canvas = new(this.previewBitmap))
		{
			canvas.Clear(SkiaSharp.SKColors.Black);
			ActionContext context = ApplicationController.GetInstance().Context;
			StripCollection widthReadonly = context.WEStrips;
			RenderState2 renderContext = new RenderState2();
			renderContext.Progress = 0.0;
			renderContext.Brightness = 255;
			renderContext.Source = widthReadonly;
			renderContext.Duration = this.Duration;
			renderContext.Mode = RenderState2.PreviewQuality.Preview;
			List<ExtensionBase> renderTasks = new List<ExtensionBase>();
			// Collects every child's render tasks at progress 0, then merges each task's LED strip
			// set into one set, so all layers appear together in the preview.
			this.PrepareForRender(ref renderTasks, renderContext);
			LedStripSet path = new();
			foreach (ExtensionBase task in renderTasks)
			{
				LedStripSet path2 = new();
				List<BlendSample> list3 = null;
				task.ReadItems(ref path2, ref list3);
				if (path2 != null)
				{
					path.MergeFrom(path2);
				}
			}
			Avalonia.Rect bounds = this.ComputePreviewBounds(renderContext.Progress, width, height);
			PreviewViews views = ApplicationController.GetInstance().Context.WEViews;
			if (views.ScenePreviewImage != null)
			{
				// BackgroundIntensityInt is a percentage scaled to a byte, so 50 becomes 127.5,
				// truncated to 127.
				this.DrawPreviewImage(views.ScenePreviewImage, canvas, bounds, width, height, (byte)((float)views.BackgroundIntensityInt * 255f / 100f));
			}
			// Maps the preview bounds onto the canvas. With width 400 and bounds X 0.25, Width
			// 0.5, the target starts at -400 * 0.25 / 0.5 = -200 and spans 800, so the bounded
			// region fills the bitmap.
			ApplicationController.GetInstance().Context.PreviewRenderer.Render(path, canvas, new Avalonia.Rect(-width * bounds.X / bounds.Width, -height * bounds.Y / bounds.Height, width / bounds.Width, height / bounds.Height), 1.35f);
		}
		int widthInt32 = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
		// The small preview is a TrackHeight square on a transparent background with a fixed
		// background alpha of 160. Its bounds are still computed from the large preview's width
		// and height.
		this.smallPreviewBitmap = new SkiaSharp.SKBitmap(widthInt32, widthInt32, false);
		using (SkiaSharp.SKCanvas canvas = new(this.smallPreviewBitmap))
		{
			canvas.Clear(SkiaSharp.SKColors.Transparent);
			ActionContext context = ApplicationController.GetInstance().Context;
			StripCollection widthReadonly = context.WEStrips;
			RenderState2 renderContext = new RenderState2();
			renderContext.Progress = 0.0;
			renderContext.Brightness = 255;
			renderContext.Source = widthReadonly;
			renderContext.Duration = this.Duration;
			renderContext.Mode = RenderState2.PreviewQuality.Preview;
			List<ExtensionBase> renderTasks = new List<ExtensionBase>();
			this.PrepareForRender(ref renderTasks, renderContext);
			LedStripSet path = new LedStripSet();
			foreach (ExtensionBase task in renderTasks)
			{
				LedStripSet path2 = new LedStripSet();
				List<BlendSample> list3 = null;
				task.ReadItems(ref path2, ref list3);
				if (path2 != null)
				{
					path.MergeFrom(path2);
				}
			}
			Avalonia.Rect bounds = this.ComputePreviewBounds(renderContext.Progress, width, height);
			PreviewViews views = ApplicationController.GetInstance().Context.WEViews;
			if (views.ScenePreviewImage != null)
			{
				this.DrawPreviewImage(views.ScenePreviewImage, canvas, bounds, widthInt32, widthInt32, (byte)(160));
			}
			ApplicationController.GetInstance().Context.PreviewRenderer.Render(path, canvas, new Avalonia.Rect(-widthInt32 * bounds.X / bounds.Width, -widthInt32 * bounds.Y / bounds.Height, widthInt32 / bounds.Width, widthInt32 / bounds.Height), 1.35f);
		}
		// Encoding happens on every call, while property notifications are raised only when
		// updateGUI is true.
		this.EncodePreviewSource();
		if (updateGUI)
		{
			this.RaisePropertyChanged(nameof(PreviewImage));
			this.RaisePropertyChanged(nameof(PreviewImageSource));
			this.RaisePropertyChanged(nameof(SmallPreviewImage));
		}
	}
	/// <summary>
	/// Appends each child's tasks in stored layer order, without applying PrioritizeTopLayers.
	/// </summary>
	public override void PrepareForRender(ref List<ExtensionBase> refRenderTasks, RenderState2 rc)
	{
		SceneLayer c = null;
		foreach (SceneLayer t in this.layers)
		{
			c = t;
			c.Scene.PrepareForRender(ref refRenderTasks, rc);
		}
	}
	/// <summary>
	/// Appending shifts no existing index, so unlike insert and remove it skips the per-layer order
	/// notifications.
	/// </summary>
	public void AddLayer(SceneLayer layer)
	{
		this.layers.Add(layer);
		layer.ParentMultiScene = this;
		this.RaisePropertyChanged(nameof(Layers));
		this.RaisePropertyChanged(nameof(IsEmpty));
	}
	public void InsertLayer(int index, SceneLayer layer)
	{
		// Insertion and removal shift the positions of other layers, so every layer re-announces
		// Order and OrderTitle.
		this.layers.Insert(index, layer);
		layer.ParentMultiScene = this;
		this.RaisePropertyChanged(nameof(Layers));
		this.RaisePropertyChanged(nameof(IsEmpty));
		this.NotifyLayersOrderChanged();
	}
	public void RemoveLayer(SceneLayer layer)
	{
		this.layers.Remove(layer);
		layer.ParentMultiScene = null;
		this.RaisePropertyChanged(nameof(Layers));
		this.RaisePropertyChanged(nameof(IsEmpty));
		this.NotifyLayersOrderChanged();
	}
	public bool ContainsLayer(SceneLayer layer)
	{
		return this.layers.Contains(layer);
	}
	public int LayerIndexOf(SceneLayer layer)
	{
		return this.layers.IndexOf(layer);
	}
	// The callers' names of ClearData and CopyFrom (the layers module, LayersViewModel.cs).
	public void Clear() => ClearData();
	public void Copy(MultiScene src) => CopyFrom(src);
	/// <summary>
	/// Each layer's scene is written as a Scene plugin element. The SceneLayer wrapper itself
	/// stores nothing.
	/// </summary>
	protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
	{
		SceneLayer c = null;
		foreach (SceneLayer t in this.layers)
		{
			c = t;
			PluginUtils.SavePlugin("Scene", c.Scene, saveFile, parent);
		}
	}
	/// <summary>
	/// New layers are appended to any already present, and child nodes that fail to load as a
	/// SceneItem plugin are skipped. The method reports success in every case.
	/// </summary>
	protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
	{
        XmlNode node = null;
        SceneItem scene = null;
		foreach (XmlNode n in parent.ChildNodes)
		{
			node = n;
			if (!PluginUtils.TryToLoadPlugin("Scene", loadFile, node, typeof(SceneItem), Assembly.GetExecutingAssembly(), out IPlugin plugin))
			{
				continue;
			}
			SceneItem c = (SceneItem)plugin;
			scene = c;
			SceneLayer closure = new SceneLayer(scene);
			this.layers.Add(closure);
			closure.ParentMultiScene = this;
		}
		return true;
	}
	/// <summary>
	/// Concatenates the child resource lists while holding a lock on this instance, keeping
	/// duplicates.
	/// </summary>
	public override List<string> GetResources()
	{
		List<string> list = new List<string>();
		lock (this)
		{
            SceneLayer c = null;
			foreach (SceneLayer t in this.layers)
			{
                c = t;
				list.AddRange(c.Scene.GetResources());
			}
		}
		return list;
	}
	/// <summary>
	/// Always returns the full unit rectangle (0, 0, 1, 1), whatever the time.
	/// </summary>
	public override Avalonia.Rect GetBoundsAtTime(double relTime)
	{
		double num = 0.0;
		double num2 = 0.0;
		return new Avalonia.Rect(num, num2, 1.0 - num, 1.0 - num2);
	}
	/// <summary>
	/// Each child scene is duplicated into a fresh layer that points at the new copy, so the copies
	/// share no layer or scene objects.
	/// </summary>
	protected override SceneItem CreateCopy()
	{
        SceneLayer c = null;
		MultiScene multiScene = new MultiScene();
		foreach (SceneLayer t in this.layers)
		{
			c = t;
			SceneLayer item = new SceneLayer(c.Scene.Duplicate());
			multiScene.layers.Add(item);
			item.ParentMultiScene = multiScene;
		}
		return multiScene;
	}
	/// <summary>
	/// Does nothing when the source is not a MultiScene. Otherwise it replaces all layers with
	/// duplicates of the source's scenes.
	/// </summary>
	protected override void CopyMembers(SceneItem scene)
	{
		if (!(scene is MultiScene multiScene))
		{
			return;
		}
		this.layers.Clear();
		SceneLayer c = null;
		foreach (SceneLayer t in multiScene.layers)
		{
			c = t;
			SceneLayer item = new SceneLayer(c.Scene.Duplicate());
			this.layers.Add(item);
			item.ParentMultiScene = this;
		}
	}
	/// <summary>
	/// Each child scene's data is cleared before the layers are dropped from the list.
	/// </summary>
	protected override void ClearInnerData()
	{
		SceneLayer c = null;
		foreach (SceneLayer t in this.layers)
		{
            c = t;
            c.Scene.ClearData();
		}
		this.layers.Clear();
	}
	/// <summary>
	/// XOR of the layer hash codes, which is 0 for no layers and does not depend on layer order.
	/// </summary>
	public override long GetUploadCRC()
	{
        SceneLayer closure = null;
		long num = 0L;
		foreach (SceneLayer t in this.layers)
		{
            closure = t;
            num ^= closure.GetHashCode();
		}
		return num;
	}
	private void NotifyLayersOrderChanged()
	{
        SceneLayer c = null;
		foreach (SceneLayer t in this.layers)
		{
			c = t;
			c.RaisePropertyChanged(nameof(SceneLayer.Order));
			c.RaisePropertyChanged(nameof(SceneLayer.OrderTitle));
		}
	}
};
