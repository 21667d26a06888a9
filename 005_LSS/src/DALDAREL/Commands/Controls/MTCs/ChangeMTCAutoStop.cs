/*
 * Sets the auto-stop action and delay of one MTC show, chosen by index in the workspace's MTC
 * settings. The command stores the show index, the action and the delay, and Copy and Clone copy
 * all three by value. Execute only writes the two properties of the selected show. ExecuteCore
 * refreshes the controls window and the active shell view.
 */
using DALDAREL.Control.Objects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DALDAREL.Data.Media;
using Newtonsoft.Json;
using PortAudioSharp;
using ReactiveUI;
using Spectra;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using FenbeRa;
using System.Net.Sockets;
using System.Reactive;
using DALDAREL.Scripting;
using static DALDAREL.RenderManager;
using Avalonia.Controls;
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;
using DALDAREL.Commands.Base;
using DALDAREL.Data.Controls;

namespace DALDAREL.Commands.Controls.MTCs
{
    public sealed class ChangeMTCAutoStop : IEditCommand
    {
        /// <summary>
        /// -1 marks no show selected, the value Clear restores.
        /// </summary>
        private int _showIndex = -1;
        private MTCAutoStopAction _actionType;
        /// <summary>
        /// -1 is the unset delay and is also the value Clear restores.
        /// </summary>
        private long _delay = -1L;

        public ChangeMTCAutoStop()
        {
        }

        public ChangeMTCAutoStop(int p_showIndex,
            MTCAutoStopAction p_actionType, long p_delay)
        {
            _showIndex = p_showIndex;
            _actionType = p_actionType;
            _delay = p_delay;
        }

        public override string TypeName => nameof(ChangeMTCAutoStop);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _showIndex = -1;
            // Clear sets the action explicitly to NoAction instead of relying on the field's
            // initial value.
            _actionType = MTCAutoStopAction.NoAction;
            _delay = -1L;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast requires a ChangeMTCAutoStop and throws InvalidCastException for any other
            // command.
            ChangeMTCAutoStop t = (ChangeMTCAutoStop)c;
            _showIndex = t._showIndex;
            _actionType = t._actionType;
            _delay = t._delay;
        }

        public override IEditCommand Clone()
        {
            var newCom = new ChangeMTCAutoStop();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            EditControls options = p_scriptInterface.Workspace.WEControls;

            // _showIndex must be a valid position in MTCShows, or the lookup throws.
            MtcShowSettings ctr =
                options.MTC.MTCShows[_showIndex];

            // Action and delay are written together, so the show always receives the pair held by
            // this command.
            ctr.AutoStopAction = _actionType;
            ctr.AutoStopDelay = _delay;
        }

        /// <summary>
        /// Changes no data. It only makes the new auto-stop values visible in both UIs.
        /// </summary>
        public override void ExecuteCore(ActionContext p_scriptInterface)
        {
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));
            if (w != null)
            {
                w.UpdateControls();
            }
            if (p_scriptInterface.NewMainWindow != null)
            {
                (p_scriptInterface.NewMainWindow.OwnerWindow as DALDAREL.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
