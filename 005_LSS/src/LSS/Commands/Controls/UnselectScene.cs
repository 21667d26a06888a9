/*
 * Deselects the current scene as a select action built on a composite command that first stops
 * playback and then selects the unset scene key, fading again if the refade flag is set.
 * PrepareCommand creates the composite lazily on the first call to any of the execute, remember,
 * copy or compare methods, and all later calls reuse it. Methods with no view model argument take
 * the context from the application host instance. The refade flag is the only persisted setting
 * and is written as a Refade child element.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml;
using LSS.Data;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class UnselectScene : EditAction
    {
        bool _reFade;
        MultiCommand2 _command;

        /// <summary>
        /// Actions of this kind are left out of statistics; refade defaults to true here, while
        /// Clear resets it to false.
        /// </summary>
        public UnselectScene(bool refade = true)
        {
            IncludeInStatistics = false;

            _reFade = refade;
        }

        #region EditAction Members

        public override string TypeName { get { return "UnselectScene"; } }
        public override string DisplayName { get { return "Unselect Scene"; } }
        public override ActionKind ActionType { get { return ActionKind.Select; } }

        public override void Clear()
        {
            base.Clear();
            _reFade = false;
        }

        public override void Copy(EditAction a)
        {
            base.Copy(a);

            // a must be an UnselectScene: the as cast yields null for any other type, and the next
            // line then throws.
            var pA = a as UnselectScene;

            _reFade = pA!._reFade;
        }

        public override EditAction Clone()
        {
            // The new instance starts with refade true, which Copy then overwrites with this one's
            // value.
            var noOp = new UnselectScene();

            noOp.Copy(this);

            return noOp;
        }

        public override string GenerateDescription(MainViewModel config)
        {
            return "Unselect scene";
        }

        void PrepareCommand(MainViewModel a)
        {
            // The command captures _reFade as it is at build time and is not rebuilt, so the flag
            // has to be set through Copy or Load before the first execute, remember, copy or
            // compare call.
            _command = new MultiCommand2(
                SceneCommandFactory.CreateStopPlaybackCommands(),
                new SelectSceneAction3(SceneKey.Unset,
                                       _reFade,
                                       true,
                                       false),
                true,
                "Unselect scene");
        }

        public override void Execute(MainViewModel a)
        {
            if (_command == null)
                PrepareCommand(a);

            _command!.Execute(a);
        }

        public override void InvExecute(MainViewModel a)
        {
            if (_command == null)
                PrepareCommand(a);

            _command!.InvExecute(a);
        }

        public override void RememberOrigValue(MainViewModel a)
        {
            if (_command == null)
                PrepareCommand(a);

            _command.RememberOrigValue(a);
        }

        public override void RememberNewValue(MainViewModel a)
        {
            if (_command == null)
                PrepareCommand(a);

            // The new value is recorded by running the composite's core step through ExecuteCore.
            _command.ExecuteCore(a);
        }

        public override bool CopyOrigValue(EditAction a)
        {
            if (_command == null)
                PrepareCommand(ApplicationHost.GetInstance().Context);

            return _command!.CopyOrigValue(a);
        }

        public override bool CompareProperty(EditAction a)
        {
            if (_command == null)
                PrepareCommand(ApplicationHost.GetInstance().Context);

            return _command!.CompareProperty(a);
        }

        /// <summary>
        /// The result depends only on the type of a, not on this instance: scene, show, overlay and
        /// unselect actions all count.
        /// </summary>
        public override bool IsSelectionAction(EditAction a)
        {
            return a is SceneControl or 
                        ShowControl or
                        UnselectScene or
                        ShowOverlayScene;
        }

        public override bool CheckIfCanBeRun(MainViewModel a)
        {
            // Runnable only when the selected scene address has a scene index other than -1.
            return a.SelSceneAddress.SceneIndex != -1;
        }

        public override void Save(XmlSaveFile sFile, XmlElement node)
        {
            sFile.XmlDoc.AppendElement(node, "Refade", _reFade.ToString());
        }

        public override bool Load(XmlLoadFile pFile, XmlNode node)
        {
            // Returns false when no child carries Refade, leaving _reFade unchanged; if several
            // do, each successful read overwrites the flag again.
            bool got = false;

            foreach(XmlNode child in node.ChildNodes)
            {
                if (!child.TryToLoadBool("Refade", ref _reFade))
                    continue;

                got = true;
            }

            return got;
        }
        #endregion
    }
}
