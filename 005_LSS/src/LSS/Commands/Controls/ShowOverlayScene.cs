/*
 * An edit action that shows an overlay scene, addressed by scene and bank index, with fade-in,
 * duration and fade-out timings held in a FadeTimingSettings. Callers address its integer and bool
 * values by the Param IDs, and the property setters raise change notifications, including for the
 * one-based display forms. Save writes SceneAddress, OSS and IsUsedBank child elements. Load
 * counts the children it reads successfully and needs at least three. RefreshPreview pushes the
 * current rendering time into whichever main windows exist and refreshes their controls.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using LSS.Data;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class ShowOverlayScene : EditAction
    {
        /// <summary>
        /// IDs 0 to 5 for the Get/Set value methods. IDs 3 to 5 write the timing fields of the
        /// settings object.
        /// </summary>
        const int ParamSceneIndex = 0;
        const int ParamBankIndex = 1;
        const int ParamIsUsedBank = 2;
        const int ParamFadeInDuration = 3;
        const int ParamDuration = 4;
        const int ParamFadeOutDuration = 5;

        /// <summary>
        /// -1 marks an unset scene or bank, and Clear restores these defaults.
        /// </summary>
        int _sceneIndex = -1;
        int _bankIndex = -1;
        bool _isUsedBank;
        /// <summary>
        /// The constructor stores the settings object it is passed as given. Clear replaces it with
        /// a new instance rather than resetting its fields.
        /// </summary>
        FadeTimingSettings _overlaySceneSettings = new FadeTimingSettings();

        public ShowOverlayScene() { }

        public ShowOverlayScene(int sceneIndex, int bankIndex, bool isUsedBank, FadeTimingSettings overlaySceneSettings)
        {
            _sceneIndex = sceneIndex;
            _isUsedBank = isUsedBank;
            _bankIndex = bankIndex;
            _overlaySceneSettings = overlaySceneSettings;
        }

        public sealed override string TypeName => "ShowOverlayScene";
        public override string DisplayName => "Overlay Scene";

        public override ActionKind ActionType => ActionKind.Control;

        public int SceneIndex
        {
            get => _sceneIndex;
            set
            {
                if( _sceneIndex == value )
                    return;

                _sceneIndex = value;
                this.RaisePropertyChanged( "SceneIndex" );
                this.RaisePropertyChanged( "SceneIndexPlusOne" );
            }
        }

        public int BankIndex
        {
            get => _bankIndex;
            set
            {
                if( _bankIndex == value )
                    return;
                _bankIndex = value;
                this.RaisePropertyChanged( "BankIndex" );
                this.RaisePropertyChanged( "BankIndexPlusOne" );
            }
        }
        /// <summary>
        /// One-based display forms: scene index 0 shows as 1, and an unset -1 shows as 0.
        /// </summary>
        public int SceneIndexPlusOne => _sceneIndex+1;
        public int BankIndexPlusOne => _bankIndex+1;

        public bool IsUsedBank
        {
            get => _isUsedBank;
            set
            {
                if( _isUsedBank == value )
                    return;

                _isUsedBank = value;
                this.RaisePropertyChanged( "IsUsedBank" );
            }
        }

        public override int GetIntValue(int paramTypeID)
        {
            switch( paramTypeID )
            {
                // Only scene and bank are readable here. The timing IDs 3 to 5 fall through to -1,
                // although SetIntValue accepts them.
                case ParamSceneIndex: return _sceneIndex;
                case ParamBankIndex: return _bankIndex;
            }

            return -1;
        }

        public override bool GetBoolValue(int paramTypeID)
        {
            switch( paramTypeID )
            {
                case ParamIsUsedBank: return _isUsedBank;
            }

            return false;
        }

        public override bool SetBoolValue(int paramTypeID, bool value)
        {
            switch( paramTypeID )
            {
                // Goes through the property so that the change is notified.
                case ParamIsUsedBank: IsUsedBank = value; return true;
            }

            return false;
        }

        public override bool SetIntValue(int paramTypeID, int value)
        {
            switch( paramTypeID )
            {
                case ParamSceneIndex: SceneIndex = value; return true;
                case ParamBankIndex: BankIndex = value; return true;
                // Timing values are written straight into the settings object, so this action
                // raises no property-changed notification for them.
                case ParamFadeInDuration: _overlaySceneSettings.FadeInDurationMs = value; return true;
                case ParamDuration: _overlaySceneSettings.DurationMs = value; return true;
                case ParamFadeOutDuration: _overlaySceneSettings.FadeOutDurationMs = value; return true;
            }

            return false;
        }

        public FadeTimingSettings OveralySceneSettings => _overlaySceneSettings;

        public override void Clear()
        {
            base.Clear();
            _bankIndex = -1;
            _sceneIndex = -1;
            _isUsedBank = false;
            _overlaySceneSettings = new FadeTimingSettings();
        }

        public override void Copy(EditAction srcIn)
        {
            base.Copy(srcIn);
            var src = srcIn as ShowOverlayScene;
            // The as-cast gives null for any other action type, so this dereference then throws
            // NullReferenceException.
            _bankIndex = src!._bankIndex;
            _sceneIndex = src._sceneIndex;
            _isUsedBank = src._isUsedBank;
            _overlaySceneSettings = src._overlaySceneSettings;
        }

        public override EditAction Clone()
        {
            var ret = new ShowOverlayScene();
            ret.Copy( this );
            return ret;
        }

        public override string GenerateDescription(MainViewModel seqTime)
        {
            return "Overlay scene";
        }

        public override void RefreshPreview(MainViewModel time)
        {
            // The classic and the new main window are handled one after the other. Either may be
            // null and is then skipped. Both receive the rendering context's time converted to
            // milliseconds.
            var mw = time.MainWindow;
            if( mw != null )
            {
                mw.MainWindowModel.PreviewTime = time.RenderingContext.GetTime().ToMilliseconds();

                mw.UpdateControls();
            }

            var nmw = time.NewMainWindow;
            if( nmw != null )
            {
                nmw.MainWindowModel.PreviewTime = time.RenderingContext.GetTime().ToMilliseconds();
                nmw.UpdateControls();
            }
        }

        public override bool IsCompatibleWith(EditAction cmd)
        {
            // True for SceneControl, UnselectScene, ShowControl and other ShowOverlayScene
            // actions; any other type gives false.
            if( cmd is SceneControl )
                return true;

            if( cmd is UnselectScene )
                return true;

            if( cmd is ShowOverlayScene)
                return true;

            return cmd is ShowControl;
        }

        public override void Save( XmlSaveFile xmlSave, XmlElement parentElement )
        {
            // Scene and bank are packed into a SceneKey, so the address is saved as one nested
            // SceneAddress element.
            var sceneAddr = new SceneKey( _sceneIndex, _bankIndex );
            var saNode = xmlSave.XmlDoc.CreateElement( "SceneAddress" );
            sceneAddr.Save( xmlSave, saNode );
            parentElement.AppendChild( saNode );

            var ossNode = xmlSave.XmlDoc.CreateElement( "OSS" );
            _overlaySceneSettings.SaveToXml( xmlSave, ossNode );
            parentElement.AppendChild( ossNode );

            // bool.ToString writes "True" or "False".
            XmlUtils.AppendElement( xmlSave.XmlDoc, parentElement, "IsUsedBank", _isUsedBank.ToString() );
        }

        public override bool Load( XmlLoadFile xmlLoad, XmlNode commandNode )
        {
            XmlNode? node = null;
            int ret = 0;

            XmlUtils.GetNodeAttribute( commandNode, "Type", out string? type);

            foreach( XmlNode child in commandNode.ChildNodes )
            {
                node = child;

                // IsUsedBank is tried first; a matching child is counted and skips the name checks
                // below.
                if( XmlUtils.TryToLoadBool( node, "IsUsedBank", ref _isUsedBank ) )
                {
                    ret++;
                    continue;
                }

                if( node.Name == "SceneAddress" )
                {
                    SceneKey sAddr = new SceneKey();
                    // A scene address that fails to load is logged and not counted, and the
                    // earlier indices are kept.
                    if( !sAddr.Load( xmlLoad, node ) )
                    {
                        SystemUtils.EZLogger.Error( "Could not load sceneAddress" );
                        continue;
                    }

                    _bankIndex = sAddr.BankIndex;
                    _sceneIndex = sAddr.SceneIndex;
                    ++ret;
                }
                else if( node.Name == "OSS" )
                {
                    // OSS is read into the existing settings object; a failure is logged and not
                    // counted.
                    if( !_overlaySceneSettings.LoadFromXml( xmlLoad, node ) )
                    {
                        SystemUtils.EZLogger.Error( "Could not load OSS" );
                        continue;
                    }

                    ++ret;
                }
            }

            // Three counted reads match the three elements Save writes. A missing or failed child
            // returns false, though fields already read keep their values. Duplicate children also
            // count, so three reads need not cover all three kinds.
            return ret >= 3;
        }
    }
}
