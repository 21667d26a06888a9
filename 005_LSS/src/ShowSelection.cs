/*
 * Identifies what is selected: a show with an optional event or a bank scene, plus a list of
 * segment indices, with -1 and SceneKey.Unset marking unused parts. GetDisplayName looks the
 * selection up in the current workspace to build a label. Clear, IsEmpty and the equality
 * operators work on these marker values.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Used to identify a scene. 
/// Can be either a show scene (show and event index)
/// or a bank scene.
/// </summary>
public struct ShowSelection
{
    //WEScene
    public int showIndex;
    public int eventIndex;
    //LightningBankScene
    public SceneKey sceneAddress;
    //ProjectLists
    public List<int> segmentIndices;

    public ShowSelection()
    {
        showIndex = -1;
        eventIndex = -1;
        sceneAddress = SceneKey.Unset;
        segmentIndices = new List<int>();
        showIndex = -1;
        eventIndex = -1;
    }
    public ShowSelection(SceneKey lightningBankScene)
    {
        showIndex = -1;
        eventIndex = -1;
        sceneAddress = SceneKey.Unset;
        segmentIndices = new List<int>();
        // Clear runs first, so the scene key is reset before the given key is stored.
        Clear();
        sceneAddress = lightningBankScene;
    }
    /// <summary>
    /// Struct copies share one segmentIndices list, so every copy of Empty sees the same list, and
    /// clearing it through one copy clears it for all of them.
    /// </summary>
    public static ShowSelection Empty = new ShowSelection();
    public void Reset()
    {
        Clear();
    }
    public string GetDisplayName()
    {
        Workspace2 workspace = ApplicationHost.GetInstance().Context.Workspace;
        // A show takes precedence over a bank scene, and with an event set the label is the show
        // name followed by " event". A bank scene needs both indices set; otherwise the label is
        // empty.
        if (showIndex != -1)
        {
            ScenePreview currentSho = workspace.WEShows.Shows[showIndex];
            if (eventIndex != -1)
            {
                return currentSho.Name + " event";
            }
            else
                return currentSho.Name;
        }
        else if (sceneAddress.BankIndex != -1 && sceneAddress.SceneIndex != -1)
        {
            SceneBank curBank = workspace.WEBanks.Banks[sceneAddress.BankIndex];
            Scene scene = curBank.Scenes[sceneAddress.SceneIndex];
            return scene.Name;
        }
        return "";
    }
    public void Clear()
    {
        showIndex = -1;
        eventIndex = -1;
        sceneAddress.Reset();
        segmentIndices.Clear();
    }
    public bool IsEmpty()
    {
        // The segment list is not checked, so a selection that holds only segments counts as
        // empty.
        if (showIndex == -1 && eventIndex == -1 && sceneAddress.BankIndex == -1 && sceneAddress.SceneIndex == -1)
            return true;
        return false;
    }

    #region Comparisson
    public static bool operator ==(ShowSelection a, ShowSelection b)
    {
        // showIndex is not compared, so selections that differ only in show compare equal; segment
        // lists must match element by element in order.
        if (a.eventIndex == b.eventIndex && a.sceneAddress == b.sceneAddress)
            return a.segmentIndices.SequenceEqual(b.segmentIndices);
        return false;
    }

    public static bool operator !=(ShowSelection a, ShowSelection b)
    {
        return !(a == b);
    }

    #endregion
}
