/*
 * Holds the settings for overlaying a scene: a scene index, a bank index, a flag for whether the
 * bank is used, and fade timings kept in a FadeSettings object. Index slots are read through
 * FindIndex and written through the two TestOption overloads. Those route to the property setters
 * or write straight into the FadeSettings. ExecuteCore pushes the rendering timeline's current
 * time into the preview of whichever main windows exist and refreshes their controls. Save and
 * Load persist the scene address, the fade settings and the bank flag as three XML children.
 */
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using FenbeRa.SystemUtils;

namespace LSS.Commands.Controls
{
    public sealed class ShowOverlayScene : IEditCommand
    {
		/// <summary>
		/// -1 means no scene or bank, and the PlusOne properties show it as 0.
		/// </summary>
		private int _sceneIndex = -1;
		private int _bankIndex = -1;
        private bool _isUsedBank = false;
		private FadeSettings _overlaySceneSettings = new FadeSettings();
		public ShowOverlayScene() { }
        public ShowOverlayScene(int sceneIndex, int bankIndex, bool isUsedBank, FadeSettings overlaySceneSettings) 
        { 
            _sceneIndex = sceneIndex;
            _bankIndex = bankIndex;
            _isUsedBank = isUsedBank;
            _overlaySceneSettings = overlaySceneSettings;
        }

        public override string TypeName => "ShowOverlayScene";

        public override string DisplayName => "Overlay Scene";

        public override ActionKind ActionType => ActionKind.Control;

        public int SceneIndex
        {
            get => _sceneIndex;
            set
            {
                if (_sceneIndex == value) return;
                _sceneIndex = value;
                this.RaisePropertyChanged(nameof(SceneIndex));
                this.RaisePropertyChanged(nameof(SceneIndexPlusOne));
            }
        }

        public int BankIndex
        {
            get => _bankIndex;
            set
            {
                if (_bankIndex == value) return;
                _bankIndex = value;
                this.RaisePropertyChanged(nameof(BankIndex));
                this.RaisePropertyChanged(nameof(BankIndexPlusOne));
            }
        }

        public int SceneIndexPlusOne => _sceneIndex + 1;

        public int BankIndexPlusOne => _bankIndex + 1;

        public bool IsUsedBank
        {
            get => _isUsedBank;
            set
            {
                if (_isUsedBank == value) return;
                _isUsedBank = value;
                this.RaisePropertyChanged(nameof(IsUsedBank));
            }
        }

        public override int FindIndex(int index)
        {
            if (index == 0) return _sceneIndex;
            if (index == 1) return _bankIndex;
            return -1;
        }

        public override bool TestOption(int index, bool value)
        {
            // Slot 2 is the only boolean slot.
            if (index == 2)
            {
                IsUsedBank = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Integer slots are 0 for the scene, 1 for the bank, 3 for fade-in ms, 4 for duration ms
        /// and 5 for fade-out ms. Slots 3 to 5 write into the FadeSettings object directly, so no
        /// property change is raised for them.
        /// </summary>
        public override bool TestOption(int index, int value)
        {
            switch (index)
            {
                case 0:
                    SceneIndex = value;
                    return true;
                case 1:
                    BankIndex = value;
                    return true;
                case 3:
                    _overlaySceneSettings.FadeInDurationMs = value;
                    return true;
                case 4:
                    _overlaySceneSettings.DurationMs = value;
                    return true;
                case 5:
                    _overlaySceneSettings.FadeOutDurationMs = value;
                    return true;
                default:
                    return false;
            }
        }

        public FadeSettings OveralySceneSettings => _overlaySceneSettings;

        public override void Clear()
        {
            base.Clear();
            _bankIndex = -1;
            _sceneIndex = -1;
            _isUsedBank = false;
            // A fresh FadeSettings instance replaces the old one rather than resetting it, so an
            // instance shared through Copy is left untouched.
            _overlaySceneSettings = new FadeSettings();
        }

        public override void Copy(IEditCommand from)
        {
            base.Copy(from);
            ShowOverlayScene other = from as ShowOverlayScene;
            if (other == null) return;
            _bankIndex = other._bankIndex;
            _sceneIndex = other._sceneIndex;
            _isUsedBank = other._isUsedBank;
            // The FadeSettings reference is shared with the source, so a clone and its original
            // change together through TestOption slots 3 to 5.
            _overlaySceneSettings = other._overlaySceneSettings;
        }

        public override IEditCommand Clone()
        {
            ShowOverlayScene copy = new ShowOverlayScene();
            copy.Copy(this);
            return copy;
        }

        public override string GenerateDescription(ActionContext context)
        {
            return "Overlay scene";
        }

        /// <summary>
        /// The classic and the new main window are handled separately, and either may be null. Each
        /// gets PreviewTime set to the rendering timeline's current time before UpdateControls
        /// runs.
        /// </summary>
        public override void ExecuteCore(ActionContext context)
        {
            var mainWindow = context.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetTimeline().GetCurrentTime();
                mainWindow.UpdateControls();
            }
            var mainView = context.NewMainWindow;
            if (mainView != null)
            {
                mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetTimeline().GetCurrentTime();
                mainView.UpdateControls();
            }
        }

        public override bool CanMerge(IEditCommand other)
        {
            // Merges with any scene or show selection command, including another overlay.
            return other is SceneControl || other is UnselectScene || other is ShowOverlayScene || other is ShowControl;
        }

        public override void Save(XmlSaveFile xmlSaveFile, XmlElement xmlParent)
        {
            // The scene and bank indexes are written together as one SceneAddress element. An OSS
            // element for the fade settings and an IsUsedBank element follow it.
            SceneAddress sceneAddress = new SceneAddress(_sceneIndex, _bankIndex);
            XmlElement sceneAddressElement = xmlSaveFile.XmlDoc.CreateElement("SceneAddress");
            sceneAddress.Save(xmlSaveFile, sceneAddressElement);
            xmlParent.AppendChild(sceneAddressElement);
            XmlElement ossElement = xmlSaveFile.XmlDoc.CreateElement("OSS");
            _overlaySceneSettings.Save(xmlSaveFile, ossElement);
            xmlParent.AppendChild(ossElement);
            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlParent, "IsUsedBank", _isUsedBank.ToString());
        }

        /// <summary>
        /// The count reaches three only when IsUsedBank, a loadable SceneAddress and a loadable OSS
        /// are all present. A child that fails to load is logged and not counted, so Load then
        /// returns false. Fields from children that did load are kept either way.
        /// </summary>
        public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
        {
            int count = 0;
            XmlUtils.GetNodeAttribute(xmlNode, "Type", out string _);
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (XmlUtils.TryToLoadBool(childNode, "IsUsedBank", ref _isUsedBank))
                {
                    count++;
                    continue;
                }
                if (childNode.Name == "SceneAddress")
                {
                    SceneAddress sceneAddress = new SceneAddress();
                    if (!sceneAddress.Load(xmlLoadFile, childNode))
                    {
                        EZLogger.Error("Could not load sceneAddress");
                    }
                    else
                    {
                        _bankIndex = sceneAddress.BankIndex;
                        _sceneIndex = sceneAddress.SceneIndex;
                        count++;
                    }
                }
                else if (childNode.Name == "OSS")
                {
                    if (!_overlaySceneSettings.Load(xmlLoadFile, childNode))
                    {
                        EZLogger.Error("Could not load OSS");
                    }
                    else
                    {
                        count++;
                    }
                }
            }
            return count >= 3;
        }
    }
}
