/*
 * Edit commands for MIDI controls: activating or adding devices through the workspace MIDI set,
 * and adding notes, special commands, control-change replacements or a name to the currently
 * selected device. The selected device is taken from the old ControlsWindow context when that
 * window is open, otherwise from the new main window's context; with neither, the device is null
 * and the edit throws. Each Clone builds an empty instance and calls Copy, which clears first and
 * copies items with GetCopy, so a command never shares an item with the device it edits.
 */
using LSS.GUI;
using LSS.GUI.Controls;

using FenbeRa.Xml;

namespace LSS.Commands.Controls.MIDIs
{
    public sealed class ActivateMIDIDevice : IEditCommand
    {
        // Public properties
        public override string TypeName => "ActivateMIDIDevice";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public ActivateMIDIDevice()
        {
        }

        /// <summary>
        /// index is the position in MidiDevices whose active flag is set to value_.
        /// </summary>
        public ActivateMIDIDevice(int index, bool value_)
        {
            dst_i = index;
            val = value_;
        }

        // Private variables
        private bool val; //wanted value
        private int dst_i = -1;

        // Public functions
        public override string GenerateDescription(ActionContext ctx) => val ? "Activate MIDI Device" : "Deactivate MIDI Device";

        public override void Clear()
        {
            dst_i = -1;
            val = false;
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            ActivateMIDIDevice cmd = (ActivateMIDIDevice)src;
            dst_i = cmd.dst_i;
            this.val = cmd.val;
        }

        public override IEditCommand Clone()
        {
            ActivateMIDIDevice cmd = new ActivateMIDIDevice();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            MidiControlSet m = ctx.WEControls.MIDI;
            // dst_i must be a valid index; the -1 left by Clear would fail here.
            MidiDevice2 md = m.MidiDevices[dst_i];
            md.IsActive = this.val;
        }
    }

    public sealed class AddMIDIDevice : IEditCommand
    {
        // Public properties
        public override string TypeName => "AddMIDIDevice";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public functions
        public override string GenerateDescription(ActionContext ctx) => "Add MIDI";

        /// <summary>
        /// The command carries no data, so Clear and Copy have nothing to reset or copy.
        /// </summary>
        public override void Clear()
        {
        }


        public override void Copy(IEditCommand src)
        {
            this.Clear();
        }

        public override IEditCommand Clone()
        {
            AddMIDIDevice cmd = new AddMIDIDevice();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            // A new device starts active before it is added.
            MidiDevice2 device = new MidiDevice2();
            device.IsActive = true;
            ctx.WEControls.MIDI.AddDevice(device);
        }
    }

    public sealed partial class AddMIDINote : IEditCommand
    {
        // Public properties
        public override string TypeName => "AddMIDINote";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public AddMIDINote(MidiNote md)
        {
            item = md;
        }

        // Private variables
        private MidiNote item;

        // Public functions
        public override void Clear()
        {
            item = null;
        }


        public override void Copy(IEditCommand src)
        {
            Clear();

            AddMIDINote cmd = (AddMIDINote)src;
            // A null source item stays null instead of being copied.
            item = cmd.item != null ? cmd.item.GetCopy() : null;
        }

        public override IEditCommand Clone()
        {
            AddMIDINote cmd = new AddMIDINote();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));

            _ = ctx.Workspace.WEControls;
            MidiDevice2 md = null;
            // The old controls window takes priority over the new main window when both exist.
            if (window != null) md = window.WindowContext.SelMIDIDevice;
            else if (ctx.NewMainWindow != null) md = ctx.NewMainWindow.WindowContext.SelMIDIDevice;

            // A copy is added so the command's own note stays separate and can be added again.
            md.AddNote(item.GetCopy());

            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            LSS.GUI.NewDesign.MainWindow.MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    public sealed partial class AddMIDISpecialCommand : IEditCommand
    {
        // Public properties
        public override string TypeName => "AddMIDISpecialCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public AddMIDISpecialCommand(MidiSpecialCommand md)
        {
            item = md;
        }

        // Private variables
        private MidiSpecialCommand item;

        // Public functions
        public override void Clear()
        {
            item = null;
        }


        public override void Copy(IEditCommand src)
        {
            Clear();

            AddMIDISpecialCommand cmd = (AddMIDISpecialCommand)src;
            item = cmd.item != null ? cmd.item.GetCopy() : null;
        }

        public override IEditCommand Clone()
        {
            AddMIDISpecialCommand cmd = new AddMIDISpecialCommand();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));

            MidiDevice2 md = null;
            // Same lookup order as AddMIDINote: old window first, then the new main window.
            if (window != null) md = window.WindowContext.SelMIDIDevice;
            else if (ctx.NewMainWindow != null) md = ctx.NewMainWindow.WindowContext.SelMIDIDevice;

            // md and item must both be non-null here; the added command is a fresh copy.
            md.AddSpecialCommand(item.GetCopy());

            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            LSS.GUI.NewDesign.MainWindow.MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    public sealed class ChangeMIDIControl : IEditCommand
    {
        // Public properties
        public override string TypeName => "ChangeMIDIControl";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public constructors
        public ChangeMIDIControl()
        {
        }

        /// <summary>
        /// index is the position of the control change replaced on the selected device.
        /// </summary>
        public ChangeMIDIControl(int index, MidiControlChange cont)
        {
            dst_i = index;
            item = cont;
        }

        // Private variables
        private MidiControlChange item;
        private int dst_i = -1;

        // Public functions
        public override void Clear()
        {
            dst_i = -1;
            item = null;
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            ChangeMIDIControl md = (ChangeMIDIControl)src;
            dst_i = md.dst_i;

            item = md.item != null ? md.item.GetCopy() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeMIDIControl md = new ChangeMIDIControl();
            md.Copy(this);
            return md;
        }

        public override void Execute(ActionContext ctx)
        {
            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            _ = ctx.Workspace.WEControls;
            MidiDevice2 a = null;
            if (window != null) a = window.WindowContext.SelMIDIDevice;
            else if (ctx.NewMainWindow != null) a = ctx.NewMainWindow.WindowContext.SelMIDIDevice;

            // Replaces the entry at dst_i with a copy of the stored control change.
            a.ReplaceControlChange(dst_i, item.GetCopy());

            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            LSS.GUI.NewDesign.MainWindow.MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }

    /// <summary>
    /// Renames the selected MIDI device; mdn is set only by Clear, to empty, and by Copy.
    /// </summary>
    public sealed class ChangeMIDIDevice : IEditCommand
    {
        // Public properties
        public override string TypeName => "ChangeMIDIDevice";

        public override ActionKind ActionType => ActionKind.Edit;

        // Public functions
        public override void Clear()
        {
            this.mdn = "";
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            ChangeMIDIDevice cmd = (ChangeMIDIDevice)src;
            mdn = cmd.mdn;
        }

        public override IEditCommand Clone()
        {
            ChangeMIDIDevice cmd = new ChangeMIDIDevice();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            LSSWindow window = ctx.FindOpenedWindowByType(typeof(ControlsWindow));
            _ = ctx.Workspace.WEControls;
            MidiDevice2 a = null;
            if (window != null) a = window.WindowContext.SelMIDIDevice;
            else if (ctx.NewMainWindow != null) a = ctx.NewMainWindow.WindowContext.SelMIDIDevice;

            // The new name is written straight onto the selected device before the views refresh.
            a.DeviceName = mdn;
            window?.UpdateControls();

            // New UI: Refresh data of dock widget controls
            LSS.GUI.NewDesign.MainWindow.MainView mv = ctx.NewMainWindow;
            (mv?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }

        //Private Variables
        private string mdn;
    }
}
