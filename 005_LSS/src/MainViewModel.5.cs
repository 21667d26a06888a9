/*
 * Exposes the main view model's selection state and derived flags to bindings. It covers the
 * selected strip segments (stored as strip and segment index pairs), the selected point indices
 * within a single segment, the selected grid, and a summary of device connections. Segment lookups
 * resolve each stored pair against WEStrips at call time, so results follow the current strips
 * rather than cached curves. Most setters raise change notifications for every dependent computed
 * property, because those getters have no field of their own and bindings would otherwise show
 * stale values. Many one-line members forward to the same few methods under the names other views
 * and commands call.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;
using FenbeRa.Bezier;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using ReactiveUI;

public sealed partial class MainViewModel : ReactiveObject
{
	/// <summary>
	/// Raises the three segment-derived properties after clearing because none of them is stored.
	/// The point selection in selectedIndices is left untouched.
	/// </summary>
	public void ClearSelectedSegments()
	{
		selectedSegments.Clear();
		this.RaisePropertyChanged(nameof(SelSegAddresses));
		this.RaisePropertyChanged(nameof(IsAnySegmentSelected));
		this.RaisePropertyChanged(nameof(IsOneSegSelected));
	}

	public bool IsSegmentSelected(BezierPointRef segment) => selectedSegments.Contains(segment);

	/// <summary>
	/// Uses -1 as the no-grid value. Any other value indexes WEGrids.Grids directly, so it must be
	/// in range whenever this is read.
	/// </summary>
	public AnnotationElement SelGrid => selGridIndex == -1 ? null : WEGrids.Grids[selGridIndex];

	public int SelGridIndex
	{
		get => selGridIndex;
		set
		{
			// RaiseAndSetIfChanged only notifies for SelGridIndex when the value differs, but the
			// dependent notifications below fire on every assignment.
			this.RaiseAndSetIfChanged(ref selGridIndex, value);
			this.RaisePropertyChanged(nameof(SelGrid));
			this.RaisePropertyChanged(nameof(IsGridSelected));
			this.RaisePropertyChanged(nameof(CanRemoveSelectedGrid));
			this.RaisePropertyChanged(nameof(SelectionLegendLabel));
			this.RaisePropertyChanged(nameof(SelectionLegendName));
		}
	}

	public bool IsGridSelection
	{
		get => isGridSelection;
		set
		{
			// Returns early on an unchanged value, so a repeated assignment raises no
			// notifications.
			if (isGridSelection == value) return;
			isGridSelection = value;
			this.RaisePropertyChanged(nameof(IsGridSelection));
			this.RaisePropertyChanged(nameof(IsGridSelected));
			this.RaisePropertyChanged(nameof(CanRemoveSelectedGrid));
			this.RaisePropertyChanged(nameof(SelectionLegendLabel));
			this.RaisePropertyChanged(nameof(SelectionLegendName));
		}
	}

	/// <summary>
	/// Both conditions are needed because a grid index can stay set while the selection mode is
	/// strips. For example, SelGridIndex 2 with IsGridSelection false yields false.
	/// </summary>
	public bool IsGridSelected => isGridSelection && SelGrid != null;

	public bool CanRemoveSelectedGrid => IsGridSelected && (SelGrid?.CanRemove ?? false);

	/// <summary>
	/// Label and name both follow IsGridSelected, so the legend falls back to the strip wording
	/// whenever grid mode is on but no grid index is set.
	/// </summary>
	public string SelectionLegendLabel => IsGridSelected ? "Selected grid" : "Selected strip";

	public string SelectionLegendName
	{
		get
		{
			if (IsGridSelected)
			{
				return SelGrid?.Title ?? "No grid";
			}
			return SelectedStrip?.Name ?? "No strip";
		}
	}

	public IAvaloniaReadOnlyList<int> SelPoints => selectedIndices;

	public bool IsAnyPointSelected => selectedIndices.Count != 0;

	public int IndexOfSelectedPoint(int pointIndex) => selectedIndices.IndexOf(pointIndex);

	/// <summary>
	/// Replaces rather than merges: the old indices are cleared first, so passing an empty list
	/// deselects every point. The input's order and any duplicates are kept as given.
	/// </summary>
	public void SetSelectedPoints(IList<int> points)
	{
		selectedIndices.Clear();
		foreach (int point in points)
		{
			selectedIndices.Add(point);
		}
		this.RaisePropertyChanged(nameof(SelPoints));
		this.RaisePropertyChanged(nameof(IsAnyPointSelected));
	}

	public LedBezierCurve SelFirstSegment
	{
		get
		{
			var segments = GetSelectedSegments();
			return segments.Count == 0 ? null : segments[0];
		}
	}

	/// <summary>
	/// Builds a fresh list on each call, in selection order. Each address's StripIndex picks the
	/// strip and its PointIndex picks the segment within that strip, so an address outside the
	/// current strips or segments throws.
	/// </summary>
	public List<LedBezierCurve> GetSelectedSegments()
	{
		var strips = WEStrips.LEDStrips;
		var segments = new List<LedBezierCurve>();
		foreach (BezierPointRef address in selectedSegments)
		{
			LedStrip strip = strips[address.StripIndex];
			segments.Add(strip.Segments[address.PointIndex]);
		}
		return segments;
	}

	/// <summary>
	/// Returns null unless exactly one segment is selected, because selectedIndices are point
	/// indices within one segment and would be ambiguous across several. For a segment with 4
	/// points, indices [0, 3] return its first and last points.
	/// </summary>
	public List<BezierPt> GetSelectedBezierPoints()
	{
		var segments = GetSelectedSegments();
		if (segments == null || segments.Count != 1)
		{
			return null;
		}
		LedBezierCurve segment = segments[0];
		var points = new List<BezierPt>();
		foreach (int index in selectedIndices)
		{
			points.Add(segment.Points[index]);
		}
		return points;
	}

	// The strip editor callers' names (SETEdit, SETool, EditorContext, RemoveStripSegmentsAction,
	// SetStripPointsAction) for the segment and point selection and the window lookup.
	public List<LedBezierCurve> GetSelSegments() => GetSelectedSegments();
	public List<LedBezierCurve> hwy() => GetSelectedSegments();
	public List<BezierPt> GetSelSegBezierPoints() => GetSelectedBezierPoints();
	public List<SortKey> hxc() => GetSelectedPointKeys();
	public void SetSelectedSegments(IEnumerable<BezierPointRef> segments) => SetSegments(segments);
	public bool InSelSegAddresses(BezierPointRef segment) => IsSegmentSelected(segment);
	public LSS.GUI.LSSWindow hxi(System.Type type) => FindOpenedWindowOfType(type);
	public LSS.GUI.LSSWindow GetWindowByType(System.Type type) => FindOpenedWindowOfType(type);
	// The names the other views and commands call for the same selection (point, segment and
	// strip selection, the animation address, the command's slot, the main window's timeline).
	public List<SortKey> GetSelPointsAddresses() => GetSelectedPointKeys();
	public int IndexOfSelPoint(int pointIndex) => IndexOfSelectedPoint(pointIndex);
	public void SetSelectedPointsInStripEditorUC(IList<int> points) => SetSelectedPoints(points);
	public List<BezierPt> hwz() => GetSelectedBezierPoints();
	public List<LedBezierCurve> GetCurveGroups() => GetSelectedSegments();
	// The mapping window's names: the segments being edited and their points, whose types set its
	// line-type buttons.
	public List<LedBezierCurve> SelectedEditSegments => GetSelectedSegments();
	/// <summary>
	/// Flattens the points of all selected segments into one list, ordered by segment and then by
	/// point.
	/// </summary>
	public List<BezierPt> AverageControlPoints => GetSelectedSegments().SelectMany(segment => segment.Points).ToList();

	/// <summary>
	/// The Art-Net nodes the ArtNet panel's search found.
	/// </summary>
	public ArtNetHub ArtNetHub { get; } = new ArtNetHub();
	public List<LedBezierCurve> GetSelectedScene() => GetSelectedSegments();
	public List<LedBezierCurve> GetSelectedCurves() => GetSelectedSegments();
	public List<LedBezierCurve> GetSelSegs() => GetSelectedSegments();
	public List<LedBezierCurve> GetSelectedFirstSegments() => GetSelectedSegments();
	public IList<int> GetSelectedStripIDs() => GetSelectedStripIds();
	public ChannelKey GetAddress(LSS.Data.Scenes.StripScene.StripAnimation animation) => GetChannelKey(animation);
	public ControlSlot GetEntity(CommandBase2 command) => LocateCommand(command);
	public LSS.GUI.MainWindow.TimelineUC GetTimelineUCByShowTimelineType(Timeline timeline) => GetMainWindowTimeline(timeline);
	public void GetFontFamily(string fontName) => EnsureFontFamily(fontName);

	/// <summary>
	/// Checks the key's fields in a fixed priority: layer first, then category, then library
	/// position. The first field not at its unset value decides the source and the rest are
	/// ignored. Returns null when all are unset or the library has no entry at that position.
	/// </summary>
	public LSS.Data.Scenes.StripScene.StripAnimation GetAnimation(ChannelKey key)
	{
		LSS.Data.Scenes.StripScene.StripAnimation animation = null;
		if (key.Layer != StripAddress.Default)
		{
			animation = workspace.GetLayerAnimation(key.Layer);
		}
		else if (key.Category != ElementAddress.Unset)
		{
			animation = workspace.GetCategoryAnimation(key.Category);
		}
		else if (key.Kind != GridCell2.Unset)
		{
			StripSceneEntry entry = library.GetAnimationAt(key.Kind);
			if (entry is not null)
			{
				animation = entry.Animation;
			}
		}
		return animation;
	}

	/// <summary>
	/// Reverses GetAnimation with the same priority: a layer match wins over a category match,
	/// which wins over a library position. A null animation, or one found in none of them, gives
	/// ChannelKey.Empty.
	/// </summary>
	public ChannelKey GetChannelKey(LSS.Data.Scenes.StripScene.StripAnimation animation)
	{
		if (animation == null)
		{
			return ChannelKey.Empty;
		}
		StripAddress layer = workspace.FindLayer(animation);
		if (layer != StripAddress.Default)
		{
			return new ChannelKey(layer);
		}
		ElementAddress category = workspace.FindCategory(animation);
		if (category != ElementAddress.Unset)
		{
			return new ChannelKey(category);
		}
		GridCell2 kind = library.FindPosition(animation);
		if (kind != GridCell2.Unset)
		{
			return new ChannelKey(kind);
		}
		return ChannelKey.Empty;
	}

	/// <summary>
	/// Returns an empty list, not null, unless exactly one segment is selected. Each key reuses the
	/// segment's strip and segment indices with one selected point index. For example, address (1,
	/// 4) with indices [2, 5] gives keys (1, 4, 2) and (1, 4, 5), both with their flags false.
	/// </summary>
	public List<SortKey> GetSelectedPointKeys()
	{
		if (selectedSegments.Count != 1)
		{
			return new List<SortKey>();
		}
		BezierPointRef address = selectedSegments[0];
		workspace.GetSegment(address);
		var keys = new List<SortKey>();
		foreach (int index in selectedIndices)
		{
			keys.Add(new SortKey(address.StripIndex, address.PointIndex, index, false, false));
		}
		return keys;
	}

	public bool IsSomeStripSelected => SelectedStrip is not null;

	public bool IsOnlyOneStripSelected => selectedStrips.Count == 1;

	public bool IsDigitalStripSelected => SelectedStrip is not null && SelectedStrip.IsDigital;

	/// <summary>
	/// Digital insertion also needs a selected output, while analog insertion below does not.
	/// </summary>
	public bool InsertDigitalAllowed => SelectedStrip is not null && SelectedStrip.IsDigital && SelectedMapping is not null && SelectedMEOutput is not null;

	public bool InsertAnalogAllowed => SelectedStrip is not null && SelectedStrip.IsAnalog && SelectedMapping is not null;

	public bool IsSomeMappingSelected => SelectedMapping is not null;

	public bool IsSomeDMXItemSelected => SelDMXItem is not null;

	public bool IsSelectedSomeMEOutputStrip => SelMEOutputStripAddr != GridCell.CreateEmpty();

	public bool IsSelectedSomeMEOutput => gridSelection.Count != 0;

	public bool IsSelectedSomeMEOutputOrMEOutputStrip => IsSelectedSomeMEOutput || IsSelectedSomeMEOutputStrip;

	/// <summary>
	/// True when an output is selected, or when the selected output strip is the only strip on its
	/// parent output.
	/// </summary>
	public bool IsSelectedSomeMEOutputOrSingleMEStrip =>
		IsSelectedSomeMEOutput
		|| (IsSelectedSomeMEOutputStrip && ((IReadOnlyCollection<OutputStrip>)SelMEOutputStrip.ParentOutput.Strips).Count == 1);

	/// <summary>
	/// Uses the parent output's type when the selected output strip is that output's only strip.
	/// Otherwise it uses the selected output's type, or NotSet when no output is selected.
	/// </summary>
	public StripType SelectedStripType
	{
		get
		{
			if (SelMEOutputStrip is not null && ((IReadOnlyCollection<OutputStrip>)SelMEOutputStrip.ParentOutput.Strips).Count == 1)
			{
				return SelMEOutputStrip.ParentOutput.StripType;
			}
			LedOutput output = SelectedMEOutput;
			return output is null ? StripType.NotSet : output.StripType;
		}
	}

	/// <summary>
	/// Each device property takes a read lock on the shared LockManager while walking NetMappings,
	/// so the count is taken under the same lock writers use. An empty device list counts as not
	/// all connected.
	/// </summary>
	public bool AreAllDevicesConnected
	{
		get
		{
			using (LockManager.Instance.ReadLock())
			{
				AvaloniaList<NetworkDevice> devices = ApplicationHost.GetInstance().Context.Workspace.WEMapping.NetMappings;
				int connected = 0;
				foreach (NetworkDevice device in devices)
				{
					if (device.IsConnected) connected++;
				}
				return devices.Count != 0 && devices.Count == connected;
			}
		}
	}

	public bool IsAnyDeviceConnected
	{
		get
		{
			using (LockManager.Instance.ReadLock())
			{
				AvaloniaList<NetworkDevice> devices = ApplicationHost.GetInstance().Context.Workspace.WEMapping.NetMappings;
				foreach (NetworkDevice device in devices)
				{
					// Stops at the first connected device without counting the rest.
					if (device.IsConnected) return true;
				}
				return false;
			}
		}
	}

	public bool IsSomeDeviceDisconnected
	{
		get
		{
			using (LockManager.Instance.ReadLock())
			{
				AvaloniaList<NetworkDevice> devices = ApplicationHost.GetInstance().Context.Workspace.WEMapping.NetMappings;
				int connected = 0;
				foreach (NetworkDevice device in devices)
				{
					if (device.IsConnected) connected++;
				}
				// True only for a mix of states. With 3 devices and 1 connected it returns true,
				// while 0 or 3 connected return false.
				return devices.Count != 0 && 0 < connected && connected < devices.Count;
			}
		}
	}

	public bool AreAllDevicesDisconnected
	{
		get
		{
			using (LockManager.Instance.ReadLock())
			{
				AvaloniaList<NetworkDevice> devices = ApplicationHost.GetInstance().Context.Workspace.WEMapping.NetMappings;
				int connected = 0;
				foreach (NetworkDevice device in devices)
				{
					if (device.IsConnected) connected++;
				}
				// Unlike AreAllDevicesConnected, an empty device list gives true here because the
				// count of connected devices is then 0.
				return connected == 0;
			}
		}
	}

	public AvaloniaList<StripType> StripTypes => StripType.Strips;

	/// <summary>
	/// Each setting below pairs a writable property with a read-only mirror of the same field. The
	/// setter notifies both, so bindings to either one update.
	/// </summary>
	public int OutputFPS
	{
		get => columnIndex;
		set { if (columnIndex == value) return; columnIndex = value; this.RaisePropertyChanged(nameof(OutputFPS)); this.RaisePropertyChanged(nameof(OutputFPSReadonly)); }
	}
	public int OutputFPSReadonly => columnIndex;

	public bool McpEnabled
	{
		get => isSnapEnabled;
		set { if (isSnapEnabled == value) return; isSnapEnabled = value; this.RaisePropertyChanged(nameof(McpEnabled)); this.RaisePropertyChanged(nameof(McpEnabledReadonly)); }
	}
	public bool McpEnabledReadonly => isSnapEnabled;

	public int McpPort
	{
		get => mcpPort;
		set { if (mcpPort == value) return; mcpPort = value; this.RaisePropertyChanged(nameof(McpPort)); this.RaisePropertyChanged(nameof(McpPortReadonly)); }
	}
	public int McpPortReadonly => mcpPort;

	/// <summary>
	/// LocalNetwork mode uses the address returned by GetLocalIpAddress, and every other mode uses
	/// the loopback address.
	/// </summary>
	public string McpBindAddress => mcpBindMode == McpBindMode2.LocalNetwork ? GetLocalIpAddress() : "127.0.0.1";
	public string McpBindAddressReadonly => McpBindAddress;

	public McpBindMode2 McpBindMode
	{
		get => mcpBindMode;
		// Also notifies both bind address properties, since they are computed from the mode and
		// have no field of their own.
		set { if (mcpBindMode == value) return; mcpBindMode = value; this.RaisePropertyChanged(nameof(McpBindMode)); this.RaisePropertyChanged(nameof(McpBindModeReadonly)); this.RaisePropertyChanged(nameof(McpBindAddress)); this.RaisePropertyChanged(nameof(McpBindAddressReadonly)); }
	}
	public McpBindMode2 McpBindModeReadonly => mcpBindMode;

	public string McpToken
	{
		get => mcpToken;
		// A null assignment is stored as an empty string. The early return compares the raw value,
		// so setting null while the token is already empty still stores the empty string and
		// notifies.
		set { if (mcpToken == value) return; mcpToken = value ?? ""; this.RaisePropertyChanged(nameof(McpToken)); this.RaisePropertyChanged(nameof(McpTokenReadonly)); }
	}
	public string McpTokenReadonly => mcpToken;

	public bool McpAllowReadOnly
	{
		get => isSceneDirty;
		set { if (isSceneDirty == value) return; isSceneDirty = value; this.RaisePropertyChanged(nameof(McpAllowReadOnly)); this.RaisePropertyChanged(nameof(McpAllowReadOnlyReadonly)); }
	}
	public bool McpAllowReadOnlyReadonly => isSceneDirty;

	public bool McpAllowControl
	{
		get => isSceneLocked;
		set { if (isSceneLocked == value) return; isSceneLocked = value; this.RaisePropertyChanged(nameof(McpAllowControl)); this.RaisePropertyChanged(nameof(McpAllowControlReadonly)); }
	}
	public bool McpAllowControlReadonly => isSceneLocked;

	public bool McpAllowApplicationExit
	{
		get => isSceneSelected;
		set { if (isSceneSelected == value) return; isSceneSelected = value; this.RaisePropertyChanged(nameof(McpAllowApplicationExit)); this.RaisePropertyChanged(nameof(McpAllowApplicationExitReadonly)); }
	}
	public bool McpAllowApplicationExitReadonly => isSceneSelected;
}
