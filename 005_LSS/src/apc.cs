/*
 * Holds several command and data types for the show editor. ActivateTimelineAction switches the
 * active timeline as an undoable command. RememberOrigValue records the timeline active in a main
 * window. Execute and InvExecute stop the audio player and deactivate the leaving timeline's
 * controls in both the legacy and new-design windows, then install the target timeline in the
 * player, the blending and each window. ArtNetAddress is a bindable net/universe pair whose
 * setters also notify its derived display properties. InsertExampleAction appends an example
 * object to a group, and WorkspaceImporter adapts WorkspaceLoader for import.
 */
global using SelectTimelineCommand = ActivateTimelineAction;
global using WorkspaceImportLoader = WorkspaceImporter;
global using ArtnetAddress = ArtNetAddress;
global using ObjectInsertArgument = InsertExampleAction;
using System;
using System.Xml;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ActivateTimelineAction:CommandBase2
{
	#region Private Data
	private ShowSelection m_newTimeline=ShowSelection.Empty;
	/// <summary>
	/// Filled only by RememberOrigValue or CopyOrigValue; Clear and Copy leave it untouched.
	/// </summary>
	private ShowSelection m_oldTimeline=ShowSelection.Empty;
	#endregion
	#region Constructors
	public ActivateTimelineAction():base()
	{
	}
	public ActivateTimelineAction(Timeline timeline):base()
	{
		// The command keeps a ShowSelection filled through the out parameter rather than the
		// Timeline, and resolves it again with Timeline.GetObject on every Execute.
		Timeline.SetValue(out m_newTimeline, timeline);
	}
	public ActivateTimelineAction(ShowSelection selection):base()
	{
		m_newTimeline=selection;
	}
	#endregion
	#region Public Properties
	public override string TypeName
	{
		get { return "ActivateTimeline"; }
	}
	public override ActionKind ActionType
	{
		get { return ActionKind.Select; }
	}
	#endregion
	#region Public Methods
	public override string GenerateDescription(MainViewModel context)
	{
		return "Activate "+m_newTimeline.GetDisplayName();
	}
	public override void Clear()
	{
		m_newTimeline.Clear();
	}
	
	public override void Copy(CommandBase2 actToCopy)
	{
		Clear();
		ActivateTimelineAction o=(ActivateTimelineAction)actToCopy;
		m_newTimeline=o.m_newTimeline;
	}
	public override CommandBase2 Clone()
	{
		ActivateTimelineAction act=new ActivateTimelineAction();
		act.Copy(this);
		return act;
	}

	public override void Execute(MainViewModel context)
	{
		if (context.RenderingContext.GetBlending().WasActivated())
			context.RenderingContext.GetBlending().UpdateWasActivated();

		// Read before SetActiveTimeline below, so this is the timeline being left; its player and
		// controls are shut down first.
		Timeline oldTimeline=context.RenderingContext.GetBlending().GetActiveTimeline();
		Timeline timeline=Timeline.GetObject(m_newTimeline);
		if (oldTimeline is not null)
		{
			// clean up audio decoder player
			if (context.Player!=null && context.Player.IsPlaying)
			{
				if (context.Player.IsPlaying)
					context.Player.Stop(oldTimeline.GetTimelineProperties().TimelineSpeed);
				else
					context.Player.Play(oldTimeline.GetTimelineProperties().TimelineSpeed, true);
				context.Player.Stop(oldTimeline.GetTimelineProperties().TimelineSpeed);
			}
			// Both the legacy and new-design controls are looked up because either window may be
			// open, and each lookup can return null.
			TimelineUC tlUC1 = context.GetMainWindowTimeline(oldTimeline);
			if (tlUC1 is not null)
			{
				tlUC1.Redraw();
				tlUC1.Deactivate();
			}

			TimelineUC2 tlUC2 = context.GetNewDesignTimeline(oldTimeline);
			if (tlUC2 is not null)
			{
				tlUC2.Redraw();
				tlUC2.Deactivate();
			}
		}
		
		// The player is replaced per target timeline, or set to null when there is none, so later
		// users of context.Player must null-check it.
		if (timeline is not null)
			context.Player=context.GetTimelinePlayer(timeline);
		else
			context.Player=null;

		// same for blender
		context.RenderingContext.GetBlending().SetActiveTimeline(timeline);
		MainWindow mw=context.MainOpenedWindow;
		if (mw is not null) // old
		{
			if (mw.showsDockWindow is not null)
				mw.showsDockWindow.ShowsUC.UpdateControls();
			mw.MainWindowModel.ActiveTimeline=timeline;
			TimelineUC uc=context.GetMainWindowTimeline(timeline); // we can be in a time when the main wnd is not yet created
			if (uc is not null)
			{
				uc.Redraw();
				uc.UpdateButtons();
				uc.Activate();
			}
		}
		LSS.GUI.NewDesign.MainWindow.MainView nmw = context.NewMainWindow;
		if (nmw is not null)
		{
			nmw.ShowsUC?.UpdateControls();
			// RememberOrigValue falls back to this model's ActiveTimeline when the legacy window
			// yields none.
			nmw.MainWindowModel.ActiveTimeline = timeline;
			TimelineUC2 uc = context.GetNewDesignTimeline(timeline);
			if (uc is not null)
			{
				uc.Redraw();
				uc.UpdateButtons();
				uc.Activate();
			}
			
			// This is read again after SetActiveTimeline, and the (object) cast forces a reference
			// comparison. The control is deactivated only when the blending reports a timeline
			// other than the one just activated.
			Timeline oldActiveTLIfPossible = context.RenderingContext.GetBlending().GetActiveTimeline();
			if (oldActiveTLIfPossible is not null && (object)oldActiveTLIfPossible != timeline)
			{
				var prevUC=context.GetNewDesignTimeline(oldActiveTLIfPossible);
				if (prevUC is not null)
				{
					prevUC.Redraw();
					prevUC.Deactivate();
				}
			}
		}
	}
	/// <summary>
	/// Mirrors Execute with m_oldTimeline as the target, but goes through context.MainWindow
	/// instead of MainOpenedWindow and does not call UpdateButtons.
	/// </summary>
	public override void InvExecute(MainViewModel context)
	{
		if (context.RenderingContext.GetBlending().WasActivated())
			context.RenderingContext.GetBlending().UpdateWasActivated();
		Timeline oldTimeline=context.RenderingContext.GetBlending().GetActiveTimeline();
		
		Timeline timeline=Timeline.GetObject(m_oldTimeline);
		// update the timeline UC
		if (oldTimeline is not null)
		{
			// clean up audio decoder player
			if (context.Player!=null && context.Player.IsPlaying)
			{
				if (context.Player.IsPlaying)
					context.Player.Stop(oldTimeline.GetTimelineProperties().TimelineSpeed);
				else
					context.Player.Play(oldTimeline.GetTimelineProperties().TimelineSpeed, true);
				context.Player.Stop(oldTimeline.GetTimelineProperties().TimelineSpeed);
			}
			TimelineUC tlUC1 = context.GetMainWindowTimeline(oldTimeline);
			if (tlUC1 is not null)
			{
				tlUC1.Redraw();
				tlUC1.Deactivate();
			}

			TimelineUC2 tlUC2 = context.GetNewDesignTimeline(oldTimeline);
			if (tlUC2 is not null)
			{
				tlUC2.Redraw();
				tlUC2.Deactivate();
			}
		}
		
		if (timeline is not null)
			context.Player=context.GetTimelinePlayer(timeline);
		else
			context.Player=null;

		// same for blender
		context.RenderingContext.GetBlending().SetActiveTimeline(timeline);
		MainWindow mw=context.MainWindow;
		if (mw is not null) //old
		{
			if (mw.showsDockWindow is not null)
				mw.showsDockWindow.ShowsUC.UpdateControls();
			mw.MainWindowModel.ActiveTimeline=timeline;
			TimelineUC uc=context.GetMainWindowTimeline(timeline); // we can be in a time when the main wnd is not yet created
			if (uc is not null)
			{
				uc.Redraw();
				uc.Activate();
			}
		}
		
		LSS.GUI.NewDesign.MainWindow.MainView nmw = context.NewMainWindow;
		if (nmw is not null)
		{
			nmw.ShowsUC?.UpdateControls();
			nmw.MainWindowModel.ActiveTimeline = timeline;
			TimelineUC2 uc = context.GetNewDesignTimeline(timeline);
			if (uc is not null)
			{
				uc.Redraw();
				uc.Activate();
			}
			
			Timeline oldActiveTLIfPossible = context.RenderingContext.GetBlending().GetActiveTimeline();
			if (oldActiveTLIfPossible is not null && (object)oldActiveTLIfPossible != timeline)
			{
				var prevUC=context.GetNewDesignTimeline(oldActiveTLIfPossible);
				if (prevUC is not null)
				{
					prevUC.Redraw();
					prevUC.Deactivate();
				}
			}
		}
	}
	public override void RememberOrigValue(MainViewModel context)
	{
		// Prefers the legacy window's active timeline and asks the new-design window only when
		// that is null, either because the legacy window is absent or because it has no active
		// timeline.
		Timeline timeline=context.MainWindow?.MainWindowModel.ActiveTimeline;
		if (timeline is null && context.NewMainWindow is not null)
			timeline=context.NewMainWindow.MainWindowModel.ActiveTimeline;
		Timeline.SetValue(out m_oldTimeline, timeline);
	}
	public override bool CompareProperty(CommandBase2 act)
	{
		var sa=act;
		// Matches on runtime type rather than TypeName, so any two ActivateTimelineAction
		// instances compare as the same property.
		return sa.GetType()==GetType();
	}
	public override bool CopyOrigValue(CommandBase2 actToCopy)
	{
		ActivateTimelineAction o=(ActivateTimelineAction)actToCopy;
		m_oldTimeline=o.m_oldTimeline;
		return false;
	}
	#endregion
	
	
}

	
public sealed class ArtNetAddress:ReactiveUI.ReactiveObject
{
	#region Private Data
	private int m_net=0,m_universe=0;
	/// <summary>
	/// A sentinel with both parts -1, which AdvancedInfo reports as not set; ToPackedValue gives -1
	/// for it, since (-1&lt;&lt;16)|-1 is -1.
	/// </summary>
	public static ArtNetAddress Unset=new ArtNetAddress(-1,-1);
	#endregion
	#region Constructors

	public ArtNetAddress()
	{
		m_net=0;
		m_universe=0;
	}
	public ArtNetAddress(int net, int universe)
	{
		m_net = net;
		m_universe = universe;
	}
	#endregion
	#region Public Properties
	public int Net
	{
		set
		{
			// RaiseAndSetIfChanged notifies only on a real change, but the next notifications fire
			// on every set so bindings to the derived read-only properties refresh.
			this.RaiseAndSetIfChanged(ref m_net, value);
			this.RaisePropertyChanged("NetReadonly");
			this.RaisePropertyChanged("AdvancedInfo");
		}
		get { return m_net; }
	}
	public int Universe
	{
		set
		{
			this.RaiseAndSetIfChanged(ref m_universe, value);
			this.RaisePropertyChanged("UniverseReadonly");
			this.RaisePropertyChanged("UniversePlusOne");
			this.RaisePropertyChanged("AdvancedInfo");
		}
		get { return m_universe; }
	}
	
	public int NetReadonly
	{
		get { return m_net; }
	}
	public int UniverseReadonly
	{
		get { return this.m_universe; }
	}
	public int UniversePlusOne
	{
		get { return this.m_universe+1; }
	}

	public string AdvancedInfo
	{
		get
		{
			if (m_net<0 || m_universe<0)
				return "Art-Net not set";
			// Bits 4–7 of the universe field become the subnet and bits 0–3 the universe; higher
			// bits are not shown. Example: net 3, universe 37 (0x25) gives Subnet 2, Univ 5.
			int sub=(m_universe>>4) &0x0f;
			int uni=m_universe & 0x0f;
			return $"Net: {m_net}\t|\tSubnet: {sub}\t|\tUniv: {uni}";
		}
	}
	#endregion
	#region Methods
	public void Reset()
	{
		m_net=0;
		m_universe=0;
	}
	public ArtNetAddress Clone()
	{
		ArtNetAddress addr=new ArtNetAddress();
		addr.CopyFrom(this);
		return addr;
	}
	public void CopyFrom(ArtNetAddress addr)
	{
		// Goes through the setters so bound views are notified; the constructors, Reset and
		// LoadXml write the fields directly and raise nothing.
		Net=addr.m_net;
		Universe=addr.m_universe;
	}
	public int ToPackedValue()
	{
		// Net is shifted to bit 16 and up with the universe ORed below it: net 3, universe 37
		// gives 196608|37 = 196645. The parts stay separable only while the universe fits in 16
		// bits.
		return m_net<<16 | m_universe;
	}
	public static bool operator == (ArtNetAddress a, ArtNetAddress b) 
	{
		// Casting to object makes these null tests reference comparisons instead of recursive
		// calls to this operator.
		if ((object)a is null)
		{
			if ((object)b is null)
				return true;
			return false;
		}
		if ((object)b is null)
			return false;


		return a.m_net==b.m_net && a.m_universe==b.m_universe;
	}
	public static bool operator != (ArtNetAddress a, ArtNetAddress b) 
	{
		return (!(a==b));
	}
	public void SaveXml(XmlSaveFile file, System.Xml.XmlElement parent)
	{
		XmlUtils.AppendAttribute(file.XmlDoc, parent, "Net", m_net.ToString()); 
		XmlUtils.AppendAttribute(file.XmlDoc, parent, "Universe", m_universe.ToString()); 
	}
	public void LoadXml(XmlLoadFile file, System.Xml.XmlNode parent)
	{
		// Both values are read with the bounds arguments 0 and ushort.MaxValue.
		XmlUtils.GetInt32Attribute(parent, "Net", 0, ushort.MaxValue, out m_net);
		XmlUtils.GetInt32Attribute(parent, "Universe", 0, ushort.MaxValue, out m_universe);
	}
#endregion

    // Names the ArtnetAddress callers use (joined from src/ArtnetAddress.cs).
    public void ResetValues() => Reset();
    public int ToCombinedValue() => ToPackedValue();
};

/// <summary>
/// Pairs either a task state or a command with a priority; each constructor with arguments sets
/// exactly one of Target and Action and leaves the other null.
/// </summary>
public struct ActionSlot
{

	public TaskStateBase Target;
	public CommandBase2 Action;
	public int Priority;

	/// <summary>
	/// new ActionSlot() runs this constructor and gets Priority 1000, whereas default(ActionSlot)
	/// and fresh array elements skip it and have Priority 0.
	/// </summary>
	public ActionSlot()
	{
		Target=null;
		Action=null;
		Priority=1000;
	}
	public ActionSlot(CommandBase2 action, int priority)
	{
		this.Target=null;
		this.Action=action;
		this.Priority=priority;
	}

	public ActionSlot(TaskStateBase target, int priority)
	{
		this.Target = target;
		this.Action = null;
		this.Priority = priority;
	}
}




public sealed class InsertExampleAction:CommandBase2
{
	#region Private Data
	
	private ExampleWorkspaceObject m_exampleObj;
	/// <summary>
	/// -1 means no group. Execute and InvExecute index ExampleGroups with this value, so a valid
	/// index must come from the two-argument constructor or Copy first.
	/// </summary>
	private int m_igroup=-1;
	
	#endregion
	#region Constructors
	public InsertExampleAction():base()
	{
	}
	public InsertExampleAction(int val, ExampleWorkspaceObject exObj):base()
	{
		m_igroup=val;
		m_exampleObj=exObj;
	}
	#endregion
	#region Public Properties
	public override string TypeName
	{
		get { return "InsertExampleGroupObject"; }
	}
	public override ActionKind ActionType
	{
		get { return ActionKind.Edit; }
	}
	#endregion
	#region Public Methods
	
	public override string GenerateDescription(MainViewModel context)
	{
		return "Insert example object \""+m_exampleObj.ExampleText+"\"";
	}
	
	public override void Clear()
	{
		m_igroup=-1;
	}
	public override void Copy(CommandBase2 actToCopy)
	{
		Clear();
		InsertExampleAction o=(InsertExampleAction)actToCopy;
		m_igroup=o.m_igroup;
		// Takes the example object through Duplicate instead of sharing the reference; the source
		// must hold a non-null object.
		m_exampleObj=o.m_exampleObj.Duplicate();
	}
	public override CommandBase2 Clone()
	{
		InsertExampleAction act=new InsertExampleAction();
		act.Copy(this);
		return act;
	}
	
	public override void Execute(MainViewModel context)
	{
		WorkspaceExample eg = context.WEExamples.ExampleGroups[m_igroup];
		eg.AddObject(m_exampleObj);
	}
	public override void InvExecute(MainViewModel context)
	{
		WorkspaceExample eg = context.WEExamples.ExampleGroups[m_igroup];
		// Undo removes whatever object is last in the group, which is the one Execute appended
		// only if nothing was added after it.
		eg.RemoveObjectAt(eg.Objects.Count-1);
	}
	#endregion
}

public sealed class WorkspaceImporter:WorkspaceLoader
{
	public WorkspaceImporter() { }

	/// <summary>
	/// Loads the workspace file at filePath; changesDetected marks the loaded workspace as changed
	/// (a crash-recovery copy that is not saved yet).
	/// </summary>
	public WorkspaceImporter(string filePath, bool changesDetected)
	{
		FilePath=filePath;
		ChangesDetected=changesDetected;
	}
	#region Public Methods
	protected override bool TryPrepareWorkspace(MainViewModel context, string newCell, out string newSelCell, out string val)
	{
		// Passes the cell through unchanged with an empty value and always succeeds, so import
		// never stops at this step.
		newSelCell=newCell;
		val="";
		return true;
	}
	protected override void OnWorkspacePathReady(MainViewModel context, string val)
	{
		context.Paths.ImportedWorkspacePath="";
	}
	#endregion
	public static void LoadFromXml(Workspace2 workspace, XmlLoadFile file, System.Xml.XmlNode parentNode, System.Type type)
	{			
		// These static helpers forward to WorkspaceLoader so callers can load an element or reset
		// a workspace without an importer instance.
		WorkspaceLoader.LoadWorkspaceElement(workspace, file, parentNode, type);
	}
	public static void Reset(Workspace2 workspace)
	{
		WorkspaceLoader.ResetWorkspace(workspace);
	}
	// The name the LSS2 workspace import calls before rendering the previews.
	public static void InitializeLoad(Workspace2 workspace) => Reset(workspace);
}
