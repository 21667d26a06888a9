/*
 * Two undoable edit commands that act on the application context they are given. SelectShowsAction
 * stores show positions in the context's show list and, on execute or undo, turns them into Show
 * objects and selects or unselects them. It does so in the active SD card view of the shell window
 * or, when there is no shell window, in the last opened SD card window. ChangeSceneCommandAction
 * stores a scene address, a start-or-stop list kind, a slot index and a slot copy; Execute writes
 * that copy into the addressed scene's list, then refreshes the open windows and views that show
 * it. Both build clones by creating an empty command and copying into it.
 */
using LSS.Data;
using LSS.GUI.NewDesign.SceneCommands;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using LSS.GUI.SDCards;
using System.Collections.Generic;

/// <summary>
/// Undo-Redo Select Shows
/// </summary>
public sealed class SelectShowsAction : IEditCommand
{
    #region Members

        /// <summary>
        /// Positions in appContext.WEShows.Shows, not Show objects; they are resolved against that
        /// list every time the command runs, so they must still be valid positions then.
        /// </summary>
        private List<int> _showIndexes = new List<int>();

    #endregion


    #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectShowsAction()
        {
            // Selection commands are kept out of statistics; all three constructors set this the
            // same way.
            IncludeInStatistics = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectShowsAction(int showIndex)
        {
            IncludeInStatistics = false;
            _showIndexes.Add(showIndex);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectShowsAction(List<int> showIndexes)
        {
            IncludeInStatistics = false;
            // The entries are copied, so later changes to the caller's list do not change this
            // command.
            foreach (int showIndex in showIndexes)
            {
                _showIndexes.Add(showIndex);
            }
        }
    #endregion

    #region IEditCommand Interface

        /// <summary>
        /// TypeName
        /// </summary>
        public override string TypeName
        {
            get { return "SelectSDCardShow"; }
        }

        /// <summary>
        /// DisplayName
        /// </summary>
        public override string DisplayName
        {
            get { return "Select show"; }
        }

        /// <summary>
        /// ActionType
        /// </summary>
        public override ActionKind ActionType
        {
            get { return ActionKind.Select; }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _showIndexes.Clear();
        }

        /// <summary>
        /// Copy
        /// </summary>
        public override void Copy(IEditCommand pItem)
        {
            base.Copy(pItem);
            // Emptied first, so copying from a command of another type leaves no indexes; only a
            // SelectShowsAction source adds any.
            _showIndexes.Clear();

            if (pItem is SelectShowsAction aItem)
            {
                foreach (int showIndex in aItem._showIndexes)
                {
                    _showIndexes.Add(showIndex);
                }
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override IEditCommand Clone()
        {
            // Clone works through Copy, so Copy decides what a clone carries.
            SelectShowsAction aNewItem = new SelectShowsAction();
            aNewItem.Copy(this);
            return aNewItem;
        }

        /// <summary>
        /// GenerateDescription
        /// </summary>
        public override string GenerateDescription(ActionContext appContext)
        {
            WEShows weShows = appContext.WEShows;
            // Exactly one index names the show, e.g. index 2 gives "Select " plus the third show's
            // name; zero or several indexes fall through to the generic text.
            if (_showIndexes.Count == 1)
            {
                int showIndex = _showIndexes[0];
                IReadOnlyList<Show> allShows = weShows.Shows;
                string name = allShows[showIndex].Name;
                return "Select " + name;
            }
            return "Select shows";
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override void Execute(ActionContext appContext)
        {
            ShellWindow shellWindow = appContext.NewShellWindow;

            // With a shell window, the selection goes to the SD card view model only when the
            // active view is an SDCardView; any other active view makes the command do nothing.
            if (shellWindow != null)
            {
                SDCardView? view = shellWindow.ActiveView as SDCardView;
                SDCardViewModel? viewModel = view?.ViewModel;

                if (viewModel != null)
                {
                    IReadOnlyList<Show> allShows = appContext.WEShows.Shows;
                    List<Show> shows = new List<Show>();
                    // Indexes are resolved in stored order, so the view model receives the shows
                    // in the order they were recorded.
                    foreach (int showIndex in _showIndexes)
                    {
                        shows.Add(allShows[showIndex]);
                    }
                    viewModel.SelectShows(shows);
                }
            }
            else
            {
                // Without a shell window, the last opened window is taken as the SD card window.
                SDCardWindow window = appContext.LastOpenedWindow as SDCardWindow;
                WEShows weShows = appContext.WEShows;
                IReadOnlyList<Show> allShows = weShows.Shows;
                List<Show> shows = new List<Show>();
                foreach (int showIndex in _showIndexes)
                {
                    shows.Add(allShows[showIndex]);
                }
                window.SDCardWindowModel.SelectShows(shows);
            }
        }

        /// <summary>
        /// InvExecute
        /// </summary>
        public override void InvExecute(ActionContext appContext)
        {
            // Mirrors Execute, with the same two routes, but unselects the same shows instead of
            // selecting them.
            ShellWindow shellWindow = appContext.NewShellWindow;

            if (shellWindow != null)
            {
                SDCardView? view = shellWindow.ActiveView as SDCardView;
                SDCardViewModel? viewModel = view?.ViewModel;

                if (viewModel != null)
                {
                    IReadOnlyList<Show> allShows = appContext.WEShows.Shows;
                    List<Show> shows = new List<Show>();
                    foreach (int showIndex in _showIndexes)
                    {
                        shows.Add(allShows[showIndex]);
                    }
                    viewModel.UnselectShows(shows);
                }
            }
            else
            {
                SDCardWindow window = appContext.LastOpenedWindow as SDCardWindow;
                WEShows weShows = appContext.WEShows;
                IReadOnlyList<Show> allShows = weShows.Shows;
                List<Show> shows = new List<Show>();
                foreach (int showIndex in _showIndexes)
                {
                    shows.Add(allShows[showIndex]);
                }
                window.SDCardWindowModel.UnselectShows(shows);
            }
        }

        /// <summary>
        /// Compare
        /// </summary>
        public override bool CompareProperty(IEditCommand undoItem)
        {
            // Any two show-selection commands match, whatever indexes they hold.
            return undoItem.TypeName == TypeName;
        }
    #endregion
}

/// <summary>
/// Undo-Redo Change Scene Command
/// </summary>
public sealed class ChangeSceneCommandAction : IEditCommand
{
    #region Members

        /// <summary>
        /// Which scene's command lists to edit; Invalid until set by the constructor or Copy.
        /// </summary>
        private SceneAddress _addr = SceneAddress.Invalid;
        /// <summary>
        /// Chooses the list: SceneStartCommand or SceneStopCommand; Execute ignores any other
        /// value.
        /// </summary>
        private ChannelKind _type;
        /// <summary>
        /// Slot position in the chosen list; -1 marks an unset command.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Slot contents written on execute; may be null.
        /// </summary>
        private CommandSlot? _desc;
    #endregion


    #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeSceneCommandAction() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sceneAddress"></param>
        /// <param name="commandType"></param>
        /// <param name="commandIndex"></param>
        /// <param name="desc"></param>
        public ChangeSceneCommandAction(SceneAddress sceneAddress,
                                        ChannelKind commandType,
                                        int commandIndex,
                                        CommandSlot? desc) : base()
        {
            _addr = sceneAddress;
            _type = commandType;
            _index = commandIndex;
            _desc = desc;
        }

    #endregion

    #region IEditCommand Interface

        /// <summary>
        /// TypeName
        /// </summary>
        public override string TypeName
        {
            get { return "ChangeSceneCommand"; }
        }

        /// <summary>
        /// ActionType
        /// </summary>
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            // Returns every field to the values a parameterless construction gives.
            _addr = SceneAddress.Invalid;
            _type = default(ChannelKind);
            _index = -1;
            _desc = null;
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="pItem"></param>
        public override void Copy(IEditCommand pItem)
        {
            Clear();
            // Direct cast: a source of another command type raises InvalidCastException.
            ChangeSceneCommandAction aItem = (ChangeSceneCommandAction)pItem;
            _addr = aItem._addr;
            _type = aItem._type;
            _index = aItem._index;
            // The slot is cloned, so this command and its source do not share one CommandSlot
            // object.
            _desc = aItem._desc != null ? aItem._desc.Clone() : null;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override IEditCommand Clone()
        {
            ChangeSceneCommandAction aNewItem = new ChangeSceneCommandAction();
            aNewItem.Copy(this);
            return aNewItem;
        }

		/// <summary>
		/// Execute
		/// </summary>
		public override void Execute(ActionContext appContext)
        {
            // The scene is looked up again from the bank data by address on each run.
            SceneItem tab = appContext.WEBanks.GetSceneItem(_addr);

            if (_type == ChannelKind.SceneStartCommand)
            {
                // Overwrites the existing slot in place through CopyFrom rather than replacing the
                // list entry.
                tab.StartCommands[_index].CopyFrom(_desc);

                // The start-commands window is refreshed only if it is open.
                var window = appContext.GetWindowByType(typeof(SceneStartCommandsWindow));

                if (window != null)
                {
                    window.UpdateControls();
                }

				var mainWindow = appContext.NewMainWindow;

				var shellWindow = mainWindow?.OwnerWindow as ShellWindow;

				// Dock widgets of the shell's active view are refreshed whatever kind of view it
				// is. The null-conditional chain skips this when there is no main window, no shell
				// owner or no active view.
				shellWindow?.ActiveView?.RefreshAllDockWidgets();

				SceneCommandsView? view = shellWindow?.ActiveView as SceneCommandsView;

				// The command list is rebound only when the view is showing start commands, the
				// list that just changed.
				if (view != null && view.IsStartMode)
				{
					view.UpdateCommandListBinding();
				}
			}
            else if (_type == ChannelKind.SceneStopCommand)
            {
                tab.StopCommands[_index].CopyFrom(_desc);

                var window = appContext.GetWindowByType(typeof(SceneEndCommandsWindow));

                if (window != null)
                {
                    window.UpdateControls();
                }

				var mainWindow = appContext.NewMainWindow;

				var shellWindow = mainWindow?.OwnerWindow as ShellWindow;

				shellWindow?.ActiveView?.RefreshAllDockWidgets();

				SceneCommandsView? view = shellWindow?.ActiveView as SceneCommandsView;

				// Same rule for the stop list: the view is rebound only when it is not in start
				// mode.
				if (view != null && !view.IsStartMode)
				{
					view.UpdateCommandListBinding();
				}
			}
        }
    #endregion
}
