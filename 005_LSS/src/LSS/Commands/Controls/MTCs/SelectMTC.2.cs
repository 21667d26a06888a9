/*
 * Selects an MTC show entry by index in the main windows, or deselects it when the index is -1.
 * Execute writes the index into SelMTCShowIndex of the old main window and the new main view,
 * where each exists, and refreshes that window. GenerateDescription names the show stored at that
 * index in MTCShows. Copy and Clone carry the index.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.MTCs
{
    public sealed class SelectMTC : IEditCommand
    {
        /// <summary>
        /// -1 means no MTC entry is selected; the default constructor and Clear leave it at that
        /// value.
        /// </summary>
        int mMTCIndex = -1;

        public SelectMTC()
        {
        
        }

        public SelectMTC(int index)
        {
            mMTCIndex = index;
        }

        public override string TypeName => "SelectMTC";

        public override ActionKind ActionType => ActionKind.Select;

        public override string GenerateDescription(ActionContext context)
        {
            if (mMTCIndex == -1)
                return "Unselect MTC";

            var mtc = context.WEControls.MTC;

            // Any index other than -1 is used unchecked, so it must be valid for MTCShows.
            var realShow = mtc.MTCShows[mMTCIndex];

            return "Select MTC for " + realShow.Show.Name;
        }

        public override void Clear()
        {
            mMTCIndex = -1;
        }

        public override void Copy(IEditCommand action)
        {
            Clear();
            
            var realAction = (SelectMTC)action;
            
            this.mMTCIndex = realAction.mMTCIndex;
        }

        public override IEditCommand Clone()
        {
            var retVal = new SelectMTC();
            retVal.Copy(this);
            return retVal;
        }
        
        public override void Execute(ActionContext context)
        {
            var mtc = context.WEControls.MTC;

            // The old design is reached through LastOpenedWindow; it updates its controls
            // directly, while the new view refreshes the dock widgets of its shell's active view.
            if (context.LastOpenedWindow is MainWindow mainWindow)
            {
                mainWindow.WindowContext.SelMTCShowIndex = mMTCIndex;
                mainWindow.UpdateControls();
            }
            
            if (context.NewMainWindow is MainView mainView)
            {
                mainView.WindowContext.SelMTCShowIndex = mMTCIndex;
                (mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
