/*
 * Switches one demo on or off, chosen by its position in the demo control's list. The index and
 * on/off flag double as numbered parameters (0 is the index, 1 is the flag) and are saved to and
 * loaded from XML child elements. The property setters raise change notifications for each value
 * and for its derived integer form. Clear, Copy and Load write the fields directly and raise none.
 * Execute marks the demo active or inactive and passes it, or null, to the rendering program's
 * demo effect parameters.
 */
using System;
using System.Xml;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.Controls;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LSS.Commands;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    public sealed class ActivateDemo : IEditCommand
    {
        /// <summary>
        /// -1 means no demo is chosen; Execute returns without doing anything while the index is
        /// negative.
        /// </summary>
        private int _demoIndex = -1;
        private bool _activate = true;

        public ActivateDemo() { }
        public ActivateDemo(int demoIndex, bool activate) { _demoIndex = demoIndex; _activate = activate; }

        public override String TypeName
        {
            get { return "ActivateDemo"; }
        }

        public override string DisplayName
        {
            get { return "Activate Demo"; }
        }

        public override ActionKind ActionType
        {
            get { return ActionKind.Control; }
        }

        public int DemoIndex
        {
            get => _demoIndex;
            set
            {
                // An equal value returns early, so no notification is raised for a no-op
                // assignment.
                if (_demoIndex == value)
                    return;

                _demoIndex = value;

                this.RaisePropertyChanged(nameof(DemoIndex));
                // DemoIndexPlusOne is computed from the same field, so it is notified as well.
                this.RaisePropertyChanged(nameof(DemoIndexPlusOne));
            }
        }

        /// <summary>
        /// One-based form of the index: index 2 gives 3, and the unset -1 gives 0.
        /// </summary>
        public int DemoIndexPlusOne => _demoIndex + 1;

        public bool Activate
        {
            get => _activate;
            set
            {
                if (_activate == value)
                    return;
                _activate = value;

                this.RaisePropertyChanged(nameof(Activate));
                // ActivateAsInt reads the same field, so it is notified along with Activate.
                this.RaisePropertyChanged(nameof(ActivateAsInt));
            }
        }

        public int ActivateAsInt => _activate ? 1 : 0;

        /// <summary>
        /// Parameter 0 returns the index and parameter 1 returns the flag as 1 or 0; any other
        /// parameter number gives -1.
        /// </summary>
        public override int FindIndex(int paramIndex)
        {
            if (paramIndex == 0) return DemoIndex;
            if (paramIndex == 1) return Activate == true ? 1 : 0;
            return -1;
        }
        public override bool TestOption(int paramIndex, int val)
        {
            if (paramIndex == 0)
            {
                // Assigning through the property raises its notifications, unlike Clear and Copy.
                DemoIndex = val;
                return true;
            }
            if (paramIndex == 1)
            {
                // Only 1 activates; 0, 2 or any other value sets the flag to false.
                Activate = val == 1;
                return true;
            }
            return false;
        }

        public override string GenerateDescription(ActionContext context)
        {
            if (this.Activate)
                return "Activate demo";
            return "Deactivate demo";
        }

        public override void Clear()
        {
            _demoIndex = -1;
            _activate = true;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            // The argument must be an ActivateDemo, or this cast throws.
            ActivateDemo c = (ActivateDemo)command;
            this._demoIndex = c._demoIndex;
            this._activate = c._activate;
        }

        public override IEditCommand Clone()
        {
            ActivateDemo c = new ActivateDemo();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var demos = context.WEControls.DemoControl;
            // Guards the list access: with three demos, index 3 or -1 returns silently.
            if ((this._demoIndex < 0) || (demos.Demos.Count <= (this._demoIndex)))
            {
                return;
            }
            var demo = demos.Demos[_demoIndex];
            demo.IsActive = _activate;
            // The demo is passed only when activating; deactivating passes null instead.
            context.RenderingContext.GetMyGLProg().setDemoEffectParms(_activate ? demo : null);
        }

        public override void Save(XmlSaveFile file, XmlElement element)
        {

            file.XmlDoc.AppendElement(element, "DemoIndex", _demoIndex.ToString());
            file.XmlDoc.AppendElement(element, "Activate", _activate.ToString());
        }

        public override bool Load(XmlLoadFile file, XmlNode node)
        {
            int count = 0;
            foreach (XmlNode n in node.ChildNodes)
            {
                // Each child that loads as either element adds one; an index outside
                // 0..int.MaxValue is not accepted as a DemoIndex.
                if (n.TryToLoadInt("DemoIndex", 0, int.MaxValue, ref _demoIndex)) count++;
                else if (n.TryToLoadBool("Activate", ref _activate)) count++;
            }
            // Load succeeds only when at least two children loaded, as when both DemoIndex and
            // Activate are present.
            return count >= 2;
        }
    }
}
