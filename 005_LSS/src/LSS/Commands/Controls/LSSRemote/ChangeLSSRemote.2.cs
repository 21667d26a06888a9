/*
 * Sets whether the remote control is enabled and which device name it uses, by writing both values
 * onto the RemoteControlModel found among the workspace controls. Clone goes through Copy, which
 * clears and then takes both values from the source.
 */
using LSS.GUI;

using FenbeRa.Xml;

namespace LSS.Commands.Controls.LSSRemote
{
    public sealed class ChangeLSSRemote : IEditCommand
    {
        // Public properties
        public ChangeLSSRemote() { }

        // The device name is Clear's default.
        public ChangeLSSRemote(bool isEnabled)
        {
            Clear();
            this.isEnabled = isEnabled;
        }

        /// <summary>
        /// Clear is not called here; both fields are set from the arguments.
        /// </summary>
        public ChangeLSSRemote(bool isEnabled, string deviceName)
        {
            this.isEnabled = isEnabled;
            this.deviceName = deviceName;
        }

        public override string TypeName => "ChangeLSSRemote";
        public override ActionKind ActionType => ActionKind.Edit;

        // Public functions
        public override void Clear()
        {
            isEnabled = false;
            // This is the device name a fresh or cleared command falls back to.
            deviceName = "LSS 4";
        }

        public override void Copy(IEditCommand src)
        {
            Clear();

            ChangeLSSRemote cmd = (ChangeLSSRemote)src;
            isEnabled = cmd.isEnabled;
            deviceName = cmd.deviceName;
        }

        public override IEditCommand Clone()
        {
            ChangeLSSRemote cmd = new ChangeLSSRemote();
            cmd.Copy(this);
            return cmd;
        }

        public override void Execute(ActionContext ctx)
        {
            EditControls cm = ctx.Workspace.WEControls;
            RemoteControlModel lr = cm.FindControl(typeof(RemoteControlModel)) as RemoteControlModel;
            // Without a RemoteControlModel in the workspace lr is null and this assignment throws.
            lr.IsEnabled = isEnabled;
            lr.DeviceName = deviceName;
        }

        // Private variables
        private bool isEnabled;
        private string deviceName;
    }
}
