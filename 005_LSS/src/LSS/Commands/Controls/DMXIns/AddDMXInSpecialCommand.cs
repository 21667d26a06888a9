/*
 * Adds a copy of one stored special command item to the workspace's DMX input device, then
 * refreshes the controls window and the active shell view's dock widgets when they exist.
 * CreateCopy is called when the action is copied and again in Execute, so the device never holds
 * the item this action keeps.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed partial class AddDMXInSpecialCommand : EditAction
    {
        private ControlConditionItem specialCommand;

        /// <summary>
        /// Keeps the given item without copying it.
        /// </summary>
        public AddDMXInSpecialCommand(ControlConditionItem i_SpecialCommand)
        {
            specialCommand = i_SpecialCommand;
        }

        public override string TypeName => "AddDMXInSpecialCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            specialCommand = null;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            AddDMXInSpecialCommand src = (AddDMXInSpecialCommand)i_Source;

            // A missing item stays null.
            specialCommand = src.specialCommand?.CreateCopy();
        }

        public override EditAction Clone()
        {
            AddDMXInSpecialCommand cloned = new AddDMXInSpecialCommand();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            DmxInputDevice ac = i_Workspace.Workspace.WEControls.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

            //Deep copy to make sure we are not referencing the same object

            ac.AddSpecialCommand(specialCommand.CreateCopy());

            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

            // The early returns below only skip the dock-widget refresh, which is the last step.
            MainView mainView = i_Workspace.NewMainWindow;

            if (mainView != null)
            {
                ShellWindow shell = mainView.OwnerWindow as ShellWindow;

                if (shell == null)
                    return;

                LSS.GUI.NewDesign.ShellView v = shell.ActiveView;

                if (v == null)
                    return;

                v.RefreshAllDockWidgets();
            }
        }
    }
}
