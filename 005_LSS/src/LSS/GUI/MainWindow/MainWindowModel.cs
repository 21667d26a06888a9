/*
 * Holds main-window state: the active timeline, the preview time and a selection of events kept as
 * indexes into an event list. Select, SelectOnly and UnselectAllEvents change the index list and
 * raise a "SelectedEvents" change, while Reset clears it without a notification. SelectedEvents
 * turns the indexes back into events each time it is read. Indexes are taken from each event's own
 * timeline but looked up in ActiveTimeline, so they only point at the intended events while those
 * are the same timeline.
 */
using Avalonia.Collections;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;

namespace LSS.GUI.MainWindow
{
    public class MainWindowModel:WindowModel
    {
        Timeline? activeTimeline = null;
        public Timeline? ActiveTimeline
        {
            get { return activeTimeline; }
            set
            {
                // Assigning the same timeline again returns early, and neither branch raises a
                // change notification.
                if (activeTimeline == value) return;
                activeTimeline = value;
            }
        }

        long previewTime;
        public long PreviewTime
        {
            get
            {
                return previewTime;
            }
            set
            {
                if (previewTime == value) return;
                previewTime = value;
            }
        }

        /// <summary>
        /// Positions of selected events in selection order; Add does not filter repeats, so
        /// selecting one event twice stores its index twice.
        /// </summary>
        AvaloniaList<int> selectedEventsIndexes = new AvaloniaList<int>();
        public IAvaloniaReadOnlyList<TimelineEvent> SelectedEvents
        {
            get
            {
                // A new list is built on every read, so a caller holds a snapshot that later
                // selection changes do not alter.
                var events = new AvaloniaList<TimelineEvent>();
                var timeline = this.ActiveTimeline;
                if (timeline != null)
                {
                    TimelineEvent ev;
                    foreach(var index in selectedEventsIndexes)
                    {
                        // Each stored index is looked up in the active timeline's current events;
                        // for example, indexes [2, 0] yield the third event and then the first.
                        ev = timeline.GetEvents()[index];
                        events.Add(ev);
                    }
                }
                return events;
            }
        }

        public TimelineUC? ActiveTimelineUC
        {
            get
            {
                if (ActiveTimeline == null)
                {
                    return null;
                }
                    

                // The control is fetched from the application context on each read rather than
                // cached in the model.
                return ApplicationHost.GetInstance().Context.GetTimelineUC(ActiveTimeline);
            }
        }
        public override void Reset()
        {
            this.selectedEventsIndexes.Clear();
        }


        public bool IsSelected(TimelineEvent ev)
        {
            // Selection is tested by position only, so any event at a stored index reports as
            // selected.
            int index = ev != null ? ev.Timeline.GetEvents().IndexOf(ev) : -1;
            if (ev == null) return false;
            return selectedEventsIndexes.Contains(index);
        }

        public void Select(TimelineEvent ev)
        {
            int index = ev != null ? ev.Timeline.GetEvents().IndexOf(ev) : -1;
            selectedEventsIndexes.Add(index);
            {
                this.RaisePropertyChanged("SelectedEvents");
            }
        }

        public void Select(List<TimelineEvent> events)
        {
            TimelineEvent ?example = null;
            foreach(TimelineEvent ev in events)
            {
                example = ev;
                int index;
                if(example != null)
                {
                    index = example.Timeline.GetEvents().IndexOf(example);
                } else
                {
                    index = -1;
                }
                selectedEventsIndexes.Add(index);
            }
            this.RaisePropertyChanged("SelectedEvents");
        }

        public void SelectOnly(TimelineEvent ev)
        {
            // Clearing first leaves exactly one index stored after this call.
            selectedEventsIndexes.Clear(); int index = ev != null ? ev.Timeline.GetEvents().IndexOf(ev) : -1; selectedEventsIndexes.Add(index);
            {
                this.RaisePropertyChanged("SelectedEvents");
            }
        }

        public void SelectOnly(List<TimelineEvent> events)
        {
            TimelineEvent? example = null;
            // The previous selection is dropped before the new events are added, so only this
            // list's events remain selected.
            selectedEventsIndexes.Clear(); foreach(TimelineEvent ev in events)
            {
                example = ev;
                int index;
                if(example != null)
                {
                    index = example.Timeline.GetEvents().IndexOf(example);
                } else
                {
                    index = -1;
                }
                selectedEventsIndexes.Add(index);
            }
            this.RaisePropertyChanged("SelectedEvents");

        }

        public void UnselectAllEvents()
        {
            selectedEventsIndexes.Clear();
            {
                this.RaisePropertyChanged("SelectedEvents");
            }
        }

        /// <summary>
        /// Fields are copied directly, bypassing the setters; the index list is copied element by
        /// element so the clone's selection changes independently, while the timeline object itself
        /// is shared.
        /// </summary>
        public override MainWindowModel Clone()
        {
            var model = new MainWindowModel();
            model.activeTimeline = activeTimeline;
            model.previewTime = previewTime;
            foreach (int index in this.selectedEventsIndexes)
            {
                model.selectedEventsIndexes.Add(index);
            }
            return model;
        }
    }
}
