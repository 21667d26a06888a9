/*
 * Selects keyboard bindings by their positions in the KeyboardCommandList control and pushes that
 * selection into every window context that is present. The command stores a list of indices and a
 * flag. Execute turns the indices into KeyBinding objects and drops any that are out of range. It
 * then calls SelectOnly or Select on the last opened window, the new main window and the active
 * view of the new shell window, and refreshes each UI in its own way. Copy and Clone rebuild the
 * index list, so a copy does not share its list with the source.
 */
using System.Collections.Generic;
using LSS;
using LSS.GUI;

namespace LSS.Commands.Controls.Keyboards;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SelectKeyboardCommand : EditAction
{
    /// <summary>
    /// Makes Execute call SelectOnly instead of Select. The constructors that take indices default
    /// it to true, while the parameterless constructor and Clear leave it false.
    /// </summary>
    private bool _selectOnly;
    private List<int> _indices = new List<int>();
    
    public SelectKeyboardCommand()
    {
    }

    public SelectKeyboardCommand(int index, bool selectOnly = true)
    {
        _selectOnly = selectOnly;
        _indices.Add(index);
    }
    
    /// <summary>
    /// Copies the entries instead of keeping the caller's list, so later changes to that list do
    /// not change the command.
    /// </summary>
    public SelectKeyboardCommand(List<int> indices, bool selectOnly = true)
    {
        _selectOnly = selectOnly;

        foreach (var entry in indices)
        {
            _indices.Add(entry);
        }
    }
    
    #region Command overrides
    
    public override string TypeName => "SelectKeyboardCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _selectOnly = false;
        _indices.Clear();
    }
    
    public override void Copy(EditAction command)
    {
        // Clear runs first so that indices from an earlier state are not kept alongside the copied
        // ones. The cast throws if command is not a SelectKeyboardCommand.
        Clear();
        
        var scCommand = (SelectKeyboardCommand) command;
        _selectOnly = scCommand._selectOnly;

        foreach (var entry in scCommand._indices)
        {
            _indices.Add(entry);
        }
    }
    
    public override EditAction Clone()
    {
        var toRet = new SelectKeyboardCommand();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // Without a KeyboardCommandList there is nothing to resolve the indices against, so the
        // method returns before any window is touched.
        var controlService = executor.WEControls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;

        if (controlService == null)
            return;
    
        var kbdCommands = new List<KeyBinding>();

        // Indices outside 0..Count-1 are skipped without error. With three key commands, the
        // indices 0, 5, -1 and 2 give the bindings at 0 and 2.
        foreach (var index in _indices)
        {
            if ((0 <= index) && (index < controlService.KeyCommands.Count))
                kbdCommands.Add(controlService.KeyCommands[index]);
        }
            
        if (executor.LastOpenedWindow != null)
        {
            var winCtx = executor.LastOpenedWindow.WindowContext;
            
            if (_selectOnly)
                winCtx.SelectOnly(kbdCommands);
            else
                winCtx.Select(kbdCommands);
            
            // The last opened window refreshes through UpdateControls. The new main window below
            // refreshes its shell's dock widgets, and the shell view gets no refresh call here.
            executor.LastOpenedWindow.UpdateControls();
        }

        var newWindow = executor.NewMainWindow;

        if (newWindow != null)
        {
            var winCtx = newWindow.WindowContext;
            
            if (_selectOnly)
                winCtx.SelectOnly(kbdCommands);
            else
                winCtx.Select(kbdCommands);
            
            var shWindow = newWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
            shWindow?.ActiveView?.RefreshAllDockWidgets();
        }
        
        var shellView = executor.NewShellWindow?.ActiveView;
        
        if (shellView != null)
        {
            var winCtx = shellView.WindowContext;
            
            if (_selectOnly)
                winCtx.SelectOnly(kbdCommands);
            else
                winCtx.Select(kbdCommands);
        }
    }
    #endregion
}
