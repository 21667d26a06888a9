/*
 * Holds the main window's view state: the active timeline, a preview time and the selected
 * timeline events. The selection is kept as integer indexes into a timeline's clip list, not as
 * event references. SelectedEvents turns those indexes back into events against ActiveTimeline
 * each time it is read. Every method that changes the selection, except Reset, raises a change
 * notification for SelectedEvents so that bound views query it again.
 */
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Collections.Generic;

namespace LSS.GUI.MainWindow
{

    public class MainWindowModel : WindowModel
    {
        Timeline activeTimeline;

        public MainWindowModel() : base()
        {
            
        }

        public Timeline ActiveTimeline
        {
            get => activeTimeline;
            // The field is assigned only when the value differs, and no change notification is
            // raised here.
            set
            {
                if (activeTimeline == value)
                    return;

                activeTimeline = value;
            }
        }

        long previewTime;

        public long PreviewTime
        {
            get => previewTime;
            set
            {
                if (previewTime == value)
                    return;

                previewTime = value;
            }
        }

        AvaloniaList<int> selectedEventsIndexes = new AvaloniaList<int>();

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot, which is empty when no
        /// timeline is active. Each stored index is looked up in ActiveTimeline's GetClips(), so an
        /// index stored twice yields its event twice.
        /// </summary>
        public IAvaloniaReadOnlyList<TimelineEvent> SelectedEvents
        {
            get
            {
                var ret = new AvaloniaList<TimelineEvent>();

                var timeline = ActiveTimeline;
                if (timeline != null)
                {
                    foreach (int ind in selectedEventsIndexes)
                    {
                        var ev = timeline.GetClips()[ind];
                        ret.Add(ev);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Resolves the control for the active timeline through the application context, and
        /// returns null when no timeline is active.
        /// </summary>
        public TimelineUC ActiveTimelineUC
        {
            get
            {
                var activeTimeline = ActiveTimeline;

                if (activeTimeline == null)
                    return null;

                var uc = ApplicationController.GetInstance().Context.hvs(activeTimeline);

                return uc;
            }
        }

        /// <summary>
        /// Clears the selection without raising a change notification, unlike UnselectAllEvents.
        /// </summary>
        public override void Reset()
        {
            selectedEventsIndexes.Clear();
        }

        /// <summary>
        /// Returns false for null. Otherwise the event's position in its own timeline's clip list
        /// is searched for among the stored indexes, so the check is by position, not by identity.
        /// </summary>
        public bool IsSelected(TimelineEvent ev)
        {
            int ind = ev?.Timeline.GetClips().IndexOf(ev) ?? -1;

            if (ev == null)
                return false;

            return selectedEventsIndexes.Contains(ind);
        }

        public void Select(TimelineEvent ev)
        {
            int ind = ev?.Timeline.GetClips().IndexOf(ev) ?? -1;

            selectedEventsIndexes.Add(ind);
            this.RaisePropertyChanged(nameof(SelectedEvents));
        }

        /// <summary>
        /// Appends each event's index to the current selection without filtering duplicates, so an
        /// event that is already selected gets its index stored again. A single notification is
        /// raised after the whole list.
        /// </summary>
        public void Select(List<TimelineEvent> events)
        {
            TimelineEvent prevEvent = null;
            foreach (var ev in events)
            {
                prevEvent = ev;

                int ind = -1;

                if (prevEvent != null)
                    ind = prevEvent.Timeline.GetClips().IndexOf(prevEvent);

                selectedEventsIndexes.Add(ind);
            }

            this.RaisePropertyChanged(nameof(SelectedEvents));
        }

        public void SelectOnly(TimelineEvent ev)
        {
            selectedEventsIndexes.Clear();

            int ind = ev?.Timeline.GetClips().IndexOf(ev) ?? -1;

            selectedEventsIndexes.Add(ind);
            this.RaisePropertyChanged(nameof(SelectedEvents));
        }

        public void SelectOnly(List<TimelineEvent> events)
        {
            selectedEventsIndexes.Clear();

            TimelineEvent prevEvent = null;
            foreach (var ev in events)
            {
                prevEvent = ev;

                int ind = -1;

                if (prevEvent != null)
                    ind = prevEvent.Timeline.GetClips().IndexOf(prevEvent);

                selectedEventsIndexes.Add(ind);
            }

            this.RaisePropertyChanged(nameof(SelectedEvents));
        }

        public void UnselectAllEvents()
        {
            selectedEventsIndexes.Clear();
            this.RaisePropertyChanged(nameof(SelectedEvents));
        }

        /// <summary>
        /// The indexes are copied into the clone's own list, so later selection changes on either
        /// model leave the other alone. The timeline reference is shared.
        /// </summary>
        public override MainWindowModel Clone()
        {
            var clone = new MainWindowModel();
            clone.activeTimeline = activeTimeline;
            clone.previewTime = previewTime;

            foreach (var selEvInd in selectedEventsIndexes)
                clone.selectedEventsIndexes.Add(selEvInd);

            return clone;
        }
    }
}
