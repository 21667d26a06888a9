/*
 * Sets the time offset of one MTC show, chosen by index, in the workspace's MTC settings. The
 * command stores the show index and an MTCTime offset, and Copy and Clone copy both as
 * assignments. Execute only assigns the offset. ExecuteCore refreshes the controls window and the
 * active shell view.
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
    public sealed class ChangeMTCTimeOffset : IEditCommand
    {
        /// <summary>
        /// -1 means no show, which is also what Clear writes.
        /// </summary>
        private int _showIndex = -1;
        /// <summary>
        /// MTCTime.Notset is the unset offset. Both the field initializer and Clear use it.
        /// </summary>
        private MTCTime _offset = MTCTime.Notset;

        public ChangeMTCTimeOffset()
        {
        }

        public ChangeMTCTimeOffset(int p_showIndex,
            MTCTime p_offset)
        {
            _showIndex = p_showIndex;
            _offset = p_offset;
        }

        public override string TypeName => nameof(ChangeMTCTimeOffset);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _showIndex = -1;
            _offset = MTCTime.Notset;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // InvalidCastException is thrown if c is not a ChangeMTCTimeOffset.
            ChangeMTCTimeOffset t = (ChangeMTCTimeOffset)c;
            _showIndex = t._showIndex;
            _offset = t._offset;
        }

        public override IEditCommand Clone()
        {
            var newCom = new ChangeMTCTimeOffset();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            EditControls options = p_scriptInterface.Workspace.WEControls;

            // An out-of-range _showIndex throws during the MTCShows lookup.
            MtcShowSettings ctr =
                options.MTC.MTCShows[_showIndex];

            // The stored _offset value is assigned as is, with no conversion or range check here.
            ctr.TimeOffset = _offset;
        }

        /// <summary>
        /// Only refreshes the UIs so the new offset becomes visible. No data is changed.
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
