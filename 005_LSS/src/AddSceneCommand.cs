global using AddSceneStartStopCommand = AddSceneCommand;
global using AddSceneCommands = AddSceneCommand;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using System.Collections.Generic;

/// <summary>
/// Command that adds a start or stop command to a scene.
/// </summary>
public sealed class AddSceneCommand : IEditCommand
{
    #region Fields
    private ChannelKind mSceneModifiedLogicType;
    private IEditCommand? mModifiedObject;
    /// <summary>
    /// Starts Unset, the same state Clear restores.
    /// </summary>
    private SceneAddress mBank = SceneAddress.Unset;
    #endregion

    #region Properties
    /// <summary>
    /// Returns the type name.
    /// </summary>
    public override string TypeName => "AddSceneCommand";

    /// <summary>
    /// Returns the action type.
    /// </summary>
    public override ActionKind ActionType => ActionKind.Edit;
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor used for serialization only.
    /// </summary>
    public AddSceneCommand() { }

    /// <summary>
    /// Instantiates a new undo command object.
    /// </summary>
    /// <param name="bank">Address of the scene.</param>
    /// <param name="sceneLogicType">Command list the object is added to.</param>
    /// <param name="object">Object being added.</param>
    public AddSceneCommand(SceneAddress bank, ChannelKind sceneLogicType, IEditCommand? @object)
    {
        mBank = bank;
        mSceneModifiedLogicType = sceneLogicType;
        mModifiedObject = @object;
    }
    #endregion

    /// <summary>
    /// Clears the existing info.
    /// </summary>
    public override void Clear()
    {
        mBank = SceneAddress.Unset;
        mSceneModifiedLogicType = default;
        mModifiedObject = default;
    }

    /// <summary>
    /// Copys the specified action.
    /// </summary>
    /// <param name="action">Action to copy.</param>
    public override void Copy(IEditCommand action)
    {
        Clear();

        // Throws InvalidCastException if action is not an AddSceneCommand.
        var addSceneCommand = (AddSceneCommand)action;
        mBank = addSceneCommand.mBank;
        mSceneModifiedLogicType = addSceneCommand.mSceneModifiedLogicType;
        // Deep-clones the stored object so this command never shares it with the source. A null
        // object stays null.
        mModifiedObject = addSceneCommand.mModifiedObject == null ? null : addSceneCommand.mModifiedObject.Clone();
    }

    /// <summary>
    /// Clones the this instance.
    /// </summary>
    /// <returns>A new IEditCommand with properties matching this instance.</returns>
    public override IEditCommand Clone()
    {
        // Goes through Copy, so the clone gets its own copy of the stored object.
        var action = new AddSceneCommand();
        action.Copy(this);

        return action;
    }

    /// <summary>
    /// Performs the action based on current settings.
    /// </summary>
    /// <param name="settings">Current action context.</param>
    public override void Execute(ActionContext settings)
    {
        // mBank must resolve to a scene in WEBanks, because the result is used without a null
        // check.
        SceneItem scene = settings.WEBanks.FindScene(mBank);

        // Each run adds a fresh clone, so repeated runs never put the same instance into a list
        // twice and the stored object stays unchanged. Any other kind adds nothing.
        if (mSceneModifiedLogicType == ChannelKind.StartCommand)
        {
            ((ICollection<CommandSlot>)scene.StartCommands).Add(new CommandSlot(mModifiedObject!.Clone()));

            // ui refresh
            LSSWindow? scenesPanel = settings.FindOpenedWindowByType(typeof(SceneStartCommandsWindow));

            // The window is refreshed only when it is open.
            if (scenesPanel != null)
                scenesPanel.UpdateControls();

            MainView? mainView = settings.NewMainWindow;

            // Docked panels refresh only when the main view's owner is a ShellWindow with an
            // active view.
            if (mainView != null)
            {
                (mainView.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
        else if (mSceneModifiedLogicType == ChannelKind.StopCommand)
        {
            ((ICollection<CommandSlot>)scene.StopCommands).Add(new CommandSlot(mModifiedObject!.Clone()));

            // ui refresh
            LSSWindow? scenesPanel = settings.FindOpenedWindowByType(typeof(SceneEndCommandsWindow));

            if (scenesPanel != null)
                scenesPanel.UpdateControls();

            MainView? mainView = settings.NewMainWindow;

            if (mainView != null)
            {
                (mainView.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
