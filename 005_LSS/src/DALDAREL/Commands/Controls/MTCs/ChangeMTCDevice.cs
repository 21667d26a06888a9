/*
 * Sets the device name of one MTC show, chosen by index, and refreshes the views in the same call.
 * The class declares no constructor, so C# supplies a parameterless one that leaves _showIndex at
 * 0 and _thruDevice null until Clear or Copy runs. Copy and Clone copy the index and the name
 * string. Execute writes the name and then refreshes the controls window and the active shell
 * view.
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
    public sealed class ChangeMTCDevice : IEditCommand
    {
        /// <summary>
        /// Starts at 0 from the implicit constructor. Clear sets it to -1.
        /// </summary>
        private int _showIndex;
        private string _thruDevice;

        public override string TypeName => nameof(ChangeMTCDevice);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _showIndex = -1;
            // Clear leaves an empty string rather than null.
            _thruDevice = "";
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast expects a ChangeMTCDevice and throws InvalidCastException otherwise.
            ChangeMTCDevice t = (ChangeMTCDevice)c;
            _showIndex = t._showIndex;
            _thruDevice = t._thruDevice;
        }

        public override IEditCommand Clone()
        {
            var newCom = new ChangeMTCDevice();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            EditControls options = p_scriptInterface.Workspace.WEControls;

            // The show index must be in range for MTCShows.
            MtcShowSettings ctr =
                options.MTC.MTCShows[_showIndex];

            // The value held as _thruDevice is stored as the show's DeviceName.
            ctr.DeviceName = _thruDevice;
            
            // The refresh happens inside Execute, because this command does not override
            // ExecuteCore.
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));
            if (w != null)
            {
                w.UpdateControls();
            }
            if (p_scriptInterface.NewMainWindow != null)
            {
                (p_scriptInterface.NewMainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
