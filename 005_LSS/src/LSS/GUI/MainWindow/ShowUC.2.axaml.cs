/*
 * A child widget that shows one show's timeline by way of its timeline control. The show is read
 * back from that control. On closing, the timeline is detached under a write lock. UpdateControls
 * redraws the timeline and refreshes the time position and player controls.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace LSS.GUI.MainWindow
{
    public partial class ShowUC : ChildWidget
    {
        public ShowUC()
        {
            InitializeComponent();
        }

        public ShowUC(Show show)
        {
            InitializeComponent();

            timelineUC.Timeline = show.Timeline;
           
        }

        public Show Show
        {
            get
            {
                // Returns null rather than throwing while the timeline control field is unset.
                if (timelineUC == null)
                    return null;

                return timelineUC.Show;
            }
        }

        public TimelineUC TimelineUC
        {
            get { return timelineUC; }
        }

        public MainWindow MainWindow
        {
            get { return (MainWindow)ParentWindow; }
        }

        public override void OnClosing()
        {
            // The detach happens inside the shared lock manager's write lock, so code holding that
            // lock never sees the timeline change partway through.
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                timelineUC.Timeline = null;
            }
        }

        public override void UpdateControls()
        {            
            timelineUC.Redraw();
            timelineUC.UpdateTimePos();
            timelineUC.UpdatePlayerControls();
        }
    }
}
