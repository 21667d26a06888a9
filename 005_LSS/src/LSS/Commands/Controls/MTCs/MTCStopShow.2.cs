/*
 * Stops show playback and leaves MTC-driven mode, then brings the timeline and preview time up to
 * date. Execute stops the show twice, keeping the GetSecondShow reference captured between the two
 * calls. It then calls StopPlayingShowFromTime with mStartTime and clears MTCPlay on an MTCPlayer.
 * ExecuteCore refreshes the main timeline control and copies the show's current time into
 * PreviewTime of each main window type that is present. Only the constructor sets the start time:
 * Copy only clears it and Clone builds a fresh instance, so copies and clones hold 0.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.Timelines;
using LSS.GUI.MainWindow;

namespace LSS.Commands.Controls.MTCs
{
    public sealed partial class MTCStopShow : IEditCommand
    {
        public MTCStopShow() { }

        public MTCStopShow(long startTime)
        {
            this.mStartTime = startTime;
        }

        public override string TypeName => "MTCStopShow";

        public override ActionKind ActionType => ActionKind.Control;

        long mStartTime;

        public override string GenerateDescription(ActionContext context)
        {
            return "MTC Stop show";
        }
        /// <summary>
        /// Holds no state that is compared, so any command of exactly the same runtime type counts
        /// as equal.
        /// </summary>
        public override bool CompareProperty(IEditCommand action)
        {
            IEditCommand action1 = action;
            return action1.GetType() == this.GetType();
        }

        public override void Clear()
        {
            mStartTime = 0;
        }

        /// <summary>
        /// The source is ignored; the target's start time becomes 0 whatever the source held.
        /// </summary>
        public override void Copy(IEditCommand action)
        {
            this.Clear();
        }
        
        public override IEditCommand Clone()
        {
            var retVal = new MTCStopShow();
            return retVal;
        }

        public override void Execute(ActionContext context)
        {
            if (context.SelectedShow == null)
                return;
    
            context.RenderingContext.GetShow().Stop();
          
            // The reference is read after the first Stop and set back after the second, so the
            // show keeps the second-show reference it had after the first Stop.
            var secondShow = context.RenderingContext.GetShow().GetSecondShow();

            context.RenderingContext.GetShow().Stop();
            
            context.RenderingContext.GetShow().SetSecondShow(secondShow);

            context.RenderingContext.GetShow().StopPlayingShowFromTime(mStartTime);
            
            if (context.Player is MTCPlayer player)
            {
                player.MTCPlay = false;
            }
        }
        
        public override void ExecuteCore(ActionContext context)
        {
            var secondShow = context.RenderingContext.GetShow().GetSecondShow();

            var timelineUC = context.GetMainTimelineControl(secondShow);
            
            if (timelineUC != null)
            {
                timelineUC.Redraw();
                timelineUC.UpdateButtons();
                timelineUC.UpdatePlayerControls();
            }
            
            // The two window checks are independent; when both windows exist, both previews
            // receive the same time.
            if (context.MainWindow is MainWindow mainWindow)
            {
                mainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetShow().GetTime();
            }
            
            if (context.NewMainWindow is MainView mainView)
            {
                mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetShow().GetTime();
            }
        }
    }
}
