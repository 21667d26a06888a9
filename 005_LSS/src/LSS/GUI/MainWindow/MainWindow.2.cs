/*
 * Toolbar and menu actions of the main window, plus helpers that other code calls to redraw views,
 * react to scene edits and make default names. Most click handlers take the global write lock from
 * LockManager, hide the temporary top panel and then act. Each Avalonia event handler only
 * forwards to a matching On* method. Scene removal and scene changes go through command objects
 * run by the window or the application host, while preview redraws are throttled by a stopwatch
 * and a timer that posts back to the UI dispatcher.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using LSS.Data;
using FenbeRa.GUIUtils;
using LSS.GUI;
using LSS.GUI.MultiScenes;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using Timer = System.Timers.Timer;

namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow {
	/// <summary>
	/// Removes every scene that no SceneEffect in any show refers to. Removing a scene moves later
	/// scenes of the same bank down, so effects pointing past a removed scene get their index
	/// lowered too. Example: bank 0 has scenes 0 to 4, scenes 1 and 3 are unused, and an effect
	/// points at scene 4. Its count is 2, so it ends at scene 2.
	/// </summary>
	private void OnRemoveUnusedScenesButtonClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();
		
		List<SceneKey> scenesToRemove = new List<SceneKey>();
		
		// create a list of all scene addresses
		var banks = AppContext.WEBanks.Banks;
		// Scenes go into the list bank by bank, and from the highest index down inside each bank.
		// For a bank 0 with three scenes that gives (2,0), (1,0), (0,0), and the removal commands
		// below follow this order.
		for (int b = 0; b < banks.Count; b++) {
			var bank = banks[b];
			for (int s = bank.Scenes.Count - 1; s >= 0; s--) {
				scenesToRemove.Add(new SceneKey(s, b));
			}
		}

		// remove "occupied" scenes (scenes referenced by effects)
		var shows = AppContext.WEShows.Shows;
		foreach (var show in shows) {
			var effects = show.Timeline.GetEffects();
			foreach (var effect in effects) {
				if (effect.Effect is SceneEffect sceneEffect) {
					var addr = sceneEffect.SceneAddress;
					// The index only advances when nothing is removed, so the entry that slides
					// into slot i is checked too. All equal addresses are dropped, not just the
					// first.
					for (var i = 0; i < scenesToRemove.Count; ) {
						if (addr == scenesToRemove[i]) {
							scenesToRemove.RemoveAt(i);
							continue;
						}
						i++;
					}
				}
			}
		}

		// preparing multi command

		var multiCommand = new MultiCommand2();
		
		// analyze how to update scene effects after removing the scenes 
		foreach (var show in shows) {
			// for timeline remember the order of effects ass its relevant,
			// dictionary stores the address in timeline: count of scenes effect refers to, to remove from effect 
			Dictionary<int, int> effectUpdates = new Dictionary<int, int>();
			// Keys are the effect's position in GetEffects(), so the action depends on the effect
			// order of the timeline at the time it runs.
			for(int i = 0; i < show.Timeline.GetEffects().Count; i++) {
				var effect = show.Timeline.GetEffects()[i];
				if (effect.Effect is SceneEffect sceneEffect) {
					var addr = sceneEffect.SceneAddress;
					int countScenesWithLesserIndex = 0;
					
					// lesser by index, smaller in the order
					foreach (var sceneToRemove in scenesToRemove) {
						// Only removed scenes of the same bank with a smaller index shift this
						// address. Removed scenes after it leave it unchanged.
						if (sceneToRemove.BankIndexValue == addr.BankIndexValue && sceneToRemove.SceneIndexValue < addr.SceneIndexValue) {
							countScenesWithLesserIndex++;
						}
					}

					// Effects that need no shift are left out, and a show whose dictionary stays
					// empty gets no command at all.
					if (countScenesWithLesserIndex > 0) {
						effectUpdates.Add(i, countScenesWithLesserIndex);
					}
				}
			}
			
			// only adding if we have updates
			if (effectUpdates.Count > 0) {
				var addr = show.Timeline.Address;
				multiCommand.AddCommand(new DecreaseSceneIndexesAction(addr, effectUpdates));
			}
		}
		
		// finally remove scenes
		multiCommand.AddCommand(SceneCommandFactory.CreateRemoveScenesCommands(scenesToRemove));
		foreach (var sceneAddress in scenesToRemove) {
			multiCommand.AddCommand(new RemoveSceneCommand(sceneAddress));
		}
		// The selection action and the whole removal batch run as one MultiCommand2 named "Remove
		// unused scenes", with the selection action placed first.
		this.WindowContext.ExecuteCommand(new MultiCommand2(
			new SelectSceneAction3(-1, 0, false, true, false),
			multiCommand,
			true,
			"Remove unused scenes"
		), true);
	}

	private void removeUnusedScenesButton_OnClick(object? sender, RoutedEventArgs args) {
		OnRemoveUnusedScenesButtonClick();
	}

	/// <summary>
	/// Opens a MultiSceneWindow over the Background layer and then sets ChangesDetected, whether or
	/// not anything was edited in it.
	/// </summary>
	private void OnBackgroundClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();

		MultiSceneWindow backgroundWindow = new MultiSceneWindow(AppContext.WELayers.Background, "Background");
		backgroundWindow.OpenDialog(this, true);

		this.WindowContext.ChangesDetected = true;
	}

	private void backgroundButton_OnClick(object? sender, RoutedEventArgs args) {
		OnBackgroundClick();
	}
	
	private void OnResetClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();

		ResetWindowLayout();
	}

	private void resetWindowLayoutButton_OnClick(object? sender, RoutedEventArgs args) {
		OnResetClick();
	}

	/// <summary>
	/// The three layout handlers differ only in the file name passed to
	/// GetDefaultDockingSystemPath.
	/// </summary>
	private void OnLayout1Click() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();
		
		HideTemporaryTopPanel();

		DockManager dockingManager = DockAttachedProperties.GetTheDockManager(this);

		string fileName = GetDefaultDockingSystemPath("layout1");

		RestoreDockWindowsFromFile(fileName, false);
	}

	private void windowLayoutButton1_OnClick(object? sender, RoutedEventArgs args) {
		OnLayout1Click();
	}

	private void OnLayout2Click() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();
		
		HideTemporaryTopPanel();

		DockManager dockingManager = DockAttachedProperties.GetTheDockManager(this);

		string fileName = GetDefaultDockingSystemPath("layout2");

		RestoreDockWindowsFromFile(fileName, false);
	}

	private void windowLayoutButton2_OnClick(object? sender, RoutedEventArgs args) {
		OnLayout2Click();
	}

	private void OnLayout3Click() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();
		
		HideTemporaryTopPanel();

		DockManager dockingManager = DockAttachedProperties.GetTheDockManager(this);

		string fileName = GetDefaultDockingSystemPath("layout3");

		RestoreDockWindowsFromFile(fileName, false);
	}

	private void windowLayoutButton3_OnClick(object? sender, RoutedEventArgs args) {
		OnLayout3Click();
	}

	/// <summary>
	/// Copies the default rendering state, sets its visibility from the video preview dock window
	/// and assigns the copy back. A missing dock window counts as closed, so visibility is false.
	/// </summary>
	protected override void OnLayoutChanged() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		UpdateControls();
		var rc = AppContext.RenderingMachine.DefaultRC.CloneState();
		rc.isVisible = videoPreviewDockWindow?.IsOpened ?? false;
		AppContext.RenderingMachine.DefaultRC = rc;
	}
	
	/// <summary>
	/// If the preview settings panel is open, it handles the click and fullscreen is not toggled.
	/// </summary>
	private async void fullscreenButton_OnClick(object? sender, RoutedEventArgs args) {
		if (CallPreviewSettingsUCIfOpened()) {
			return;
		}

		await MainWindowModel.ToggleFullscreen();
	}
	
	/// <summary>
	/// Leaving edit mode hides the top bars, shows the grid, and clears and re-renders each show
	/// preview. Entering edit mode brings the bars back and refreshes the shows list if its dock
	/// window exists.
	/// </summary>
	private void ToggleEditMode() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();
		if (AppContext.EditMode) {
			AppContext.EditMode = false;
			AppContext.IsMainTopBarsVisible = false;
			AppContext.ShowsGrid = true;
			var data = AppContext.WEShows;
			foreach (var show in data.Shows) {
				if (show.PreviewImage != null) {
					show.ClearPreviewImage();
				}
				show.RenderPreview(true);
			}
		} else {
			AppContext.EditMode = true;
			AppContext.IsMainTopBarsVisible = true;
			AppContext.ShowsGrid = false;
			if (showsDockWindow != null) {
				showsDockWindow.ShowsUC.UpdateControls();
			}
		}
	}

	private async void editModeButton_OnClick(object? sender, RoutedEventArgs args) {
		if (CallPreviewSettingsUCIfOpened()) {
			return;
		}

		await MainWindowModel.ToggleEditMode();
	}
	
	private void OnAboutClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();

		ShowAboutWindow();
	}

	private void aboutButton_OnClick(object? sender,  RoutedEventArgs args) {
		OnAboutClick();
	}
	
	private void OnHelpClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();

		string url = "index.html";
		GUIUtils.OpenUrl(url, this);
	}

	private void helpButton_OnClick(object? sender,  RoutedEventArgs args) {
		OnHelpClick();
	}
	
	private void OnFeedbackClick() {
		using DisposableLock2 wl = LockManager.Instance.WriteLock();

		HideTemporaryTopPanel();

		ShowFeedbackWindow();
	}

	private void feedbackButton_OnClick(object? sender,  RoutedEventArgs args) {
		OnFeedbackClick();
	}
	
	/// <summary>
	/// Redraws only when there is an active timeline control and it is visible.
	/// </summary>
	public void RedrawTimeline() {
		TimelineUC? timelineUC = MainWindowModel.ActiveTimelineUC;
		if (timelineUC != null) {
			if (timelineUC.IsVisible) {
				timelineUC.Redraw();
			}
		}
	}

	/// <summary>
	/// Throttles redraws. The first call starts the stopwatch, and later calls made within
	/// redrawPreviewMinDelay ms of the last redraw return without drawing. A call that does draw
	/// restarts the stopwatch and starts a 100 ms timer, which gives one more redraw after a burst
	/// of skipped calls.
	/// </summary>
	public void RedrawPreviews() {
		// 	just avoid redrawing when it happens being too often
			if(redrawPreviewStopwatch.IsRunning == false) {
				redrawPreviewStopwatch.Start();
			} 
			
			if(redrawPreviewStopwatch.ElapsedMilliseconds < redrawPreviewMinDelay)  {
				return;
			}
		redrawPreviewTimer.Stop();
		redrawPreviewStopwatch.Restart();
		if (this.PreviewUC != null && this.PreviewUC.IsVisible) {
			this.PreviewUC.Redraw();
		}

		if (this.VideoPreviewUC != null && this.VideoPreviewUC.IsVisible) {
			this.VideoPreviewUC.Redraw();
		}
		

		if (redrawPreviewTimer != null) {
			redrawPreviewTimer = new Timer();
			redrawPreviewTimer.Interval = 100;
			redrawPreviewTimer.Elapsed += redrawPreviewTimer_Elapsed;
		}
		
		redrawPreviewTimer.Start();		
	}

	/// <summary>
	/// Timer events fire off the UI thread, so the redraw is posted to the UI dispatcher under the
	/// write lock. The window is looked up through ApplicationHost, and the timer is stopped first
	/// so that each start gives a single redraw.
	/// </summary>
	private static void redrawPreviewTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e) {
		UiDispatcher.PostWithWriteLock(
			state => {
				var mainWindow = ApplicationHost.GetInstance().Context.MainWindow as MainWindow;
				if (mainWindow == null) {
					return;
				}
				mainWindow.redrawPreviewTimer.Stop();
				if (mainWindow.PreviewUC != null && mainWindow.PreviewUC.IsVisible) {
					mainWindow.PreviewUC.Redraw();
				}

				if (mainWindow.VideoPreviewUC != null && mainWindow.VideoPreviewUC.IsVisible) {
					mainWindow.VideoPreviewUC.Redraw();
				}
			},
			null);
	}

	/// <summary>
	/// Rebuilds the bank's preview image for the scene, then resets the previews of timeline
	/// effects whose Scene is this same object. Shows without a timeline control are skipped, and
	/// each other timeline control is redrawn.
	/// </summary>
	public override void OnScenePreview(SceneKey sceneAddr)
	{		
		var scene = AppContext.Workspace.FindSceneByAddress(sceneAddr);
		//update preview in banks window
		if (BanksUC != null) {
			var banks = AppContext.Workspace.WEBanks.Banks;
			SceneBank bk = banks[sceneAddr.BankIndexValue];
			var sceneInBank = bk.Scenes[sceneAddr.SceneIndex];
			if (sceneInBank.PreviewImage != null) {
				sceneInBank.ReleasePreviewImage();
			}
			sceneInBank.UpdateScenePreview(true);
		}

		//update timelines and shows
		if (ShowsUC != null) {
			var shows = AppContext.Workspace.WEShows.Shows;
			foreach(var show in shows) {
					var timelineUC = AppContext.GetTimelineUCForTimeline(show.Timeline);
					if (timelineUC == null) {
						continue;
					}
					foreach(var effect in show.Timeline.GetEffects()) {
						if (effect.Effect is SceneEffect) {
							var se = effect.Effect as SceneEffect;
							if (se.Scene == scene) {
								timelineUC.ResetPreview(effect);
							}
						}
					}
					timelineUC.Redraw();
			}
		}
	}

	/// <summary>
	/// Records the change as an undoable ChangeSceneCommand named after the new scene. It is
	/// started through the host without being awaited.
	/// </summary>
	public override void OnSceneChanged(SceneKey sceneAddr, Scene origScene, Scene newScene) {
		ChangeSceneCommand cc = new ChangeSceneCommand(sceneAddr, origScene, newScene, false, $"Change {newScene.Name}");		
		ApplicationHost.GetInstance().ExecuteCommandAsync(cc, true);
	}

	/// <summary>
	/// Takes the largest trailing number among bank names that start with "Bank" (case-insensitive)
	/// and adds one. Example: "Bank 2", "bank10" and "Foo 7" give 10, so the result is "Bank 11".
	/// With no matching bank the result is "Bank 1".
	/// </summary>
	public string GenerateUniqueBankName() {
		int maxIndex = 0;
		foreach (var bank in AppContext.WEBanks.Banks) {
			if (!Regex.IsMatch(bank.Name, "^Bank", RegexOptions.IgnoreCase)) {
				continue;
			}
			var index = GetSuffixNumber(bank.Name);
			if (index != null && maxIndex < index) {
				maxIndex = index.Value;
			}
		}
		return "Bank " + (maxIndex + 1);
	}

	/// <summary>
	/// Only the selected bank is scanned. The prefix is joined to the number as given with no
	/// space, and it does not need to match the listed name patterns.
	/// </summary>
	public string GenerateUniqueSceneName(string preffixName) {
		int maxIndex = 0;
		foreach (var scene in AppContext.SelectedBank.Scenes) {
			if (!Regex.IsMatch(scene.Name, "^(Scene|Strip scene|Video scene|Multi scene)", RegexOptions.IgnoreCase)) {
				continue;
			}
			var index = GetSuffixNumber(scene.Name);
			if (index != null && maxIndex < index) {
				maxIndex = index.Value;
			}
		}
		return preffixName + (maxIndex + 1);
	}

	/// <summary>
	/// Works the same way as bank naming, for names that start with "Show".
	/// </summary>
	public string GenerateUniqueShowName() {
		int maxIndex = 0;
		foreach (var show in AppContext.WEShows.Shows) {
			if (!Regex.IsMatch(show.Name, "^Show", RegexOptions.IgnoreCase)) {
				continue;
			}
			var index = GetSuffixNumber(show.Name);
			if (index != null && maxIndex < index) {
				maxIndex = index.Value;
			}
		}
		return "Show " + (maxIndex + 1);
	}

	// Method to extract the suffix number from a given string
	private static int? GetSuffixNumber(string input) {
		if (string.IsNullOrEmpty(input)) {
			return null;
		}

		Match match = Regex.Match(input, @"(\d+)$");

		if (match.Success) {
			if (int.TryParse(match.Value, out int number)) {
				return number;
			}
		}

		return null;
	}

	/// <summary>
	/// Modal Yes/No/Cancel prompt centred on this window, with Yes as the default button. The
	/// result is returned to the caller as it comes back.
	/// </summary>
	private async Task<ButtonResult> ShowQuestionDialogToSave() {
		var mb = MessageBoxManager.GetMessageBoxCustom(new MessageBoxCustomParams {
			ButtonDefinitions = new List<ButtonDefinition> {
				new ButtonDefinition { Name = "Yes", IsDefault = true, Type = ButtonType.Primary},
				new ButtonDefinition { Name = "No", IsCancel = true },
				new ButtonDefinition { Name = "Cancel", IsCancel = true }
			},
			ContentTitle = "Prompt",
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			ContentMessage = "Do you want to save the current session before exiting?",
			Icon = Icon.Question,
			Wrapping = true,
			ShowInCenter = true
		});
		var result = await mb.ShowWindowDialogAsync(this);
		return result;
	}

	// display the inactive overlay
	public override void OnUnactivateByOpeningDialogWindow() {
		var window = this as MainWindow;
		window.inactiveOverlay.IsVisible = true;
	}

	// remove the inactive overlay
	public override void OnActivateByClosingDialogWindow() {
		var window = this as MainWindow;
		window.inactiveOverlay.IsVisible = false;
	}

}
