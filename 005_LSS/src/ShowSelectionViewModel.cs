/*
 * Keeps which shows a demo plays, the sorted indexes of the chosen shows and the demo sequence
 * they belong to, for binding in the demo views. The add, remove and set methods replace the index
 * list with a freshly sorted one and announce ShowIndexes and AllShows. AllShows builds a new
 * DemoShow for each entry in the application's show list, flagged by whether its index is
 * selected. SaveXml and LoadXml store the selection as its int and the indexes as ShowIndex
 * children of a ShowIndexes element.
 */
using Avalonia.Collections;
using LSS.Data.Controls;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed class ShowSelectionViewModel : ReactiveObject
{
  DemoShowsSelection _selection;
  AvaloniaList<int> _selectedIndex = new AvaloniaList<int>();
  DemoSequence _demoSet;

  public ShowSelectionViewModel ()
  {
  }

  public ShowSelectionViewModel (DemoSequence demoSet)
  {
    _demoSet = demoSet;
  }

  public DemoSequence Demo { get => _demoSet; set => _demoSet = value; }

  public DemoShowsSelection Selection
  {
    get
    {
      return _selection;
    }

    // A change also re-announces SelectionReadonly and UsedSelectableShows, which are derived from
    // the same field.
    set
    {
      if (_selection != value)
      {
        _selection = value;
        this.RaisePropertyChanged(nameof(Selection));
        this.RaisePropertyChanged(nameof(SelectionReadonly));
        this.RaisePropertyChanged(nameof(UsedSelectableShows));
      }
    }
  }

  public DemoShowsSelection SelectionReadonly { get => _selection; }

  public bool UsedSelectableShows { get => _selection == DemoShowsSelection.SELECTED_SHOWS; }

  public IAvaloniaReadOnlyList<DemoShow> AllShows
  {
    get
    {
      // New list is required to trigger the events below
      AvaloniaList<DemoShow> showStates = new AvaloniaList<DemoShow>();
      var shows = ApplicationHost.GetInstance().Context.WEShows.Shows;
      for (int i = 0; i < shows.Count; i++)
      {
        // The loop runs over the application's current show list, so selected indexes beyond its
        // count do not appear here.
        showStates.Add(new DemoShow(this, i, _selectedIndex.Contains(i)));
      }
      return showStates;
    }
  }

  /// <summary>
  /// List of selected shows (indexes of shows)
  /// </summary>
  public IAvaloniaReadOnlyList<int> ShowIndexes { get => _selectedIndex; }

  public bool IsShowSelected (int index)
  {
    return _selectedIndex.Contains(index);
  }

  // The name the demo show view calls.
  public bool IsSelected (int index) => IsShowSelected(index);

  public void ResetSelection ()
  {
    // Fields are written directly, so nothing is announced, and the existing index list is cleared
    // in place rather than replaced.
    _selection = DemoShowsSelection.NO_SHOWS;
    _selectedIndex.Clear();
    _demoSet = null;
  }

  public ShowSelectionViewModel Clone ()
  {
    ShowSelectionViewModel info = new ShowSelectionViewModel();
    info.CopyFrom(this);
    return info;
  }

  public void CopyFrom (ShowSelectionViewModel org)
  {
    // Going through the property raises the selection notifications. The indexes are copied in
    // source order without resorting, and then both list properties are announced.
    Selection = org.Selection;

    _selectedIndex.Clear();
    foreach (var index in org._selectedIndex)
      _selectedIndex.Add(index);

    _demoSet = org._demoSet;

    this.RaisePropertyChanged(nameof(ShowIndexes));
    this.RaisePropertyChanged(nameof(AllShows));
  }

  public void AddShowIndex (int index)
  {
    // Duplicates are kept: adding 5 to [2,7] gives [2,5,7], and adding 5 again gives [2,5,5,7].
    // RemoveShowIndex takes out one occurrence at a time.
    _selectedIndex.Add(index);
    // Re-create list to resort it
    _selectedIndex = new AvaloniaList<int>(_selectedIndex.OrderBy(i => i).ToList());
    this.RaisePropertyChanged(nameof(ShowIndexes));
    this.RaisePropertyChanged(nameof(AllShows));
  }

  public void RemoveShowIndex (int index)
  {
    _selectedIndex.Remove(index);
    // Re-create list to resort it
    _selectedIndex = new AvaloniaList<int>(_selectedIndex.OrderBy(i => i).ToList());
    this.RaisePropertyChanged(nameof(ShowIndexes));
    this.RaisePropertyChanged(nameof(AllShows));
  }

  /// <summary>
  /// Drops the given index and moves every higher one down by one, so [1,3,5] with show 3 removed
  /// becomes [1,4].
  /// </summary>
  public void RemoveShowIndexAndShift (int index)
  {
    int show = 0;
    List<int> newShows = new List<int>();
    foreach (int idx in _selectedIndex)
    {
      show = idx;
      if (show == index)
        continue;

      newShows.Add(show > index ? show - 1 : show);
    }
    _selectedIndex = new AvaloniaList<int>(newShows.OrderBy(i => i).ToList());

    this.RaisePropertyChanged(nameof(ShowIndexes));
    this.RaisePropertyChanged(nameof(AllShows));
  }

  public void SetShowIndexes (IEnumerable<int> showIndexes)
  {
    // Re-create list to resort it
    _selectedIndex = new AvaloniaList<int>(showIndexes.OrderBy(i => i).ToList());
    this.RaisePropertyChanged(nameof(ShowIndexes));
    this.RaisePropertyChanged(nameof(AllShows));
  }

  // Names the demo commands use for the members above.
  public void UseShow (int index) => AddShowIndex(index);
  public void RemoveShow (int index) => RemoveShowIndex(index);
  public void ControlShowRemoved (int index) => RemoveShowIndexAndShift(index);
  public void UseShows (IEnumerable<int> showIndexes) => SetShowIndexes(showIndexes);

  #region Save and Load parameters

  public void SaveXml (XmlSaveFile saveFile, XmlElement parent)
  {
    XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Selection", ((int)_selection).ToString());

    // The element is appended to the parent only after all its ShowIndex children, in the list's
    // sorted order, are added.
    XmlElement eSelection = saveFile.XmlDoc.CreateElement(nameof(ShowIndexes));
    foreach (int show in _selectedIndex)
    {
      XmlUtils.AppendElement(saveFile.XmlDoc, eSelection, "ShowIndex", show.ToString());
    }
    parent.AppendChild(eSelection);
  }

  public void LoadXml (XmlLoadFile loadFile, XmlNode parent)
  {

    // Resetting first means absent elements leave NO_SHOWS, no indexes and no demo set; nothing is
    // announced during or after loading.
    ResetSelection();
    foreach (XmlNode node in parent.ChildNodes)
    {
      int iTmp;
      if (XmlUtils.TryToLoadEnumAsInt(node, "Selection", typeof (DemoShowsSelection), out iTmp))
      {
        _selection = (DemoShowsSelection)iTmp;
        continue;
      }
      else if (node.Name == nameof(ShowIndexes))
      {
        foreach (XmlNode show in node.ChildNodes)
        {
          int iShow = 0;
          // Each ShowIndex is read with the range 0 to int.MaxValue and is added only when the
          // call returns true.
          if (XmlUtils.TryToLoadInt(show, "ShowIndex", 0, int.MaxValue, ref iShow))
            _selectedIndex.Add(iShow);
        }
      }
    }

    // Re-create list to resort it
    _selectedIndex = new AvaloniaList<int>(_selectedIndex.OrderBy(i => i).ToList());
  }

  #endregion Save and Load parameters
}

/// <summary>
/// Which shows a demo plays: none, all, or the ones selected; saved as its int, in the order of
/// the demo view's choices ("Don't use shows", "All Shows", "Selected Shows").
/// </summary>
public enum DemoShowsSelection
{
  NO_SHOWS,
  ALL_SHOWS,
  SELECTED_SHOWS,
  /// <summary>
  /// These aliases share the values 0, 1 and 2 with the names above, so files store the same ints
  /// whichever name the code uses.
  /// </summary>
  None = NO_SHOWS,
  All = ALL_SHOWS,
  Selected = SELECTED_SHOWS
}
