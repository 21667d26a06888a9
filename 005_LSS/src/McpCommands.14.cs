/*
 * Queues MCP commands onto the Avalonia UI thread so that view-model and visual-tree work runs
 * there, not on the calling thread. Most Dispatch and Request methods wrap the incoming argument
 * dictionary in a new per-call payload object and post one of its methods. RequestUnselectScene,
 * RequestUnselectAllStrips, RequestPauseShow and RequestStopSound take no usable arguments, so
 * they build their action once, keep it in a static field and post that same delegate on every
 * later call. All of these methods return as soon as the work is queued, so callers get no result
 * or exception back. Failures inside the four cached actions are caught and written to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenbeRa.SystemUtils;
using LSS.GUI.MainWindow;

public static partial class McpCommands
{
	private sealed partial class CommandDispatcher
	{
		/// <summary>
		/// Single shared dispatcher; the cached delegates bind Instance methods (IsBanksTabFour,
		/// ExecutePauseShow, ExecuteStopSound), so the filter and actions behave the same whichever
		/// instance posted them.
		/// </summary>
		public static readonly CommandDispatcher Instance = new CommandDispatcher();

		// The delegates the handlers build on first use and post again on every later call.
		static Action TabCommandHandler010;
		static Action TabCommandHandler018;
		static Action TabCommandHandler177;
		static Action PauseShowAction;
		static Action StopSoundAction;
		static Action OpenVideoSceneWindowHandler;
		static Action AddVideoSceneHandler;
		static Action AddVideoColorEffectHandler;
		static Action CloseMappingWindowHandler;
		static Action CloseVideoSceneWindowHandler;
		static Action CloseStripSceneWindowHandler;
		static Action CloseMultiSceneWindowHandler;
		static Action InsertMappingAction;
		static Action ClearSdCardAction;
		static Action ExportSdCardLn2Action;
		static Action ExportSdCardLdmAction;
		static Action CloseBackgroundAction;
		static Action CachedStartupAction;
		// (named apart from the command types FlipXAction, StopShowAction ... that share their names)
		static Action FlipXHandler;
		static Action FlipYHandler;
		static Action InvertDirectionHandler;
		static Action NewWorkspaceHandler;
		static Action StopShowHandler;
		static Func<Dictionary<string, object>> CrashDialogStateCache;
		static Func<Dictionary<string, object>> OpenDialogTypeCache;
		/// <summary>
		/// Holds IsBanksTabFour as a Func once created, so each unselect-scene run reuses one
		/// predicate delegate instead of allocating a new one for FirstOrDefault.
		/// </summary>
		static Func<TabControl, bool> BanksTabFilter;

		/// <summary>
		/// Exact, case-sensitive comparison on the control's Name; a TabControl with a null or
		/// differently cased Name gives false.
		/// </summary>
		internal bool IsBanksTabOne(TabControl tabControl)
		{
			return tabControl.Name == "banksTabs";
		}

		/// <summary>
		/// The object initializer stores the caller's dictionary by reference, not a copy, so
		/// changes made to it after this returns can still be seen when the payload runs on the UI
		/// thread.
		/// </summary>
		internal void DispatchCommand01(Dictionary<string, object> args)
		{
			var payload = new CommandPayload012 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand02(Dictionary<string, object> args)
		{
			var payload = new CommandPayload02 { Arguments = args };
			Dispatcher.UIThread.Post(payload.ExecuteSelectBank);
		}

		/// <summary>
		/// Same test as IsBanksTabOne and IsBanksTabFour; all compare against "banksTabs".
		/// </summary>
		internal bool IsBanksTabTwo(TabControl tabControl)
		{
			return tabControl.Name == "banksTabs";
		}

		internal void DispatchCommand03(Dictionary<string, object> args)
		{
			var payload = new CommandPayload03 { Arguments = args };
			Dispatcher.UIThread.Post(payload.SelectBank);
		}

		internal void DispatchCommand04(Dictionary<string, object> args)
		{
			var payload = new CommandPayload042 { Arguments = args };
			Dispatcher.UIThread.Post(payload.SelectScene);
		}

		internal bool IsBanksTabThree(TabControl tabControl)
		{
			return tabControl.Name == "banksTabs";
		}

		internal void DispatchCommand05(Dictionary<string, object> args)
		{
			var payload = new CommandPayload05 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		/// <summary>
		/// Works through the UI instead of the model: it finds the control of the selected bank and
		/// replays a mouse press on it.
		/// </summary>
		internal void RequestUnselectScene()
		{
			var action = TabCommandHandler010;
			if (action == null)
			{
				action = () =>
				{
					try
					{
						// BankSelectionCheck carries the current view model and supplies the
						// IsSelectedBank predicate used below to pick the matching BankUC.
						var selection = new BankSelectionCheck();
						selection.ViewModel = ApplicationHost.GetInstance().Context;
						// With no selected bank there is nothing to find, so the action ends here
						// without touching the visual tree.
						if (selection.ViewModel.SelectedBank is null)
							return;
						var topWindow = selection.ViewModel.MainOpenedWindow;
						// Lazily fills BanksTabFilter on the UI thread; if two runs both see null,
						// each stores an equivalent delegate and the last store wins.
						var tabFilter = BanksTabFilter;
						if (tabFilter == null)
						{
							tabFilter = Instance.IsBanksTabFour;
							BanksTabFilter = tabFilter;
						}
						// Takes the first TabControl named "banksTabs" anywhere under the main
						// window; if none exists the result is null.
						var banksTabs = topWindow.GetVisualDescendants().OfType<TabControl>().FirstOrDefault(tabFilter);

						// The null-conditional chain leaves het null either when the tab control
						// was not found or when no BankUC satisfies IsSelectedBank.
						var het = banksTabs?.GetVisualDescendants().OfType<BankUC>().FirstOrDefault(selection.IsSelectedBank);
						// Builds a synthetic left-button press at point (0,0) with no key
						// modifiers, with het as both source and root; it is built even when het
						// is null, but only used after the check below.
						Avalonia.Input.PointerPressedEventArgs ppea = new Avalonia.Input.PointerPressedEventArgs(het, new Avalonia.Input.Pointer(0, Avalonia.Input.PointerType.Mouse, true), het, default(Avalonia.Point), 0, new Avalonia.Input.PointerPointProperties(Avalonia.Input.RawInputModifiers.LeftMouseButton, default(Avalonia.Input.PointerUpdateKind)), default(Avalonia.Input.KeyModifiers));
						// Calls the bank control's own pointer handler, so the scene change
						// follows the same path as a real click on that control.
						if (het != null)
							het.scene_PointerPressed(het, ppea);

					}
					catch (Exception ex)
					{
						// Catching here keeps an exception from escaping the posted action onto
						// the UI thread; the error is only logged.
						Console.WriteLine("!!! MCP: unselect_scene error: " + ex.Message + " !!!");
					}
				};
				// The lambda captures no locals (it reads only statics), so one cached instance
				// serves every later call.
				TabCommandHandler010 = action;
			}
			Dispatcher.UIThread.Post(action);
		}

		internal bool IsBanksTabFour(TabControl tabControl)
		{
			return tabControl.Name == "banksTabs";
		}

		internal void DispatchCommand06(Dictionary<string, object> args)
		{
			var payload = new CommandPayload06 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand07(Dictionary<string, object> args)
		{
			var payload = new CommandPayload072 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		/// <summary>
		/// Matches only the control named "showsTabs"; like the bank test, the comparison is exact.
		/// </summary>
		internal bool IsShowsTab(TabControl tabControl)
		{
			return tabControl.Name == "showsTabs";
		}

		internal void DispatchCommand08(Dictionary<string, object> args)
		{
			var payload = new CommandPayload08 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand09(Dictionary<string, object> args)
		{
			var payload = new CommandPayload09 { Arguments = args };
			Dispatcher.UIThread.Post(payload.ExecuteSelectStrip);
		}

		internal void DispatchCommand10(Dictionary<string, object> args)
		{
			var payload = new CommandPayload102 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		/// <summary>
		/// markupargs is ignored; the action is argument-free so it can be cached and reused.
		/// </summary>
		internal void RequestUnselectAllStrips(Dictionary<string, object> markupargs)
		{
			var action = TabCommandHandler018;
			if (action == null)
			{
				action = () =>
				{
					try
					{

						// The write lock is held for the whole command so the selection change
						// does not interleave with other holders of LockManager's lock.
						using (LockManager.Instance.WriteLock())
						{
							// Groups three steps into one MultiCommand2 labelled "Unselect
							// strips": point selection reset with -1, segment selection reset with
							// BezierPointRef.Invalid(), then all strips unselected.
							ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectStripPointsAction(-1), new SelectStripSegmentAction(BezierPointRef.Invalid()), new UnselectAllStripsAction(), true, "Unselect strips"), ActionKind.None, true, false);
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("!!! MCP: unselect_all_strips command error: " + ex.Message + " !!!");
					}
				};
				TabCommandHandler018 = action;
			}
			Dispatcher.UIThread.Post(action);
		}

		internal void DispatchCommand11(Dictionary<string, object> args)
		{
			var payload = new CommandPayload112 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand12(Dictionary<string, object> args)
		{
			var payload = new CommandPayload12 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand13(Dictionary<string, object> args)
		{
			var payload = new CommandPayload132 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand14(Dictionary<string, object> args)
		{
			var payload = new CommandPayload14 { Arguments = args };
			Dispatcher.UIThread.Post(payload.ExecuteSelectMapping);
		}

		internal void DispatchCommand15(Dictionary<string, object> args)
		{
			var payload = new CommandPayload15 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand16(Dictionary<string, object> args)
		{
			var payload = new CommandPayload16 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand17(Dictionary<string, object> args)
		{
			var payload = new CommandPayload17 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand18(Dictionary<string, object> args)
		{
			var payload = new CommandPayload18 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand19(Dictionary<string, object> args)
		{
			// ArgumentsHolder follows the same Arguments/Execute shape as the numbered payloads,
			// so it is posted the same way.
			var payload = new ArgumentsHolder { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand20(Dictionary<string, object> args)
		{
			var payload = new CommandPayload202 { Arguments = args };
			Dispatcher.UIThread.Post(payload.SelectDeviceDetailMode);
		}

		internal void DispatchCommand21(Dictionary<string, object> args)
		{
			var payload = new CommandPayload212 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand22(Dictionary<string, object> args)
		{
			var payload = new CommandPayload22 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand23(Dictionary<string, object> args)
		{
			var payload = new CommandPayload232 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand24(Dictionary<string, object> args)
		{
			var payload = new CommandPayload24 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand25(Dictionary<string, object> args)
		{
			var payload = new CommandPayload25 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand26(Dictionary<string, object> args)
		{
			// This payload exposes its input as SelectLibGroupArgs and its entry point as
			// ExecuteSelectLibGroup, so both names must match that type rather than the usual
			// Arguments/Execute.
			var payload = new CommandPayload26 { SelectLibGroupArgs = args };
			Dispatcher.UIThread.Post(payload.ExecuteSelectLibGroup);
		}

		/// <summary>
		/// markupargs is not read; the posted action is the cached ExecutePauseShow delegate.
		/// </summary>
		internal void RequestPauseShow(Dictionary<string, object> markupargs)
		{
			var action = PauseShowAction;
			if (action == null)
			{
				// Binds the method group to Instance once and keeps it in PauseShowAction, so
				// later calls post the same delegate.
				action = Instance.ExecutePauseShow;
				PauseShowAction = action;
			}
			Dispatcher.UIThread.Post(action);
		}

		/// <summary>
		/// Runs on the UI thread and issues a StopShowCommand through ApplicationHost with
		/// ActionKind.None; any exception is logged, not rethrown.
		/// </summary>
		internal void ExecutePauseShow()
		{
			try
			{
				ApplicationHost.GetInstance().ExecuteCommand(new StopShowCommand(), ActionKind.None, true, false);
			}
			catch (Exception ex)
			{
				Console.WriteLine("!!! MCP: pause_show command error: " + ex.Message + " !!!");
			}
		}

		internal void RequestToggleShowRepeat(Dictionary<string, object> args)
		{
			// Uses ToggleShowRepeatArgs and ExecuteToggleShowRepeat; a new payload per call means
			// each toggle request sees its own dictionary.
			var payload = new ToggleShowRepeatHandler { ToggleShowRepeatArgs = args };
			Dispatcher.UIThread.Post(payload.ExecuteToggleShowRepeat);
		}

		internal void RequestAddStripPoints(Dictionary<string, object> args)
		{
			var payload = new AddStripPointsHandler { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand27(Dictionary<string, object> args)
		{
			var payload = new AddStripSegmentHandler { Arguments = args };
			// Posts AddStripSegment, the entry point this handler type exposes, not an Execute
			// method.
			Dispatcher.UIThread.Post(payload.AddStripSegment);
		}

		internal void DispatchCommand28(Dictionary<string, object> args)
		{
			var payload = new AddVertLinesHandler { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand29(Dictionary<string, object> args)
		{
			var payload = new CommandPayload29 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand30(Dictionary<string, object> args)
		{
			var payload = new CommandPayload30 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand31(Dictionary<string, object> args)
		{
			var payload = new CommandPayload312 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand32(Dictionary<string, object> args)
		{
			// Timeline marker payload takes its input through TimelineAddMarkerArgs and runs
			// ExecuteTimelineAddMarker.
			var payload = new CommandPayload322 { TimelineAddMarkerArgs = args };
			Dispatcher.UIThread.Post(payload.ExecuteTimelineAddMarker);
		}

		internal void DispatchCommand33(Dictionary<string, object> args)
		{
			var payload = new CommandPayload33 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand34(Dictionary<string, object> args)
		{
			var payload = new CommandPayload342 { Arguments = args };
			// Posts SetLiveBrightness; as with every payload here, the value in args is read only
			// when the UI thread runs it, not at dispatch time.
			Dispatcher.UIThread.Post(payload.SetLiveBrightness);
		}

		internal void DispatchCommand35(Dictionary<string, object> args)
		{
			var payload = new CommandPayload35 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand36(Dictionary<string, object> args)
		{
			var payload = new CommandPayload36 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand37(Dictionary<string, object> args)
		{
			var payload = new CommandPayload37 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand38(Dictionary<string, object> args)
		{
			var payload = new CommandPayload38 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand39(Dictionary<string, object> args)
		{
			var payload = new CommandPayload39 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand40(Dictionary<string, object> args)
		{
			var payload = new CommandPayload40 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand41(Dictionary<string, object> args)
		{
			var payload = new CommandPayload41 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand42(Dictionary<string, object> args)
		{
			var payload = new CommandPayload42 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand43(Dictionary<string, object> args)
		{
			var payload = new CommandPayload43 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand44(Dictionary<string, object> args)
		{
			var payload = new CommandPayload44 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand45(Dictionary<string, object> args)
		{
			var payload = new CommandPayload45 { Arguments = args };
			Dispatcher.UIThread.Post(payload.SetMultiSceneName);
		}

		internal void DispatchCommand46(Dictionary<string, object> args)
		{
			var payload = new CommandPayload46 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand47(Dictionary<string, object> args)
		{
			var payload = new CommandPayload47 { Arguments = args };
			Dispatcher.UIThread.Post(payload.RemoveSelectionGroup);
		}

		internal void DispatchCommand48(Dictionary<string, object> args)
		{
			var payload = new CommandPayload48 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand49(Dictionary<string, object> args)
		{
			var payload = new CommandPayload49 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		/// <summary>
		/// Same caching pattern as RequestPauseShow: markupargs is ignored and StopSoundAction
		/// holds the bound ExecuteStopSound after the first call.
		/// </summary>
		internal void RequestStopSound(Dictionary<string, object> markupargs)
		{
			var action = StopSoundAction;
			if (action == null)
			{
				action = Instance.ExecuteStopSound;
				StopSoundAction = action;
			}
			Dispatcher.UIThread.Post(action);
		}

		internal void ExecuteStopSound()
		{
			try
			{
				// Executes the StopSound control command with ActionKind.None; errors go to the
				// console with the stop_sound tag.
				ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.StopSound(), ActionKind.None, true, false);
			}
			catch (Exception ex)
			{
				Console.WriteLine("!!! MCP: stop_sound command error: " + ex.Message + " !!!");
			}
		}

		internal void DispatchCommand50(Dictionary<string, object> args)
		{
			var payload = new CommandPayload50 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand51(Dictionary<string, object> args)
		{
			// Port-change handler runs on the UI thread like the others, so the request returns
			// before the port is changed.
			var payload = new ChangeMcpPortHandler { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand52(Dictionary<string, object> args)
		{
			// This payload uses McpTokenArgs and ExecuteMcpToken instead of the Arguments/Execute
			// pair.
			var payload = new CommandPayload52 { McpTokenArgs = args };
			Dispatcher.UIThread.Post(payload.ExecuteMcpToken);
		}

		internal void DispatchCommand53(Dictionary<string, object> args)
		{
			var payload = new CommandPayload53 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand54(Dictionary<string, object> args)
		{
			var payload = new AllowReadOnlyHandler { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand55(Dictionary<string, object> args)
		{
			var payload = new CommandPayload55 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand56(Dictionary<string, object> args)
		{
			var payload = new CommandPayload56 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand57(Dictionary<string, object> args)
		{
			// Show and hide of lib groups are separate payload types: this one reads
			// ShowLibGroupArgs, while the next one uses Arguments and HideLibGroup.
			var payload = new CommandPayload57 { ShowLibGroupArgs = args };
			Dispatcher.UIThread.Post(payload.ExecuteShowLibGroup);
		}

		internal void DispatchCommand58(Dictionary<string, object> args)
		{
			var payload = new CommandPayload58 { Arguments = args };
			Dispatcher.UIThread.Post(payload.HideLibGroup);
		}

		internal void DispatchCommand59(Dictionary<string, object> args)
		{
			var payload = new ArgumentsHolder2 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand60(Dictionary<string, object> args)
		{
			var payload = new CommandPayload60 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand61(Dictionary<string, object> args)
		{
			var payload = new CommandPayload61 { Arguments = args };
			// Posts MoveDmxItem, the payload's named entry point; a payload instance is never
			// reused, so concurrent requests do not share arguments.
			Dispatcher.UIThread.Post(payload.MoveDmxItem);
		}

		internal void DispatchCommand62(Dictionary<string, object> args)
		{
			var payload = new CommandPayload62 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand63(Dictionary<string, object> args)
		{
			var payload = new CommandPayload63 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand64(Dictionary<string, object> args)
		{
			var payload = new CommandPayload64 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand65(Dictionary<string, object> args)
		{
			var payload = new CommandPayload65 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand66(Dictionary<string, object> args)
		{
			var payload = new CommandPayload66 { Arguments = args };
			// Posts SetStripName rather than Execute; the target method differs per payload type,
			// so each dispatch method must name the one its payload exposes.
			Dispatcher.UIThread.Post(payload.SetStripName);
		}

		internal void DispatchCommand67(Dictionary<string, object> args)
		{
			var payload = new CommandPayload67 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand68(Dictionary<string, object> args)
		{
			var payload = new CommandPayload68 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand69(Dictionary<string, object> args)
		{
			var payload = new CommandPayload69 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand70(Dictionary<string, object> args)
		{
			var payload = new CommandPayload70 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}

		internal void DispatchCommand71(Dictionary<string, object> args)
		{
			var payload = new CommandPayload71 { Arguments = args };
			// Posts ApplyBankRename; the rename takes effect only when the UI thread reaches this
			// queued item.
			Dispatcher.UIThread.Post(payload.ApplyBankRename);
		}

		internal void DispatchCommand72(Dictionary<string, object> args)
		{
			var payload = new CommandPayload72 { Arguments = args };
			Dispatcher.UIThread.Post(payload.Execute);
		}
	}
}
