/*
 * Clears the scene selection as a command by delegating to a CompositeCommand. That composite
 * holds a single SceneSelector for SceneAddress.NoSceneIndex. It is built on first use and then
 * reused. Its only setting is the refade flag, which is passed into that selector and persisted as
 * a Refade XML element.
 */
using System.Xml;
using FenbeRa.Xml;

namespace LSS.Commands.Controls
{
    public sealed class UnselectScene : IEditCommand
    {
        #region Private fields
        private bool _refade;
        private CompositeCommand _command;
        #endregion

        /// <summary>
        /// Refade defaults to true here, and the command is excluded from statistics.
        /// </summary>
        public UnselectScene(bool refade = true)
        {
            IncludeInStatistics = false;
            _refade = refade;
        }

        public override string TypeName => "UnselectScene";

        public override string DisplayName => "Unselect Scene";

        public override ActionKind ActionType => ActionKind.Select;

        public override void Clear()
        {
            base.Clear();
            // Clear sets refade to false, which differs from the constructor default of true.
            _refade = false;
        }

        public override void Copy(IEditCommand from)
        {
            base.Copy(from);
            // Refade is copied only when the source is an UnselectScene; with any other type the
            // current value stays.
            if (from is UnselectScene a1) _refade = a1._refade;
        }

        public override IEditCommand Clone()
        {
            UnselectScene transition = new UnselectScene();
            transition.Copy(this);
            return transition;
        }

        public override string GenerateDescription(ActionContext ams)
        {
            return "Unselect scene";
        }
        void CreateCommand( ActionContext ams)
        {
            // ams is not read, so the composite depends only on _refade.
            _command = new CompositeCommand(CommandFactory.AllGroups(),
				new SceneSelector(SceneAddress.NoSceneIndex, _refade, true, false),
				true, "Unselect scene");
        }
        public override void Execute(ActionContext ams)
        {
            if (_command == null) CreateCommand(ams);
            _command.Execute(ams);
        }

        public override void InvExecute(ActionContext ams)
        {
            if (_command == null) CreateCommand(ams);
            _command.InvExecute(ams);
        }

        public override void RememberOrigValue(ActionContext ams)
        {
            if (_command == null) CreateCommand(ams);
            _command.RememberOrigValue(ams);
        }

        public override void ExecuteCore(ActionContext ams)
        {
            if (_command == null) CreateCommand(ams);
            _command.ExecuteCore(ams);
        }

		public override bool CopyOrigValue(IEditCommand other)
		{
			// These overrides receive no ActionContext, so the composite is built from the
			// application controller's context.
			if (_command == null) CreateCommand(ApplicationController.GetInstance().Context);
			return _command.CopyOrigValue(other);
		}

		public override bool CompareProperty(IEditCommand other)
		{
			if (_command == null) CreateCommand(ApplicationController.GetInstance().Context);
			return _command.CompareProperty(other);
		}

		public override bool CanMerge(IEditCommand other)
		{
			return other is SceneControl || other is UnselectScene || other is ShowOverlayScene || other is ShowControl;
		}

		public override bool IsCreateAction(ActionContext ams)
		{
			// Counts as a create action only while some scene is selected, that is, while the
			// selected scene index is not -1.
			return ams.SelSceneAddress.SceneIndex != -1;
		}

        public override void Save(XmlSaveFile xmlSaveFile, XmlElement xmlParent)
        {
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "Refade", _refade.ToString());
        }

        /// <summary>
        /// Loading succeeds when at least one Refade child parses. Without one it returns false and
        /// _refade keeps its prior value.
        /// </summary>
        public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
        {
            int count = 0;
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (XmlUtils.TryToLoadBool(childNode, "Refade", ref _refade))
                {
                    count++;
                }
            }
            return count >= 1;
        }
    }
}
