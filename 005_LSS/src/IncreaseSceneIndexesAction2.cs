/*
 * Undoable shift of the scene indexes that timeline clips point to. The command holds a show
 * selection, used to find its timeline, and a map from clip index to offset. Execute adds each
 * offset to the scene index of that clip's scene effect, and InvExecute subtracts it, leaving the
 * bank index unchanged. Each entry touches its own clip, so the dictionary's order does not
 * matter.
 */
using System;
using System.Collections.Generic;

using FenbeRa.Xml;

/// <summary>
/// Undo-Redo IncreaseSceneIndexes
/// </summary>
public sealed class IncreaseSceneIndexesAction2 : IEditCommand
{
    #region Members

        /// <summary>
        /// Selection the command indexes refer to
        /// </summary>
        private ShowSelection _descr = ShowSelection.Empty;

        /// <summary>
        /// Command Index and Indexes Offset dictionary
        /// </summary>
        private Dictionary<int, int> _dict = new Dictionary<int, int>();

    #endregion

    #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public IncreaseSceneIndexesAction2() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IncreaseSceneIndexesAction2(ShowSelection descr,
                                           IDictionary<int, int> dict) : base()
        {

            // Entries are copied one by one, so the caller's dictionary can change afterwards
            // without affecting this command.
            _descr = descr;
            foreach (var key in dict.Keys)
            {
                _dict.Add(key, dict[key]);
            }
        }

    #endregion

    #region IEditCommand Interface

        /// <summary>
        /// TypeName
        /// </summary>
        public override string TypeName => "IncreaseSceneIndexes";

        /// <summary>
        /// ActionType
        /// </summary>
        public override ActionKind ActionType => ActionKind.Edit;

        /// <summary>
        /// GenerateDescription
        /// </summary>
        public override string GenerateDescription(ActionContext _)
        {
            return "Increase scene indexes";
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            _descr.Reset();
            _dict.Clear();
        }

        /// <summary>
        /// Copy
        /// </summary>
        public override void Copy(IEditCommand baseItem)
        {
            // Clear empties the dictionary first, so Add below cannot meet a key left from before.
            Clear();

            // Direct cast: a source of another command type raises InvalidCastException.
            IncreaseSceneIndexesAction2 newItem = (IncreaseSceneIndexesAction2)baseItem;

            _descr = newItem._descr;
            foreach (var key in newItem._dict.Keys)
            {
                _dict.Add(key, newItem._dict[key]);
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        public override IEditCommand Clone()
        {
            IncreaseSceneIndexesAction2 newItem = new IncreaseSceneIndexesAction2();
            newItem.Copy(this);
            return newItem;
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override void Execute(ActionContext appContext)
        {
            int index;
            int offset;
            TimelineEvent command;

            // The timeline is looked up from the stored selection on each run; the command does
            // not hold it.
            Timeline timeline = Timeline.GetTimelineOf(_descr);

            foreach (var indexKey in _dict.Keys)
            {
                index = indexKey;
                offset = _dict[index];
                command = Timeline.GetClipOf(timeline, index);

                var sceneCommand = command.Effect as SceneEffect;
                // Only SceneIndex moves; e.g. scene 3 in bank 1 with offset 2 becomes scene 5 in
                // bank 1, and InvExecute turns it back into scene 3.
                sceneCommand.SceneAddress = new SceneAddress(sceneCommand.SceneAddress.SceneIndex + offset,
                                                             sceneCommand.SceneAddress.BankIndex);
            }
        }

        /// <summary>
        /// InvExecute
        /// </summary>
        public override void InvExecute(ActionContext appContext)
        {
            int index;
            int offset;
            TimelineEvent command;

            Timeline timeline = Timeline.GetTimelineOf(_descr);

            foreach (var indexKey in _dict.Keys)
            {
                index = indexKey;
                offset = _dict[index];
                command = Timeline.GetClipOf(timeline, index);

                var sceneCommand = command.Effect as SceneEffect;
                // Subtracting the same offset undoes Execute exactly, provided the clip's scene
                // index was not changed in between.
                sceneCommand.SceneAddress = new SceneAddress(sceneCommand.SceneAddress.SceneIndex - offset,
                                                             sceneCommand.SceneAddress.BankIndex);

            }

        }


    #endregion
}
