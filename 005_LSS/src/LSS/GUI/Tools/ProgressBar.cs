/*
 * Holds the state of a progress indicator for data binding. Start activates it and resets progress
 * to zero, Next sets the current fraction, and Stop deactivates and resets it. Each of them raises
 * change notifications for the values it affects.
 */
using System;
using ReactiveUI;

namespace LSS.GUI.Tools;

public class ProgressBar : ReactiveObject
{
	private bool isActive;
	private string mainTitle;
	private string title;
	private double loadingProgress;

	public bool IsActive => isActive;

	public string MainTitle {
		get => mainTitle;
		set
		{
			if (mainTitle == value) return;
			mainTitle = value;
			this.RaisePropertyChanged(nameof(MainTitle));
		}
	}

	public string Title
	{
		get => title;
		set
		{
			if (title == value) return;
			title = value;
			this.RaisePropertyChanged(nameof(Title));
		}
	}

	public int ProgressBarWidth => 300;
	/// <summary>
	/// Progress is a fraction scaled to the 300-wide bar, so 0.25 gives a position of 75.
	/// </summary>
	public int ProgressBarPos => (int)(ProgressBarWidth * loadingProgress);
	/// <summary>
	/// Shown as a rounded percentage, so 0.256 becomes 26.
	/// </summary>
	public String LoadingProgressTitle => $"{Math.Round(loadingProgress * 100)}";
	
	public double LoadingProgress => loadingProgress;

	public void Start() {
		loadingProgress = 0;
		isActive = true;
		this.RaisePropertyChanged("IsActive");
		this.RaisePropertyChanged("Title");
		this.RaisePropertyChanged("LoadingProgress");
		this.RaisePropertyChanged("LoadingProgressTitle");
		this.RaisePropertyChanged("ProgressBarPos");
		this.RaisePropertyChanged("ProgressBarWidth");
	}
	
	public void Stop() {
		isActive = false;
		loadingProgress = 0;
		this.RaisePropertyChanged("IsActive");
		this.RaisePropertyChanged("Title");
		this.RaisePropertyChanged("LoadingProgress");
		this.RaisePropertyChanged("LoadingProgressTitle");
	}

	/// <summary>
	/// Takes a fraction rather than a percentage, because the derived values multiply it by 300 and
	/// by 100.
	/// </summary>
	public void Next(double loadingProgress) {
		this.loadingProgress = loadingProgress;
		this.RaisePropertyChanged("LoadingProgress");
		this.RaisePropertyChanged("LoadingProgressTitle");
		this.RaisePropertyChanged("ProgressBarPos");
		this.RaisePropertyChanged("ProgressBarWidth");
	}
}
