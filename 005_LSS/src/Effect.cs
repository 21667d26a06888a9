global using EffectBase = Effect;
using Avalonia;
using Avalonia.Collections;

using FenbeRa;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


/// <summary>
///	Class Effect.
///
/// Class that contains an effect of a machine object. Basically, an Effect
/// is a collection of graphs. It should implement the draw and save/load methods.
/// It also have two special methods, which transform points in and out of the effect.
/// This way, effects that doesn't need points to be drawn can return points outside
/// the screen (negative or larger than the screen size), so all graphs appear always
/// in the right position.
/// </summary>
public abstract class Effect : ReactiveObject, IPlugin {
	/// <summary>
	/// List with all graphs used by this effect. Each subclass should add the graphs
	/// to this list (in the constructor, for exemple).
	/// </summary>
	protected AvaloniaList<TimeGraphChannel> GraphList = new AvaloniaList<TimeGraphChannel>();

	/// <summary>
	/// Currently selected graph
	/// </summary>
	protected TimeGraphChannel CurrentGraph;

	/// <summary>
	/// Default time to use when previewing this effect
	/// </summary>
	protected float PreviewTimeDefault;

	/// <summary>
	/// Event that holds this effect
	/// </summary>
	private TimelineEvent parentEvent;

	/// <summary>
	/// Local time
	/// </summary>
	private int localTime;

	/// <summary>
	/// Effect type identifier
	/// </summary>
	public abstract string TypeName { get; }

	/// <summary>
	/// Effect name
	/// </summary>
	public abstract string Name { get; }

	/// <summary>
	/// Creates a graph with the given name
	/// </summary>
	/// <param name="name">Graph name</param>
	/// <returns>Created graph</returns>
	public abstract TimeGraphChannel CreateGraph(string name);

	/// <summary>
	/// Checks if this effect is animated
	/// </summary>
	/// <returns>True if the effect is animated</returns>
	public abstract bool IsAnimated();

	/// <summary>
	/// Collects the items of this effect
	/// </summary>
	/// <param name="items">List the items are added to</param>
	/// <param name="state">Render state</param>
	public abstract void CollectItems(ref List<ExtensionBase> items, RenderState2 state);

	/// <summary>
	/// Makes a clone of this effect
	/// </summary>
	/// <returns>Cloned effect</returns>
	public abstract Effect Clone();

	/// <summary>
	/// Scene where the parent of this effect (if any parent) is.
	/// </summary>
	public virtual SceneItem Scene {
		// Returns no scene and ignores assignment. An effect that tracks its scene must override
		// both accessors.
		get => null;
		set { }
	}

	/// <summary>
	/// Initial duration in ms. Derived classes should overload this method.
	/// </summary>
	public virtual long InitDuration => 1000;

	/// <summary>
	/// If this effect contains an image (so you can paint this image alpha masked).
	/// Derived classes should overload this method.
	/// </summary>
	public virtual bool ContainsImage => false;

	/// <summary>
	/// If current effect generates copies of (x,y,width,height) points (usefull to be
	/// used by scale/alpha features).
	/// </summary>
	public virtual bool IsMakingCopy => false;

	/// <summary>
	/// In some versions of motion-designer, you can change the time of the effect.
	/// Set this to TRUE to apply this property.
	/// </summary>
	public virtual bool CanChangeTime => false;

	/// <summary>
	/// Position of effect. Effect is drawn with this position as reference (0,0).
	/// </summary>
	public virtual Point Pos => new Point(0, 0);

	/// <summary>
	/// Current graph
	/// </summary>
	public TimeGraphChannel SelectedGraph {
		// SelectedGraphReadOnly and SelectedGraphIndex are both derived from CurrentGraph, so a
		// change raises all three notifications.
		get => this.CurrentGraph;
		set {
			if (this.CurrentGraph == value)
				return;
			this.CurrentGraph = value;
			this.RaisePropertyChanged("SelectedGraph");
			this.RaisePropertyChanged("SelectedGraphReadOnly");
			this.RaisePropertyChanged("SelectedGraphIndex");
		}
	}

	/// <summary>
	/// Current graph readonly
	/// </summary>
	public TimeGraphChannel SelectedGraphReadOnly => this.CurrentGraph;

	/// <summary>
	/// Current graph position
	/// </summary>
	public int SelectedGraphIndex {
		// Gives -1 when nothing is selected or the selected graph is not in GraphList.
		get => this.GraphList.IndexOf(this.CurrentGraph);
		set {
			// Any out-of-range index, including -1, clears the selection instead of throwing.
			TimeGraphChannel NewSelectedGraph = 0 <= value && value < this.GraphList.Count ? this.GraphList[value] : null;
			if (this.CurrentGraph == NewSelectedGraph)
				return;
			this.CurrentGraph = NewSelectedGraph;
			this.RaisePropertyChanged("SelectedGraph");
			this.RaisePropertyChanged("SelectedGraphReadOnly");
			this.RaisePropertyChanged("SelectedGraphIndex");
		}
	}

	/// <summary>
	/// List of all graphs
	/// </summary>
	public AvaloniaList<TimeGraphChannel> Graphs => this.GraphList;

	/// <summary>
	/// Count of graphs
	/// </summary>
	public virtual int GraphsCount => this.GraphList.Count;

	/// <summary>
	/// Default time to use when previewing this effect.
	/// </summary>
	public virtual float DefaultPreviewTime => this.PreviewTimeDefault;

	/// <summary>
	/// Initialize all graphs (set to default positions)
	/// </summary>
	public virtual void OnReset() { }

	/// <summary>
	/// Save graphs
	/// </summary>
	public virtual void Save(XmlSaveFile xmlfile, XmlElement elem) { }

	/// <summary>
	/// Load graphs
	/// </summary>
	public virtual bool Load(XmlLoadFile xmlfile, XmlNode elem) => false;

	/// <summary>
	/// Resets the state of this effect
	/// </summary>
	protected virtual void ResetState() {
		// These fields are written directly, so no property change is raised for SelectedGraph or
		// its derived properties.
		this.parentEvent = null;
		this.localTime = 0;
		this.PreviewTimeDefault = 0f;
		this.CurrentGraph = null;
	}

	/// <summary>
	/// Deletes all graphs
	/// </summary>
	protected virtual void ClearGraphs() {
		// Also detaches the parent event, so Duration falls back to InitDuration afterwards.
		this.GraphList.Clear();
		this.parentEvent = null;
	}

	/// <summary>
	/// Search for a graph with given name.
	/// If not found, return null.
	/// Case sensitive search
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public TimeGraphChannel FindGraphByName(string name) {
		// Returns the first match when several graphs share a name.
		foreach(var gr in this.GraphList) {
			if(gr.Name == name) {
				TimeGraphChannel res = gr;
				return res;
			}
		}
		return null;
	}

	/// <summary>
	/// Duration of event will this effect
	/// </summary>
	public long Duration {
		get {
			// With no parent event the effect's own default applies, e.g. 1000 ms unless
			// InitDuration is overridden.
			if(this.parentEvent == null) {
				return this.InitDuration;
			}

			return this.parentEvent.Duration;
		}
	}

	/// <summary>
	/// Responsible for initializing time from effect related to event effect time.
	/// NOTE: Derived classes should implement time support.
	/// </summary>
	public virtual void OnInitialize() { }

	/// <summary>
	/// Releases what the effect holds beyond its graphs; the base effect holds nothing more.
	/// </summary>
	public virtual void ReleaseResources() { }

	/// <summary>
	/// Gets graph in index
	/// </summary>
	/// <param name="n"></param>
	/// <returns></returns>
	public TimeGraphChannel GetGraphAt(int n) {
		// Returns GraphList[n] only for 0 <= n < Count. Negative or too large n gives null.
		int i = 0;
		while(i <= n) {
			if(n < this.GraphList.Count) {
				return this.GraphList[n];
			}
			++i;
		}
		return null;
	}

	/// <summary>
	/// Gets graph position
	/// </summary>
	/// <param name="g"></param>
	/// <returns></returns>
	public int IndexOfGraph(TimeGraphChannel g) {
		return this.GraphList.IndexOf(g);
	}

	public virtual TimelineEvent ParentEvent {
		get => this.parentEvent;
		set {
			// No property change is raised here.
			if (this.parentEvent == value)
				return;
			this.parentEvent = value;
		}
	}

	/// <summary>
	/// If both effects have the same number of graphs, they are copied in place and this effect
	/// keeps its instances. Otherwise this effect's graphs are replaced with clones of the source's
	/// graphs.
	/// </summary>
	public virtual void CopyFrom(Effect e) {
		// Cleared first, so the selection stays null unless the source's selected graph is matched
		// by position below.
		this.CurrentGraph = null;

		if(this.GraphList.Count == e.GraphList.Count) {
			for(int i = 0;i < this.GraphList.Count;i++) {
				TimeGraphChannel g1 = this.GraphList[i];
				TimeGraphChannel g2 = e.GraphList[i];

				g1.CopyFrom(g2);
				// The copied graph is made to refer to this effect, not to the source.
				g1.Effect = this;
				if(e.CurrentGraph == g2)
					this.CurrentGraph = g1;
			}
		}
		else {
			foreach(TimeGraphChannel g in this.GraphList) {
				// Old graphs are cleared and disposed before removal, so they must not be used
				// anywhere after this call.
				g.ClearAll();
				g.Dispose();
			}

			this.GraphList.Clear();
			TimeGraphChannel gn;
			foreach(TimeGraphChannel g in e.GraphList) {
				// Clones are added, so the two effects never share a graph instance.
				gn = g.Clone();
				gn.Effect = this;
				this.GraphList.Add(gn);
			}

			// Selects the first graph whatever the source had selected. An empty source leaves
			// nothing selected.
			if(this.GraphList.Count > 0)
				this.CurrentGraph = this.GraphList.First();
		}
	}

	/// <summary>
	/// Adds a graph to the graphs list of this effect and sets the selected graph to the recently added graph.
	/// </summary>
	/// <param name="graph">Graph to add</param>
	protected void AddGraph(TimeGraphChannel graph) {
		// Ownership is set before the graph joins the list. It also becomes current without
		// raising a notification.
		graph.Effect = this;
		this.GraphList.Add(graph);
		this.CurrentGraph = graph;
	}

	/// <summary>
	/// Gets the rectangle this effect is occupying on the timeline.
	/// </summary>
	/// <param name="value">Given value</param>
	/// <returns>Rectangle representing the boundaries</returns>
	public virtual Rect GetTimelineRect(double value) => new Rect(0, 0, 1, 1);

	/// <summary>
	/// Transforms a point into this effect.
	/// </summary>
	/// <param name="parentPos">The position of the parent</param>
	/// <param name="calcInfo">Timing sample</param>
	/// <returns>The position of this effect</returns>
	public virtual Point TransformPointIn(Point parentPos, TimingSample calcInfo) => parentPos;

	/// <summary>
	/// Transforms a point out of this effect.
	/// </summary>
	/// <param name="parentPos">The position of the parent</param>
	/// <param name="calcInfo">Timing sample</param>
	/// <returns>The position of this effect</returns>
	public virtual Point TransformPointOut(Point parentPos, TimingSample calcInfo) => parentPos;

	/// <summary>
	/// Refreshes the effect.
	/// </summary>
	public void Refresh() { }

	/// <summary>
	/// Checks if current effect has an update to do.
	/// </summary>
	/// <returns></returns>
	public bool IsDirty() => false;

	/// <summary>
	/// Update effect if it has some update to do.
	/// </summary>
	public void RefreshIfDirty() {
		if (this.IsDirty()) this.Refresh();
	}

	// Names the program's callers use for the members above.
	public TimeGraphChannel GetChannel(int n) => GetGraphAt(n);
	public TimeGraphChannel GetGraph(int n) => GetGraphAt(n);
	public int GetChannelIndex(TimeGraphChannel g) => IndexOfGraph(g);
	public void SelectGraph(TimeGraphChannel g) => SelectedGraph = g;
	public Effect __n3e7e1b4293671705af519192() => Clone();
	public void GetEffectToBuilder(ref List<ExtensionBase> items, RenderState2 state) => CollectItems(ref items, state);
}
///	End of Class Effect.
