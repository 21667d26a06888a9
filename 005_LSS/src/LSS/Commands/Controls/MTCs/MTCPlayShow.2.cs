/*
 * Starts playback of the selected show from a stored start time under MTC control, then refreshes
 * the matching timeline. Execute clears the scene selection and, when the player is an MTCPlayer,
 * sets its MTCPlay flag before playing from mStartTime. ExecuteCore redraws the main timeline
 * control found for the show returned by GetSecondShow and updates its buttons and player
 * controls. Both methods return at once when no show is selected. Copy and Clone carry the start
 * time, so a clone plays from the same point.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.Timelines;
using LSS.GUI.MainWindow;

namespace LSS.Commands.Controls.MTCs
{
    public sealed partial class MTCPlayShow : IEditCommand
    {
        public MTCPlayShow() { }

        public MTCPlayShow(long startTime)
        {
            mStartTime = startTime;
        }

        public override string TypeName => "MTCPlayShow";
    
        public override ActionKind ActionType => ActionKind.Control;

        public long StartTime
        {
            get => mStartTime;
            set
            {
                // Assigning the current value returns early; no property change is raised here
                // either way.
                if (mStartTime == value)
                    return;

                mStartTime = value;
            }
        }
        
        long mStartTime;
        
        public override string GenerateDescription(ActionContext context)
        {
            return "MTC Play show";
        }

        public override void Clear()
        {
            mStartTime = 0;
        }

        public override void Copy(IEditCommand action)
        {
            // The cast below throws InvalidCastException when the source is not an MTCPlayShow.
            Clear();
            
            var realAction = (MTCPlayShow)action;

            mStartTime = realAction.mStartTime;
        }
        
        public override IEditCommand Clone()
        {
            var retVal = new MTCPlayShow();
            retVal.Copy(this);
            return retVal;
        }
        
        public override void Execute(ActionContext context)
        {
            if (context.SelectedShow == null)
                return;
            
            context.RenderingContext.GetShow().GetSecondShow();
            ApplicationController.GetInstance().Context.SelectScene(null, false);

            // With any other player type no playback starts, and only the scene selection is
            // cleared.
            if (context.Player is MTCPlayer player)
            {
                player.MTCPlay = true;
                context.RenderingContext.GetShow().Play(mStartTime, false);
            }
        }
        
        public override void ExecuteCore(ActionContext context)
        {
            if (context.SelectedShow == null)
                return;

            var secondShow = context.RenderingContext.GetShow().GetSecondShow();
            
            var timelineUC = context.GetMainTimelineControl(secondShow);
            
            if (timelineUC != null)
            {
                timelineUC.Redraw();
                timelineUC.UpdateButtons();
                timelineUC.UpdatePlayerControls();
            }
        }
    }
}
