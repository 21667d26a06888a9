/*
 * Selection model for SD card files, scenes and shows. Only SelectedBank stores a value, in a
 * plain field. Every Select, Unselect and UnselectAll method returns without changing anything,
 * and the three selected-item lists return null, so anyone reading them gets null rather than an
 * empty list.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using LSS.Data;

namespace LSS.GUI.NewDesign.SDCards;
public class SDCardViewModel
{
    SceneBank? selectedBank;
    public SceneBank? SelectedBank { get => selectedBank; set => selectedBank = value; }
    /// <summary>
    /// A constant that is not derived from SelectedBank.
    /// </summary>
    public int SelectedBankIndex => -1;

    public void SelectFiles(IList<int> fileIndexes)
    {
    }

    public void UnselectFiles(IList<int> fileIndexes)
    {
    }

    public IAvaloniaReadOnlyList<int>? SelectedSDCardFileIndexes => null;

    public void SelectScenes(IList<SceneItem> scenes)
    {
    }

    public void UnselectScenes(IList<SceneItem> scenes)
    {
    }

    public IAvaloniaReadOnlyList<SceneItem>? SelectedScenes => null;

    public void SelectScene(SceneItem scene)
    {
    }

    public void UnselectScene(SceneItem scene)
    {
    }

    public void SelectShows(IList<Show> shows)
    {
    }

    public void UnselectShows(IList<Show> shows)
    {
    }

    public IAvaloniaReadOnlyList<Show>? SelectedShows => null;

    public void SelectShow(Show show)
    {
    }

    public void UnselectShow(Show show)
    {
    }

    public void UnselectAllShows()
    {
    }

    public void SelectFile(int fileIndex)
    {
    }

    public void UnselectFile(int fileIndex)
    {
    }

    public void UnselectAllFiles()
    {
    }

    public void UnselectAllScenes()
    {
    }
}
