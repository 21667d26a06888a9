using Avalonia.Collections;

using ReactiveUI;
using System;
using System.Linq;

/// <summary>
/// Selects scene in multiscene form
/// NOTE: '-1' means no selection
/// </summary>
public sealed class SelectSceneCommand2 : IEditCommand {
	#region Constructors

	/// <summary>
	/// Construction.
	/// </summary>
	public SelectSceneCommand2() {
		// Selection changes are kept out of statistics.
		this.IncludeInStatistics = false;
	}

	/// <summary>
	/// Construction
	/// </summary>
	/// <param name="sceneIndex">Scene index</param>
	public SelectSceneCommand2(int sceneIndex) {
		this.IncludeInStatistics = false;
		// The index is not range-checked here. An out-of-range value clears the selection when
		// executed.
		this._sceneIndex = sceneIndex;
	}
	#endregion Constructors

	#region Properties

	/// <summary>
	/// Action type identifier.
	/// </summary>
	public override string TypeName => "SelectMultisceneScene";

	/// <summary>
	/// Action name to be displayed in the GUI.
	/// </summary>
	public override string DisplayName => "Select scene";

	/// <summary>
	/// Action type group.
	/// </summary>
	public override ActionKind ActionType => ActionKind.Select;

	/// <summary>
	///	Scene index
	/// </summary>
	public int SceneIndex {
		get => this._sceneIndex;
		set {
			if (this._sceneIndex == value)
				return;
			this._sceneIndex = value;
			this.RaisePropertyChanged("SceneIndex");
			// SceneIndexReadonly is one-based, e.g. index 2 displays as 3 and -1 as 0.
			this.RaisePropertyChanged("SceneIndexReadonly");
		}
	}

	/// <summary>
	///	Scene index readonly value
	/// </summary>
	public int SceneIndexReadonly => this._sceneIndex + 1;
	#endregion Properties

	#region Methods

	/// <summary>
	/// Clones this action.
	/// </summary>
	/// <returns>Cloned action object</returns>
	public override IEditCommand Clone() {
		var act = new SelectSceneCommand2();

		// Copy carries both the target and the original index, so the clone can undo as well.
		act.Copy(this);

		return act;
	}

	/// <summary>
	/// Clears action data
	/// </summary>
	public override void Clear() {
		base.Clear();

		// -1 in both fields means no selection and nothing to restore.
		this._sceneIndex = -1;
		this._origIndex = -1;
	}

	/// <summary>
	/// Generates an automatic description for this action, explaining what the action does.
	/// Derived classes should overload this method.
	/// </summary>
	/// <param name="context">Action context</param>
	/// <returns>The automatic description for this action</returns>
	public override string GenerateDescription(ActionContext context) {
		if (this._sceneIndex == -1)
			return "Unselect scene";

		var bank = context.SelectedBank;
		// An index beyond the context's selected bank is described the same as an explicit
		// unselect.
		if (this._sceneIndex < 0 || bank.Scenes.Count <= this._sceneIndex)
			return "Unselect scene";

		return bank.Scenes[this._sceneIndex].Name;
	}

	/// <summary>
	/// Copies data from the given action.
	/// Derived classes should overload this method.
	/// </summary>
	/// <param name="action">Action object</param>
	public override void Copy(IEditCommand action) {
		// Copy base class data
		base.Copy(action);

		// Cast action object
		var selSceneAct = action as SelectSceneCommand2;

		this._sceneIndex = selSceneAct._sceneIndex;
		this._origIndex = selSceneAct._origIndex;
	}

	/// <summary>
	/// Executes this action.
	/// </summary>
	public override void Execute(ActionContext context) {
		// Get Multiscene window
		var multiSceneView = context.LastOpenedShellView as LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView;

		// The new window
		if (multiSceneView != null) {
			// Without a workspace nothing changes.
			var workspace = multiSceneView.Workspace;
			if (workspace == null)
				return;

			var banks = workspace.Banks;

			SceneItem scene = null;

			// Try to set the scene selection
			if (0 <= this._sceneIndex && workspace.SelectedBankIndex >= 0 && workspace.SelectedBankIndex < banks.Count) {
				var selBank = banks[workspace.SelectedBankIndex];

				if (this._sceneIndex < selBank.Scenes.Count)
					scene = selBank.Scenes[this._sceneIndex];
			}

			// Set selected banks index
			workspace.SelectedBankScene = scene;
		}
		// The old window
		else {
			// Get Multi scene window object
			var multiSceneWindow = context.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
			var multiSceneWindowModel = multiSceneWindow.MultiSceneWindowModel;

			var selBank = multiSceneWindowModel.SelectedBank;

			// Try to select scene
			SceneItem scene = null;
			var scenes = selBank.Scenes;
			// An out-of-range index selects nothing.
			if (0 <= this._sceneIndex && this._sceneIndex < scenes.Count)
				scene = scenes[this._sceneIndex];

			// Select index
			multiSceneWindowModel.SelectedScene = scene;
		}
	}

	/// <summary>
	/// Executes this action inverting the settings.
	/// </summary>
	public override void InvExecute(ActionContext context) {
		// Get Multiscene window
		var multiSceneView = context.LastOpenedShellView as LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView;

		// The new window
		if (multiSceneView != null) {
			// Mirrors Execute but applies _origIndex, the selection captured by RememberOrigValue.
			var workspace = multiSceneView.Workspace;
			if (workspace == null)
				return;

			var banks = workspace.Banks;

			SceneItem scene = null;

			// Try to set the scene selection
			if (0 <= this._origIndex && workspace.SelectedBankIndex >= 0 && workspace.SelectedBankIndex < banks.Count) {
				var selBank = banks[workspace.SelectedBankIndex];

				if (this._origIndex < selBank.Scenes.Count)
					scene = selBank.Scenes[this._origIndex];
			}

			// Set selected banks index
			workspace.SelectedBankScene = scene;
		}
		// The old window
		else {
			// Get Multi scene window object
			var multiSceneWindow = context.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
			var multiSceneWindowModel = multiSceneWindow.MultiSceneWindowModel;

			var selBank = multiSceneWindowModel.SelectedBank;

			// Try to select scene
			SceneItem scene = null;
			var scenes = selBank.Scenes;
			if (0 <= this._origIndex && this._origIndex < scenes.Count)
				scene = scenes[this._origIndex];

			// Select index
			multiSceneWindowModel.SelectedScene = scene;
		}
	}

	/// <summary>
	/// Used this method to update GUI elements necessary after the execution.
	/// </summary>
	/// <param name="context">Action context</param>
	public override void ExecuteCore(ActionContext context) {
		// Runs after Execute or InvExecute to refresh controls and resync the preview time.
		context.MainOpenedWindow?.UpdateControls();

		var mainView = context.NewMainWindow;
		if (mainView != null)
			mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetDesContext().GetPreviewTime();
	}

	/// <summary>
	/// Stores the original value of the settings which are about to be changed in this action.
	/// </summary>
	public override void RememberOrigValue(ActionContext context) {
		// Get Multiscene window object
		var multiSceneView = context.LastOpenedShellView as LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView;

		// The new window
		if (multiSceneView != null) {
			var workspace = multiSceneView.Workspace;
			if (workspace == null)
				return;

			var banks = workspace.Banks;

			// Reset first, so a missing scene or bad bank index records "no selection" for undo.
			this._origIndex = -1;

			// Try to set Selected scene index
			if (workspace.SelectedBankScene != null && workspace.SelectedBankIndex >= 0 && workspace.SelectedBankIndex < banks.Count) {
				var selBank = banks[workspace.SelectedBankIndex];

				this._origIndex = selBank.IndexOfScene(workspace.SelectedBankScene);
			}
		}
		// The old window
		else {
			// Get Multi scene window object
			var multiSceneWindow = context.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
			var multiSceneWindowModel = multiSceneWindow.MultiSceneWindowModel;

			var selBank = multiSceneWindowModel.SelectedBank;

			// Try to select scene index
			this._origIndex = (multiSceneWindowModel.SelectedScene != null ? selBank.IndexOfScene(multiSceneWindowModel.SelectedScene) : -1);
		}
	}

	/// <summary>
	/// Copies the original data into the given action.
	/// </summary>
	/// <param name="oAction">Action object</param>
	public override bool CopyOrigValue(IEditCommand oAction) {
		// Only a command with the same TypeName is accepted. On a mismatch _origIndex is left
		// unchanged and false is returned.
		if (!this.CompareProperty(oAction))
			return false;

		var action = (SelectSceneCommand2)oAction;

		// Takes over the other command's original index, so undoing this restores what that
		// command recorded.
		this._origIndex = action._origIndex;

		return true;
	}

	/// <summary>
	/// Compares to the given action.
	/// </summary>
	/// <param name="oAction">Action object</param>
	/// <returns>True if this and the action object are the same, False if they are not</returns>
	public override bool CompareProperty(IEditCommand oAction)
		=> oAction.TypeName == this.TypeName;
	#endregion Methods

	#region Fields

	/// <summary>
	/// Scene index
	/// </summary>
	private int _sceneIndex = -1;

	/// <summary>
	/// Original index
	/// </summary>
	private int _origIndex = -1;
	#endregion Fields
}
