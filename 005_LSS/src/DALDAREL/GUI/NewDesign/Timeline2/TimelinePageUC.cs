/*
 * Timeline types for the new design. TimelineUC2 exposes its graph window as a TimelineGraphUC2,
 * and that type exposes a TimeGraphEditor that holds a selected point index. The only stored state
 * is that index and the timeline's visible duration. Every other member either returns a default
 * value (null or false) or has an empty body.
 */
using System.Reflection.Metadata;
using System.Threading.Channels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using LSS;
using LSS.GUI;
using NP.Utilities;

namespace LSS.GUI.NewDesign.Timeline2
{
    public class TimeGraphEditor
    {
        /// <summary>
        /// Backing field for SelectedPoint. The setter stores any int, including negative values,
        /// and does not check it against any range.
        /// </summary>
        private int _selectedPoint;

        public int SelectedPoint
        {
            get => _selectedPoint;
            set => _selectedPoint = value;
        }

        public void SetHighlightTimeBySelGraphPoint()
        {
        }
    }

    public class TimelineGraphUC2
    {
        public bool IsOpened => false;

        public TimelineEvent Event => null;

        public TimeGraphEditor TimeGraphEditor => null;

        public void UpdateControls()
        {
        }
    }

    public class TimelineUC2
    {
        /// <summary>
        /// Starts at 1,000,000. Under the microsecond unit given in the VisibleDuration summary,
        /// that is one second.
        /// </summary>
        private long _visibleDuration = 1000000;

        public TimelineGraphUC2 GraphWindow => null;


        public void Redraw() { }


        /// <summary>
        /// Volume of the currently displayed samples in microseconds
        /// </summary>
        public long VisibleDuration
        {
            get { return _visibleDuration; }
            // The setter stores the value as given and accepts zero or negative durations. It
            // calls neither Redraw nor UpdateHScrollbar itself.
            set
            {
                _visibleDuration = value;
            }
        }

        public void UpdateHScrollbar()
        {
        }

        public bool IsVisible => false;

        public void Activate() { }
        public void Deactivate() { }
        public void SetSource(PluginBase source, string file)
        {
        }

        public void UpdateButtons()
        {
        }

        public void UpdateWorkingDuration()
        {
        }

        public void OpenGraphWindow(EffectBase effect)
        {
        }

        public void CloseGraphWindow()
        {
        }

        public void StopPlayer()
        {
        }

        public void UpdatePlayerControls()
        {
        }

        public void UpdateScrollbarByEffects()
        {
        }
    }
}
