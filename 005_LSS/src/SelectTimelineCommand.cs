	/// <summary>
	/// encapsulates the activation of a timeline
	/// </summary>
	public sealed class SelectTimelineCommand : IEditCommand
	{
		/// <summary>
		/// Timeline selection active before this command ran; RememberOrigValue fills it,
		/// InvExecute restores it and CopyOrigValue passes it to another command.
		/// </summary>
		ShowSelection origTimelineIndex = ShowSelection.Empty;
		/// <summary>
		/// Target selection, set by the constructors; Copy transfers only this field, not
		/// origTimelineIndex.
		/// </summary>
		ShowSelection timelineIndex = ShowSelection.Empty;

		public SelectTimelineCommand() { }

		public SelectTimelineCommand(Timeline timeline)
		{
			// The selection is written through the out parameter; the call's return value is not
			// used.
			Timeline.TryGetSelection(out this.timelineIndex, timeline);
		}

		public SelectTimelineCommand(ShowSelection selection)
		{
			this.timelineIndex = selection;
		}

		public override string TypeName
		{
			get { return "ActivateTimeline"; }
		}

        public override ActionKind ActionType
        {
            // As a Select command, its description is used by CompositeCommand.GenerateDescription
            // only when the composite holds no Edit command.
            get { return ActionKind.Select; }
        }

        public override string GenerateDescription(ActionContext undoRedoInfo)
		{
			return "Activate " + this.timelineIndex.GetDisplayName();
		}

		public override void Clear()
		{
			// Only the target selection is reset; origTimelineIndex keeps its value.
			this.timelineIndex.Reset();
		}

		public override void Copy(IEditCommand sourceCommand)
		{
			// Clear any stored data
			this.Clear();

			// Cast
			SelectTimelineCommand actCmd = (SelectTimelineCommand)sourceCommand;

			// Copy member data.
			this.timelineIndex = actCmd.timelineIndex;
		}

		public override IEditCommand Clone()
		{
			SelectTimelineCommand actCmd = new SelectTimelineCommand();
			actCmd.Copy(this);
			return actCmd;
		}

		public override void Execute(ActionContext undoRedoInfo)
		{
            // Rendering is stopped before the active timeline changes.
            if (undoRedoInfo.RenderingContext.GetContext().isRendering())
            {
                undoRedoInfo.RenderingContext.GetContext().stopRender();
            }

            // The outgoing timeline is read from the rendering context, not from a window model.
            Timeline activeTimeline = undoRedoInfo.RenderingContext.GetContext().getActiveTimeline();
            // Deactivate the original timeline in case sync is enabled
			if (activeTimeline != null)
			{
				// Stop playback
				if (undoRedoInfo.Player?.IsPlaying ?? false)
				{
					// Playback is only touched when a player exists and reports playing; the
					// null-conditional with ?? false treats a missing player as not playing.
					if (undoRedoInfo.Player.IsPlaying)
					{
						undoRedoInfo.Player.Stop(activeTimeline.GetState().Framerate);
					}
					else
					{
						undoRedoInfo.Player.Play(activeTimeline.GetState().Framerate, true);
					}
					// Reset to start of timeline.
					undoRedoInfo.Player.Stop(activeTimeline.GetState().Framerate);
				}

                // The outgoing timeline's controls are looked up in both window styles; each one
                // found is redrawn and deactivated.
                var mainTimelineUC = undoRedoInfo.GetMainTimelineControl(activeTimeline);
                var timelineUC2 = undoRedoInfo.GetTimelineControl2(activeTimeline);

                if (mainTimelineUC != null)
                {
                    mainTimelineUC.Redraw();
                    mainTimelineUC.Deactivate();
                }

                if (timelineUC2 != null)
                {
                    timelineUC2.Redraw();
                    timelineUC2.Deactivate();
                }
            }

            // Get the timeline
            Timeline timeline = Timeline.GetTimelineOf(this.timelineIndex);
            // If the selection resolves to no timeline, Player becomes null and the rendering
            // context is given a null active timeline.
            if (timeline != null)
            {
                // Get a TimelinePlayer
                undoRedoInfo.Player = undoRedoInfo.GetTimelinePlayer(timeline);
            }
            else
            {
                undoRedoInfo.Player = null;
            }

            // The rendering context is switched before the windows are updated, and the second
            // window later reads it back.
            undoRedoInfo.RenderingContext.GetContext().setActiveTimeline(timeline);

            // Execute takes the classic window from MainOpenedWindow, while InvExecute and
            // RememberOrigValue use MainWindow.
            LSS.GUI.MainWindow.MainWindow mainWindow = undoRedoInfo.MainOpenedWindow;
            if (mainWindow != null)
            {
                mainWindow.showsDockWindow?.ShowsUC.UpdateControls();

                // Activate the timeline
                mainWindow.MainWindowModel.ActiveTimeline = timeline;

                // The new timeline's control is redrawn, has its buttons refreshed, and is
                // activated.
                LSS.GUI.MainWindow.TimelineUC timelineUC = undoRedoInfo.GetMainTimelineControl(timeline);
                if (timelineUC != null)
                {
                    timelineUC.Redraw();
                    timelineUC.UpdateButtons();
                    timelineUC.Activate();
                }
            }

            LSS.GUI.NewDesign.MainWindow.MainView new_mainWindow = undoRedoInfo.NewMainWindow;
            if (new_mainWindow != null)
            {
                // Update the UC
                new_mainWindow.ShowsUC?.UpdateControls();

                // Activate the timeline
                new_mainWindow.MainWindowModel.ActiveTimeline = timeline;

                LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUC = undoRedoInfo.GetTimelineControl2(timeline);
                if (timelineUC != null)
                {
                    timelineUC.Redraw();
                    timelineUC.UpdateButtons();
                    timelineUC.Activate();
                }

                // The context's active timeline is read again after setActiveTimeline; its
                // second-style control is deactivated only when it is non-null and differs from
                // the timeline just selected.
                Timeline activeTimeline2 = undoRedoInfo.RenderingContext.GetContext().getActiveTimeline();
                if (activeTimeline2 != null && activeTimeline2 != timeline)
                {
                    var TimelineUC = undoRedoInfo.GetTimelineControl2(activeTimeline2);
                    if (TimelineUC != null)
                    {
                        TimelineUC.Redraw();
                        TimelineUC.Deactivate();
                    }
                }
            }
        }

		/// <summary>
		/// Undo mirrors Execute but targets origTimelineIndex, and it does not call UpdateButtons
		/// on the reactivated controls.
		/// </summary>
		public override void InvExecute(ActionContext undoRedoInfo)
		{
            if (undoRedoInfo.RenderingContext.GetContext().isRendering())
            {
                undoRedoInfo.RenderingContext.GetContext().stopRender();
            }

            Timeline deactivateTimeline = undoRedoInfo.RenderingContext.GetContext().getActiveTimeline();
            if (deactivateTimeline != null)
            {
                // Stop playback
                if (undoRedoInfo.Player?.IsPlaying ?? false)
                {
                    if (undoRedoInfo.Player.IsPlaying)
                    {
                        undoRedoInfo.Player.Stop(deactivateTimeline.GetState().Framerate);
                    }
                    else
                    {
                        undoRedoInfo.Player.Play(deactivateTimeline.GetState().Framerate, true);
                    }
                    // Reset to start of timeline.
                    undoRedoInfo.Player.Stop(deactivateTimeline.GetState().Framerate);
                }

                var TimelineUC = undoRedoInfo.GetMainTimelineControl(deactivateTimeline);
                var TimelineUC2 = undoRedoInfo.GetTimelineControl2(deactivateTimeline);

                if (TimelineUC != null)
                {
                    TimelineUC.Redraw();
                    TimelineUC.Deactivate();
                }

                if (TimelineUC2 != null)
                {
                    TimelineUC2.Redraw();
                    TimelineUC2.Deactivate();
                }
            }

            // Find the timeline
            Timeline timeline = Timeline.GetTimelineOf(this.origTimelineIndex);
            // Same handling as Execute: an original selection that resolves to no timeline leaves
            // no player and no active timeline.
            if (timeline != null)
            {
                // Found the timeline
                undoRedoInfo.Player = undoRedoInfo.GetTimelinePlayer(timeline);
            }
            else
            {
                undoRedoInfo.Player = null;
            }

            undoRedoInfo.RenderingContext.GetContext().setActiveTimeline(timeline);

            // The classic window comes from MainWindow here, unlike the MainOpenedWindow used in
            // Execute.
            LSS.GUI.MainWindow.MainWindow mainWindow = undoRedoInfo.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.showsDockWindow?.ShowsUC.UpdateControls();

                // Activate
                mainWindow.MainWindowModel.ActiveTimeline = timeline;
                var TimelineUc = undoRedoInfo.GetMainTimelineControl(timeline);
                if (TimelineUc != null)
                {
                    TimelineUc.Redraw();
                    TimelineUc.Activate();
                }
            }

            LSS.GUI.NewDesign.MainWindow.MainView new_mainWindow = undoRedoInfo.NewMainWindow;
            if (new_mainWindow != null)
            {
                new_mainWindow.ShowsUC?.UpdateControls();

                new_mainWindow.MainWindowModel.ActiveTimeline = timeline;
                var TimelineUc = undoRedoInfo.GetTimelineControl2(timeline);
                if (TimelineUc != null)
                {
                    TimelineUc.Redraw();
                    TimelineUc.Activate();
                }

                // Same check as in Execute: the control of a different, non-null active timeline
                // in the context is deactivated.
                Timeline activeTimeline2 = undoRedoInfo.RenderingContext.GetContext().getActiveTimeline();
                if (activeTimeline2 != null && activeTimeline2 != timeline)
                {
                    var TimelineUc_2 = undoRedoInfo.GetTimelineControl2(activeTimeline2);
                    if (TimelineUc_2 != null)
                    {
                        TimelineUc_2.Redraw();
                        TimelineUc_2.Deactivate();
                    }
                }
            }
        }

		/// <summary>
		/// CompositeCommand.Execute calls this before the first Execute while its remembered flag
		/// is set, so the captured timeline is the one active before the switch.
		/// </summary>
		public override void RememberOrigValue(ActionContext undoRedoInfo)
		{
			// Remember the original timeline index
			Timeline activeTimeline = undoRedoInfo.MainWindow?.MainWindowModel.ActiveTimeline;
			// The classic window's model is preferred; the new window's model is used only when
			// the first gives no timeline. If both give none, TryGetSelection receives null.
			if (activeTimeline == null && undoRedoInfo.NewMainWindow != null)
			{
				activeTimeline = undoRedoInfo.NewMainWindow.MainWindowModel.ActiveTimeline;
			}
			Timeline.TryGetSelection(out this.origTimelineIndex, activeTimeline);
		}

		public override bool CompareProperty(IEditCommand cmd)
		{
			// Any two SelectTimelineCommand instances match, whichever timelines they select, so
			// composites of selection commands compare equal by shape alone.
			return cmd.GetType() == this.GetType();
		}

		public override bool CopyOrigValue(IEditCommand cmd)
		{
			// The cast throws InvalidCastException if cmd is not a SelectTimelineCommand.
			SelectTimelineCommand actCmd = (SelectTimelineCommand)cmd;
			actCmd.origTimelineIndex = this.origTimelineIndex;

			// The original selection is copied into the target, but false is still returned, so a
			// CompositeCommand.CopyOrigValue that ANDs the results of its children returns false
			// whenever it contains one of these.
			return false;
		}
	}
