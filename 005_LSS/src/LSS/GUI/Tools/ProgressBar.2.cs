/*
 * Holds the state of a progress indicator as a ReactiveUI object that bound views observe. The two
 * titles are set directly, while the active flag and the progress fraction change only through
 * Start, Next and Stop. Each of those three raises change notices for the stored values and for
 * the properties derived from them. Start resets progress to 0 and activates, Next stores a new
 * fraction, and Stop deactivates and resets.
 */
using ReactiveUI;
using System;

namespace LSS.GUI.Tools
{
    public class ProgressBar : ReactiveObject
    {
        private bool isActive = false;

        private string? mainTitle;

        private string? title;

        private double loadingProgress;

        public bool IsActive => isActive;

        public string? MainTitle
        {
            get => mainTitle;
            set
            {
                if (mainTitle == value)
                    return;

                mainTitle = value;
                this.RaisePropertyChanged(nameof(this.MainTitle));
            }
        }

        public string? Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        public int ProgressBarWidth => 300;
        /// <summary>
        /// Pixel length of the filled part: 300 times the fraction, truncated toward zero; for
        /// example, 0.5 gives 150. The value passed to Next is used as given.
        /// </summary>
        public int ProgressBarPos => (int)(ProgressBarWidth * loadingProgress);

        /// <summary>
        /// Percentage text: Math.Round with default midpoint handling rounds to even, so 0.456
        /// gives "46" and 0.125 gives "12".
        /// </summary>
        public string LoadingProgressTitle => $"{Math.Round(loadingProgress * 100)}";

        public double LoadingProgress => this.loadingProgress;

        public void Start()
        {
            loadingProgress = 0;
            isActive = true;
            this.RaisePropertyChanged(nameof(this.IsActive));
            // Title is re-announced even though Start does not change it, so bound views re-read
            // its current text.
            this.RaisePropertyChanged(nameof(this.Title));
            this.RaisePropertyChanged(nameof(this.LoadingProgress));
            this.RaisePropertyChanged(nameof(this.LoadingProgressTitle));
            this.RaisePropertyChanged(nameof(this.ProgressBarPos));
            this.RaisePropertyChanged(nameof(this.ProgressBarWidth));
        }

        public void Stop()
        {
            isActive = false;
            loadingProgress = 0;
            this.RaisePropertyChanged(nameof(this.IsActive));
            // Stop does not raise ProgressBarPos, so a view bound to it keeps the old position
            // until Start or Next raises it.
            this.RaisePropertyChanged(nameof(this.Title));
            this.RaisePropertyChanged(nameof(this.LoadingProgress));
            this.RaisePropertyChanged(nameof(this.LoadingProgressTitle));
        }

        /// <summary>
        /// Next does not check IsActive.
        /// </summary>
        public void Next(double loadingProgress)
        {
            this.loadingProgress = loadingProgress;

            this.RaisePropertyChanged(nameof(this.LoadingProgress));
            this.RaisePropertyChanged(nameof(this.LoadingProgressTitle));
            this.RaisePropertyChanged(nameof(this.ProgressBarPos));
            this.RaisePropertyChanged(nameof(this.ProgressBarWidth));
        }
    }
}
