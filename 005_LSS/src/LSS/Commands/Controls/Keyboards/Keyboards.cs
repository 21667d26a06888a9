/*
 * Five edit commands that change the key commands of the workspace's KeyboardController: add,
 * replace, assign a learned key, remove, and select. Each finds the controller through the
 * workspace controls, edits it, then refreshes the old ControlsWindow if open and the dock widgets
 * of the new shell's active view. Every Clone builds an empty instance and calls Copy, and every
 * Copy clears first, then copies or clones the source state, so clones never share a
 * KeyboardCommand with the original.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Input;

using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

using FenbeRa.Xml;

namespace LSS.Commands.Controls.Keyboards
{
    public sealed partial class AddKeyboardCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "AddKeyboardCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public AddKeyboardCommand() { }

        /// <summary>
        /// The command is stored as given; Execute adds a clone, so the stored item is never placed
        /// in the controller and the command can run again.
        /// </summary>
        public AddKeyboardCommand(KeyboardCommand kc)
        {
            item = kc;
        }

        // Public functions
        public override void Clear()
        {
            item = null;
        }

        public override void Copy(IEditCommand src)
        {
            this.Clear();
            AddKeyboardCommand cmd = (AddKeyboardCommand)src;
            // Unlike ChangeKeyboardCommand, this copy assumes the source item is non-null.
            item = cmd.item.CloneItem();
        }

        public override IEditCommand Clone()
        {
            AddKeyboardCommand cmd = new AddKeyboardCommand();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            EditControls cm = ctx.Workspace.WEControls;
            // FindControl is cast with as; without a KeyboardController in the workspace o is null
            // and the next call throws.
            KeyboardController o = cm.FindControl(typeof(KeyboardController)) as KeyboardController;
            o.AddKeyCommand(item.CloneItem());

            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            // The null-conditional call skips the refresh when the controls window is not open.
            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }

        // Private variables
        private KeyboardCommand item;
    }

    public sealed class ChangeKeyboardCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "ChangeKeyboardCommand";
        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public ChangeKeyboardCommand()
        {
        }

        /// <summary>
        /// vri becomes the position that Execute replaces.
        /// </summary>
        public ChangeKeyboardCommand(int index, int vri, KeyboardCommand kc)
        {
            this.dst_i = vri;
            item = kc;
        }

        // Private variables
        private KeyboardCommand item;
        /// <summary>
        /// -1 marks a command with no target position yet.
        /// </summary>
        private int dst_i = -1;

        // Public functions
        public override void Clear()
        {
            dst_i = -1;
            item = null;
        }

        public override void Copy(IEditCommand src)
        {
            this.Clear();

            ChangeKeyboardCommand cmd = (ChangeKeyboardCommand)src;
            dst_i = cmd.dst_i;

            // A null item stays null rather than being cloned.
            item = cmd.item != null ? cmd.item.CloneItem() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeKeyboardCommand cmd = new ChangeKeyboardCommand();
            cmd.Copy(this);

            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            EditControls cm = ctx.Workspace.WEControls;
            KeyboardController o = cm.FindControl(typeof(KeyboardController)) as KeyboardController;
            // dst_i must be a valid position in the controller and item non-null, or this call
            // fails.
            o.ReplaceKeyCommand(dst_i, item.CloneItem());

            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    public sealed class LearnKeyboardCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "LearnKeyboardCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public LearnKeyboardCommand()
        {
        }

        /// <summary>
        /// index is the position in KeyCommands whose key is set when the command runs.
        /// </summary>
        public LearnKeyboardCommand(int index, Key key)
        {
            this.dst_i = index;
            this.key = key;
        }

        // Private variables
        private Key key;
        private int dst_i = -1;

        // Public functions
        public override void Clear()
        {
            dst_i = -1;
            key = Key.None;
        }

        public override void Copy(IEditCommand src)
        {
            this.Clear();

            LearnKeyboardCommand cmd = (LearnKeyboardCommand)src;
            this.dst_i = cmd.dst_i;
            this.key = cmd.key;
        }

        public override IEditCommand Clone()
        {
            LearnKeyboardCommand cmd = new LearnKeyboardCommand();
            cmd.Copy(this);

            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            EditControls cm = ctx.Workspace.WEControls;
            KeyboardController o = cm.FindControl(typeof(KeyboardController)) as KeyboardController;
            // The existing command is taken by index and changed in place rather than replaced.
            KeyboardCommand kcmd = o.KeyCommands[dst_i];

            kcmd.Key = key;

            AppController ac = ctx.AppController;
            // The learner tracks commands still waiting for a key press.
            KeyboardLearner kp = ac.ControlMachine.GetInterface(typeof(KeyboardLearner)) as KeyboardLearner;

            // With more than one pending command only this one is dropped, e.g. 3 pending leave 2;
            // with one left the whole list is cleared, ending learning.
            if (kp.LearningKeyCommands.Count > 1) kp.RemoveLearningCommand(kcmd);
            else kp.ClearLearningCommands();
        }

        /// <summary>
        /// Holds the window and dock refresh separately from the model change done in Execute.
        /// </summary>
        public override void ExecuteCore(ActionContext ctx)
        {
            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    public sealed class RemoveKeyboardCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "RemoveKeyboardCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        // Private variables
        private List<int> _indiceList = new List<int>();

        // Public constructors
        public RemoveKeyboardCommand()
        {
        }

        /// <summary>
        /// For example [1, 4, 2] is stored as [4, 2, 1]; duplicates are kept, so [2, 2] removes two
        /// entries.
        /// </summary>
        public RemoveKeyboardCommand(List<int> indiceList)
        {
            //Removal of control keys must be done from the largest index to the lowest index otherwise indices are displaced
            List<int> l = indiceList.OrderByDescending(o => o).ToList();
            foreach (int i in l) _indiceList.Add(i);
        }

        // Public functions
        public override void Clear()
        {
            _indiceList.Clear();
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            RemoveKeyboardCommand cmd = (RemoveKeyboardCommand)src;
            // The source list is already sorted, so copying in order keeps the descending rule.
            foreach (int i in cmd._indiceList) _indiceList.Add(i);
        }

        public override IEditCommand Clone()
        {
            RemoveKeyboardCommand cmd = new RemoveKeyboardCommand();
            cmd.Copy(this);

            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            EditControls cm = ctx.Workspace.WEControls;
            KeyboardController o = cm.FindControl(typeof(KeyboardController)) as KeyboardController;

            // Depends on the descending order set by the constructor; each removal then leaves the
            // smaller indices still pointing at their original entries.
            foreach (int i in _indiceList)
                o.RemoveKeyCommandAt(i);

            LSSWindow cantrolsWindow = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            cantrolsWindow?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    public sealed class SelectKeyboardCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "SelectKeyboardCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        // Private variables
        private bool sel;
        /// <summary>
        /// Positions in KeyCommands to select; not sorted or deduplicated.
        /// </summary>
        private List<int> _indices = new List<int>();

        // Public constructors
        public SelectKeyboardCommand()
        {
        }

        /// <summary>
        /// select true makes the selection replace the current one; false adds to it.
        /// </summary>
        public SelectKeyboardCommand(int index, bool select = true)
        {
            sel = select;
            _indices.Add(index);
        }

        public SelectKeyboardCommand(List<int> indices, bool select = true)
        {
            sel = select;
            foreach (int i in indices) _indices.Add(i);
        }

        // Public functions
        public override void Clear()
        {
            sel = false;
            _indices.Clear();
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            SelectKeyboardCommand cmd = (SelectKeyboardCommand)src;
            sel = cmd.sel;
            foreach (int i in cmd._indices) _indices.Add(i);
        }

        public override IEditCommand Clone()
        {
            SelectKeyboardCommand cmd = new SelectKeyboardCommand();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            // Unlike the other commands this reads controls from ctx directly and returns quietly
            // when no KeyboardController exists.
            EditControls cm = ctx.WEControls;
            KeyboardController o = cm.FindControl(typeof(KeyboardController)) as KeyboardController;
            if (o == null) return;

            List<KeyboardCommand> keyCommandList = new List<KeyboardCommand>();

            // Out-of-range indices are skipped, e.g. with 3 commands [0, 5] selects only the
            // first.
            foreach (int i in _indices)
                if ((i >= 0) && (i < o.KeyCommands.Count))
                    keyCommandList.Add(o.KeyCommands[i]);

            // The selection goes to the most recently opened window, whatever its type.
            LSSWindow window = ctx.LastOpenedWindow;
            if (window != null)
            {
                WindowContext wctx = window.WindowContext;
                if (sel) wctx.SelectOnly(keyCommandList);
                else wctx.Select(keyCommandList);
                window.UpdateControls();
            }

            // NEW UI:

            MainView mv = ctx.NewMainWindow;
            // When both the old window and the new main view exist, both receive the same
            // selection.
            if (mv != null)
            {
                WindowContext2 cw = mv.WindowContext;
                if (sel) cw.SelectOnly(keyCommandList);
                else cw.Select(keyCommandList);

                (mv?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }

}
