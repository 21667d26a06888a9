using System;
using System.Collections.Generic;
using LSS.GUI;
using LSS.GUI.Scenes;
using FenbeRa.MIDI;
using FenbeRa.Xml;
using System.Linq;

#nullable enable
/// <summary>
/// Removes start or stop commands from a scene in the current command context.
/// </summary>
public sealed class RemoveSceneCommand : IEditCommand
{
    private ChannelKind _listType;
    private SceneAddress _sceneAddress = SceneAddress.ZeroAddress;
    private List<Int32> _indices = new List<Int32>();

    /// <summary>
    /// Default Constructor
    /// </summary>
    public RemoveSceneCommand()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sceneAddress">Address of the scene.</param>
    /// <param name="listType">List type for removing.</param>
    /// <param name="indices">Indexes of selected items.</param>
    public RemoveSceneCommand(SceneAddress sceneAddress, ChannelKind listType, List<Int32> indices) : base()
    {
        _sceneAddress = sceneAddress;
        _listType = listType;

        // Indices are stored highest first, so each RemoveAt leaves the positions of the smaller
        // pending indices unchanged. Example: {1, 3} removes 3 and then 1.
        var reversedOrderSelectedItemIndexes =
            from selectedItemIndex in indices
            orderby selectedItemIndex descending
            select selectedItemIndex;

        foreach (int selectedItemIndex in reversedOrderSelectedItemIndexes)
        {
            _indices.Add(selectedItemIndex);
        }
    }

    /// <summary>
    /// Type name.
    /// </summary>
    public override String TypeName
    {
        get
        {
            return "RemoveSceneCommand";
        }
    }

    /// <summary>
    /// Action Type
    /// </summary>
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    /// <summary>
    /// Clear method.
    /// </summary>
    public override void Clear()
    {
        _indices.Clear();
    }

    /// <summary>
    /// Copy method.
    /// </summary>
    /// <param name="cmd">Command to be copied.</param>
    public override void Copy(IEditCommand cmd)
    {
        // Copies the index list element by element, so the clone does not share a list with the
        // source.
        Clear();
        RemoveSceneCommand rsCmd = (RemoveSceneCommand)cmd;
        _sceneAddress = rsCmd._sceneAddress;
        _listType = rsCmd._listType;

        foreach (int rsCmdInd in rsCmd._indices)
        {
            _indices.Add(rsCmdInd);
        }
    }

    /// <summary>
    /// Method that clones this instance and returns the clone.
    /// </summary>
    /// <returns>The clone</returns>
    public override IEditCommand Clone()
    {
        RemoveSceneCommand retValue = new RemoveSceneCommand();
        retValue.Copy(this);
        return retValue;
    }

    /// <summary>
    /// It removes the selected commands from the scene. Warning: This method does not follow the Command Pattern.
    /// </summary>
    /// <param name="ctx">Context where the command will be executed.</param>
    public override void Execute(ActionContext ctx)
    {
        // No inverse is defined here; the removed items are not kept, so this edit cannot be
        // reverted by this command.
        SceneItem scene = ctx.WEBanks.GetSceneByAddress(_sceneAddress);

        if (_listType == ChannelKind.StartCommands)
        {
            // Duplicate indices remove two different items, and an index past the end throws after
            // earlier removals have already happened.
            foreach (var ind in _indices)
            {
                scene.StartCommands.RemoveAt(ind);
            }

            LSSWindow? sceneWindow = ctx.GetWindowByType(typeof(SceneStartCommandsWindow));
            if (sceneWindow != null)
            {
                sceneWindow.UpdateControls();
            }
            var currMainWindow = ctx.NewMainWindow;
            if (currMainWindow != null)
            {
                var shellWindow = currMainWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                shellWindow?.ActiveView?.RefreshAllDockWidgets();
            }
        }
        else if (_listType == ChannelKind.EndCommands)
        {
            foreach (var ind in _indices)
            {
                scene.StopCommands.RemoveAt(ind);
            }

            LSSWindow? sceneWindow = ctx.GetWindowByType(typeof(SceneEndCommandsWindow));
            if (sceneWindow != null)
            {
                sceneWindow.UpdateControls();
            }
            var currMainWindow = ctx.NewMainWindow;
            if (currMainWindow != null)
            {
                var shellWindow = currMainWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                shellWindow?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
