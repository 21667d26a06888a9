/*
 * Keeps an ordered, observable list of Show objects as a module and tracks a selected index that
 * falls back to the first show whenever it is out of range. Add, Insert, Remove and Clear raise
 * change notifications for both Shows and ShowsWithOff. Save writes one "Show" element per show
 * under the given parent, and Load clears the list before it rebuilds it from those elements. Copy
 * clears the list, takes the source's selected index and clones each of its shows.
 */
using Avalonia.Collections;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

namespace LSS.Data
{
	public class WEShows
		: ReactiveObject, IModule
	{
		public static string TypeName = "Shows";

		public WEShows()
		{
		}

		public string Name => TypeName;

		public int Count => shows.Count;
		AvaloniaList<Show> shows = new AvaloniaList<Show>();
		internal IAvaloniaReadOnlyList<Show> Shows => shows;

		public IAvaloniaReadOnlyList<Show> ShowsWithOff
		{
			get
			{
				AvaloniaList<Show> ret = new AvaloniaList<Show>();

				for (int i = 0; i < shows.Count; i++)
				{
					ret.Add(shows[i]);
				}

				// The shared off entry is appended after the real shows, so the result holds Count
				// + 1 items, and a new list is built on every read.
				ret.Add((Show)ShowOffValues.GetInstance());

				return ret;
			}
		}

		int selectedShowIndex = -1;
		public int SelectedShowIndex
		{
			get => selectedShowIndex;
			set
			{
				// An out-of-range value is not stored: with three shows, setting 5 selects 0, and
				// with no shows it selects -1.
				if (false == Arrays.IsInArrayRange(value, shows))
				{
					selectedShowIndex = shows.Count > 0 ? 0 : -1;
					return;
				}

				selectedShowIndex = value;
			}
		}

		public Show? SelectedShow
		{
			get
			{
				if (shows.Count == 0)
					return null;

				// The stored index can go stale after removals, so it is repaired here: index 2
				// with only two shows left returns shows[0].
				if (false == Arrays.IsInArrayRange(selectedShowIndex, shows))
					selectedShowIndex = 0;

				return shows[selectedShowIndex];
			}

			set
			{
				// Shows are matched by reference, so a show that is not in the list leaves the
				// selection unchanged.
				for (int i = 0; i < shows.Count; i++)
				{
					if (ReferenceEquals(shows[i], value))
					{
						if (i == selectedShowIndex)
							return;

						selectedShowIndex = i;
						return;
					}
				}
			}
		}

		#region API

		public Show? GetShow(int index)
		{
			// -1 stands for no selection; any other index goes to the list without a range check.
			if (-1 == index)
				return null;

			return shows[index];
		}

		public bool Contains(string sceneName)
		{
			foreach (var show in Shows)
			{
				if (show.Name == sceneName)
					return true;
			}
			return false;
		}
		#endregion

		public void Init()
		{

		}

		public void CloseSoftware()
		{

		}

		public int IndexOf(Show show)
		{
			return shows.IndexOf(show);
		}

		public bool IsInArrayRange(int showIndex)
		{
			return Arrays.IsInArrayRange(showIndex, shows);
		}

		public void Add(Show show)
		{
			shows.Add(show);
			this.RaisePropertyChanged(nameof(Shows));
			this.RaisePropertyChanged(nameof(ShowsWithOff));
		}

		public void Insert(int index, Show show)
		{
			shows.Insert(index, show);
			this.RaisePropertyChanged(nameof(Shows));
			this.RaisePropertyChanged(nameof(ShowsWithOff));
		}

		public void Remove(int index)
		{
			Show show = shows[index];
			shows.Remove(show);
			this.RaisePropertyChanged(nameof(Shows));
			this.RaisePropertyChanged(nameof(ShowsWithOff));
		}


		public void Save(XmlSaveFile saveFile, XmlElement parent)
		{
			foreach (var show in shows)
			{
				XmlElement newChild = saveFile.XmlDoc.CreateElement("Show");
				show.SaveShow(saveFile, newChild);

				parent.AppendChild(newChild);
			}
		}

		public void Load(XmlLoadFile loadFile, XmlNode parent)
		{
			// The list is cleared first so that loaded shows replace the current ones rather than
			// adding to them.
			Clear();

			foreach (XmlNode child in parent.ChildNodes)
			{
				if (child.Name != "Show")
					continue;

				Show newShow = new Show();
				// A show whose LoadShow returns false is skipped, and the rest still load.
				if (false == newShow.LoadShow(loadFile, child))
					continue;

				shows.Add(newShow);
			}
		}

		public void Preclear()
		{
		}

		public void Clear()
		{
			foreach (var sh in shows)
				sh.Reset();

			shows.Clear();
			// Every show is reset before the list is emptied, and the selection then marks no
			// show.
			selectedShowIndex = -1;

			this.RaisePropertyChanged(nameof(Shows));
			this.RaisePropertyChanged(nameof(ShowsWithOff));
		}

		public void Copy(IModule elem)
		{
			Clear();

			WEShows srcShows = elem as WEShows;

			selectedShowIndex = srcShows.selectedShowIndex;

			foreach (Show srcSh in srcShows.Shows)
			{
				// Each show is cloned, so the two modules do not share Show instances.
				Show dstSh = srcSh.Clone();
				shows.Add(dstSh);
			}
		}

		public string GenerateUniqueShowName(string showName)
		{
			showName = FilePaths.RemoveLastWhiteSpaces(showName);

			// Trailing whitespace is trimmed first, and the counter in the name is increased until
			// no existing show uses it.
			while (true)
			{
				if (true == ExistShowName(showName))
					showName = FilePaths.IncrementCounterForName(showName);
				else
					break;
			}

			return showName;
		}

		public bool ExistShowName(string showName)
		{
			foreach (var show in shows)
			{
				if (show.Name == showName)
					return true;
			}
			return false;
		}
	}
}
