/*
 * Describes what is selected: either a show with an optional event, or a bank/scene address, plus
 * a list of selected indices. The value -1 marks an index as unset. GetDisplayName resolves the
 * selection against the workspace of the application controller singleton.
 */
using System.Collections.Generic;
using System.Linq;

#region ShowSelection

[ByteTag(1)]
public struct ShowSelection
{
    public int showIndex;
    public int eventIndex;
    public SceneAddress selection;
    public List<int> selectedIndices;

    /// <summary>
    /// default(ShowSelection) skips this constructor and leaves selectedIndices null, so Reset and
    /// == would then throw.
    /// </summary>
    public ShowSelection()
    {
        showIndex = -1;
        eventIndex = -1;
        selection = SceneAddress.Empty;
        selectedIndices = new List<int>();

        showIndex = -1;
        eventIndex = -1;
    }

    public ShowSelection(SceneAddress address)
    {
        showIndex = -1;
        eventIndex = -1;
        selection = SceneAddress.Empty;
        selectedIndices = new List<int>();

        // Reset is an instance method, so every field is assigned before it runs. The address is
        // stored afterwards because Reset clears selection.
        Reset();

        selection = address;
    }

    /// <summary>
    /// Copies of this static value share its list, so clearing one copy's selectedIndices empties
    /// the list for every copy.
    /// </summary>
    public static ShowSelection Empty = new ShowSelection();

    public void Clear()
    {
        Reset();
    }

    public string GetDisplayName()
    {
        Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

        // A show takes precedence over the scene address, and a set eventIndex appends " event" to
        // the show name.
        if (showIndex != -1)
        {
            Show show = ((IReadOnlyList<Show>)workspace.WEShows.Shows)[showIndex];

            if (eventIndex != -1)
            {
                return show.Name + " event";
            }

            return show.Name;
        }

        // Both the bank index and the scene index must be set. When neither a show nor a scene is
        // selected, the result is "".
        if (selection.BankIndex != -1 && selection.SceneIndex != -1)
        {
            SceneBank bank = workspace.WEBanks.Banks[selection.BankIndex];

            SceneItem scene = ((IReadOnlyList<SceneItem>)bank.Scenes)[selection.SceneIndex];

            return scene.Name;
        }

        return "";
    }

    public void Reset()
    {
        showIndex = -1;
        eventIndex = -1;
        selection.Clear();
        selectedIndices.Clear();
    }

    /// <summary>
    /// The selectedIndices list is not considered here.
    /// </summary>
    public bool IsEmpty()
    {
        if (showIndex == -1 && eventIndex == -1 &&
            selection.BankIndex == -1 && selection.SceneIndex == -1)
        {
            return true;
        }

        return false;
    }
    #region Overload

    public static bool operator ==(ShowSelection left, ShowSelection right)
    {
        // showIndex is not compared, so selections of show 0 and show 1 that match in every other
        // field are equal. The index lists must hold the same values in the same order.
        if (left.eventIndex == right.eventIndex &&
            left.selection == right.selection &&
            Enumerable.SequenceEqual(left.selectedIndices, right.selectedIndices))
        {
            return true;
        }

        return false;
    }

    public static bool operator !=(ShowSelection left, ShowSelection right)
    {
        return !(left == right);
    }

    #endregion
}
#endregion
