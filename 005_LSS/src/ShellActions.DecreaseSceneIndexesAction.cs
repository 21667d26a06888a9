using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Represents "Decrease scene indexes" edit action.
/// </summary>
public sealed class DecreaseSceneIndexesAction : CommandBase2
{
    #region Class fields

    /// <summary>
    /// The selection associated with this action.
    /// </summary>
    private ShowSelection selection = ShowSelection.Empty;

    #endregion

    #region Instance fields

    /// <summary>
    /// Amounts by which scene indexes are decreased, by key.
    /// </summary>
    private Dictionary<int, int> lostSceneIndexes = new Dictionary<int, int>();

    #endregion

    #region Construction

    /// <summary>
    /// Initializes new instance of <see cref="DecreaseSceneIndexesAction"/> class.
    /// </summary>
    public DecreaseSceneIndexesAction()
    {
    }

    /// <summary>
    /// Keys are event indexes in the selection's timeline; values are the amounts subtracted from
    /// each event's scene index. Entries are copied, so later changes to the caller's dictionary do
    /// not reach this action.
    /// </summary>
    public DecreaseSceneIndexesAction(ShowSelection wrapper, IDictionary<int, int> lostSceneIndexes)
	{
		selection = wrapper;
		foreach (int bi in lostSceneIndexes.Keys)
			this.lostSceneIndexes.Add(bi, lostSceneIndexes[bi]);
	}
    #endregion
    #region Instance methods

    public override string TypeName => "DecreaseSceneIndexes";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel context)
    {
        return "Decrease scene indexes";
    }

    public override void Clear()
    {
        selection.Clear();
        lostSceneIndexes.Clear();
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();
        DecreaseSceneIndexesAction a = (DecreaseSceneIndexesAction)action;
        selection = a.selection;
        foreach (int i in a.lostSceneIndexes.Keys)
            lostSceneIndexes.Add(i, a.lostSceneIndexes[i]);
    }

    public override CommandBase2 Clone()
    {
        DecreaseSceneIndexesAction a = new DecreaseSceneIndexesAction();
        a.Copy(this);
        return a;
    }

    /// <summary>
    /// Every keyed event must carry a SceneEffect, since "as" yields null otherwise. Only the scene
    /// index moves and the bank stays. Example: index 7 with amount 2 becomes 5, and InvExecute
    /// turns it back into 7.
    /// </summary>
    public override void Execute(MainViewModel context)
    {
        Timeline timeline = Timeline.FromSelection(selection);
        foreach (int bi in lostSceneIndexes.Keys)
        {
            int oldSceneIndex = lostSceneIndexes[bi];
            TimelineEvent timelineEvent = Timeline.GetEvent(timeline, bi);
            SceneEffect se = timelineEvent.Effect as SceneEffect;
            se.SceneAddress = new SceneKey(se.SceneAddress.SceneIndexValue - oldSceneIndex, se.SceneAddress.BankIndexValue);
        }
    }

    /// <summary>
    /// Exact inverse of Execute: adds the same amounts back.
    /// </summary>
    public override void InvExecute(MainViewModel context)
    {
        Timeline timeline = Timeline.FromSelection(selection);
        foreach (int bi in lostSceneIndexes.Keys)
        {
            int oldSceneIndex = lostSceneIndexes[bi];
            TimelineEvent timelineEvent = Timeline.GetEvent(timeline, bi);
            SceneEffect se = timelineEvent.Effect as SceneEffect;
            se.SceneAddress = new SceneKey(se.SceneAddress.SceneIndexValue + oldSceneIndex, se.SceneAddress.BankIndexValue);
        }
    }

    #endregion
}
