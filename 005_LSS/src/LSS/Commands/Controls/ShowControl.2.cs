/*
 * Wraps a request to play or stop a show as an editable command. Its settings are read and written
 * through property setters, numbered parameter slots and XML. Execute, InvExecute,
 * RememberOrigValue and RefreshPreview all run through a cached CompositeCommand. Each builds that
 * command from the ActionContext on first use, and every property setter clears it so the next
 * call rebuilds it from the current show list. A Play command chains scene, timeline, show, repeat
 * and start-time steps, while any other type runs only the scene-selector step.
 */
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    public sealed partial class ShowControl : IEditCommand
    {
        public ShowControl() { }
        public ShowControl( int showId, Type type, long startTime, bool repeat)
        {
            _showIndex = showId;
            _type = type;
            _startTime = startTime;
            _repeat = false;
        }

        #region Private fields
        private Type _type;
        private bool _repeat;
        private long _startTime;
        /// <summary>
        /// Cached composite built by CreateCommand. It captures the chosen show's name and timeline
        /// at build time, which is why each setter sets it to null to force a rebuild.
        /// </summary>
        private CompositeCommand _command;
        /// <summary>
        /// -1 means no show. CreateCommand treats any index outside the workspace show list the
        /// same way.
        /// </summary>
        private int _showIndex = -1;
        private int _prevShowIndex = -1;
        #endregion

        public override string TypeName => "ShowControl";

        public override string DisplayName => "Show Control";

        public override ActionKind ActionType => ActionKind.Select;

        public int ShowIndex
        {
            get => _showIndex;
            set
            {
                if (_showIndex == value) return;
                _showIndex = value;
                this.RaisePropertyChanged(nameof(ShowIndex));
                this.RaisePropertyChanged(nameof(ShowIndexPlusOne));
                _command = null;
            }
        }

        /// <summary>
        /// One-based value for display, so the unset index -1 shows as 0.
        /// </summary>
        public int ShowIndexPlusOne => _showIndex + 1;

        public Type ControlType
        {
            get => _type;
            set
            {
                if (_type == value) return;
                _type = value;
                this.RaisePropertyChanged(nameof(ControlType));
                this.RaisePropertyChanged(nameof(ControlTypeReadonly));
                this.RaisePropertyChanged(nameof(IsPlayAction));
                _command = null;
            }
        }

        public Type ControlTypeReadonly => _type;

        public bool IsPlayAction => _type == Type.Play;

        public long StartTime
        {
            get => _startTime;
            set
            {
                if (_startTime == value) return;
                _startTime = value;
                this.RaisePropertyChanged(nameof(StartTime));
                this.RaisePropertyChanged(nameof(StartTimeSeconds));
                _command = null;
            }
        }

        /// <summary>
        /// Converts milliseconds to seconds, so 1500 becomes 1.5.
        /// </summary>
        public double StartTimeSeconds => _startTime / 1000d;

        public bool Repeat
        {
            get => _repeat;
            set
            {
                if (_repeat == value) return;
                _repeat = value;
                this.RaisePropertyChanged(nameof(Repeat));
                this.RaisePropertyChanged(nameof(RepeatReadonly));
                _command = null;
            }
        }

        public bool RepeatReadonly => _repeat;

        public override bool GetBoolParam(int index)
        {
            if (index == 3) return _repeat;
            return false;
        }

        /// <summary>
        /// Slot layout shared with SetParam: 0 is the show index, 1 the start time, 2 the control
        /// type as its enum value, and 3 the repeat flag as 1 or 0. Unknown slots give -1.
        /// </summary>
        public override int GetIntParam(int index)
        {
            switch (index)
            {
                case 0: return _showIndex;
                case 2: return (int)_type;
                // The start time is narrowed to int, so values above int.MaxValue milliseconds do
                // not survive this slot.
                case 1: return (int)_startTime;
                case 3: return _repeat ? 1 : 0;
                default: return -1;
            }
        }

        public override bool SetParam(int index, bool value)
        {
            if (index == 3)
            {
                Repeat = value;
                _command = null;
                return true;
            }
            return false;
        }

        public override bool SetParam(int index, int value)
        {
            switch (index)
            {
                case 0:
                    ShowIndex = value;
                    _command = null;
                    return true;
                case 2:
                    ControlType = (Type)value;
                    _command = null;
                    return true;
                case 1:
                    StartTime = value;
                    _command = null;
                    return true;
                case 3:
                    // Only 1 reads back as true, so 0, 2 or any other value sets Repeat to false.
                    Repeat = value == 1;
                    _command = null;
                    return true;
                default:
                    return false;
            }
        }

        public override string GenerateDescription(ActionContext context)
        {
            if (_type == Type.Play) return "Play show";
            if (_type == Type.Stop) return "Stop show";
            return "";
        }

        public override void Clear()
        {
            _showIndex = -1;
            _type = Type.Play;
            _startTime = 0;
            _repeat = false;
        }

        /// <summary>
        /// from must be a ShowControl, since the cast throws InvalidCastException for any other
        /// command type. Fields are assigned directly, so no property change notifications are
        /// raised.
        /// </summary>
        public override void Copy(IEditCommand from)
        {
            Clear();
            ShowControl other = (ShowControl)from;
            _showIndex = other._showIndex;
            _type = other._type;
            _startTime = other._startTime;
            _repeat = other._repeat;
        }

        public override IEditCommand Clone()
        {
            ShowControl copy = new ShowControl();
            copy.Copy(this);
            return copy;
        }

        /// <summary>
        /// Builds the cached composite from the workspace show list. An index below zero or past
        /// the end yields an empty CompositeCommand. Later calls then find a non-null command and
        /// do not look the show up again until a setter clears it.
        /// </summary>
        private void CreateCommand(ActionContext context)
        {
            LSS.Data.WEShows weShows = context.Workspace.WEShows;
            if (_showIndex < 0 || weShows.Shows.Count <= _showIndex)
            {
                _command = new CompositeCommand();
                return;
            }
            Show show = weShows.Shows[_showIndex];
            // Play runs these steps in order: a scene selector at index -1, the timeline selection
            // set to empty, the show selected by index, that show's timeline selected, the repeat
            // mode set, and then the start time applied.
            if (_type == Type.Play)
            {
                _command = new CompositeCommand(CommandFactory.AllGroups(),
                    new SceneSelector(-1, 0, false, true, false),
                    new SelectTimelineCommand(ShowSelection.Empty),
                    new ShowSelector(_showIndex),
                    new SelectTimelineCommand(show.Timeline),
                    new SetRepeatAction(_repeat ? SetRepeatAction.RepeatKind.Repeat : SetRepeatAction.RepeatKind.Once),
                    new StartTimeAction(_startTime, false, StartTimeAction.RepeatSetting.Keep),
                    true, "Select " + show.Name);
                return;
            }
            // Stop, and any other type, gets only the scene-selector step, labelled "Unselect
            // show".
            _command = new CompositeCommand(CommandFactory.AllGroups(),
                new SceneSelector(-1, 0, false, true, false),
                true, "Unselect show");
        }

        public override void Execute(ActionContext context)
        {
            if (_command == null) CreateCommand(context);
            _command.Execute(context);
        }

        public override void InvExecute(ActionContext context)
        {
            if (_command == null) CreateCommand(context);
            _command.InvExecute(context);
        }

        public override void RememberOrigValue(ActionContext context)
        {
            if (_command == null) CreateCommand(context);
            _command.RememberOrigValue(context);
            _prevShowIndex = context.SelShowIndex;
        }

        public override void RefreshPreview(ActionContext context)
        {
            if (_command == null) CreateCommand(context);
            _command.RefreshPreview(context);
        }

        /// <summary>
        /// When a different show is selected, the command can always run. For the selected show,
        /// Play runs only when there is no player or it is idle. Stop runs only when there is no
        /// player or it is playing. Any other type always runs.
        /// </summary>
        public override bool CanExecute(ActionContext context)
        {
            if (context.SelShowIndex != _showIndex) return true;
            if (_type == Type.Play)
            {
                if (context.Player != null) return !context.Player.IsPlaying;
                return true;
            }
            return _type != Type.Stop || context.Player == null || context.Player.IsPlaying;
        }

        public override bool IsConflicting(IEditCommand other)
        {
            return other is SceneControl || other is UnselectScene || other is ShowOverlayScene || other is ShowControl;
        }

        public override void Save(XmlSaveFile xmlSaveFile, XmlElement xmlParent)
        {
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "ShowIndex", _showIndex.ToString());
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "ControlType", ((int)_type).ToString());
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "StartTime", _startTime.ToString());
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "Repeat", _repeat.ToString());
        }

        /// <summary>
        /// Each child fills at most one field, and a ShowIndex match skips the other checks.
        /// Returning true needs three of the four fields, so a file missing any one of them still
        /// loads and that field keeps its prior value. ShowIndex and ControlType must be
        /// non-negative, and StartTime is limited to 0 through int.MaxValue.
        /// </summary>
        public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
        {
            int count = 0;
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (XmlUtils.TryToLoadInt(childNode, "ShowIndex", 0, int.MaxValue, ref _showIndex))
                {
                    count++;
                    continue;
                }
                int controlType = 0;
                if (XmlUtils.TryToLoadInt(childNode, "ControlType", 0, int.MaxValue, ref controlType))
                {
                    _type = (Type)controlType;
                    count++;
                }
                else if (XmlUtils.TryToLoadInt64(childNode, "StartTime", 0L, int.MaxValue, ref _startTime))
                {
                    count++;
                }
                else if (XmlUtils.TryToLoadBool(childNode, "Repeat", ref _repeat))
                {
                    count++;
                }
            }
            return count >= 3;
        }
    }
}
