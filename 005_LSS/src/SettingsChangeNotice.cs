/*
 * Background task that re-renders the preview of every scene in every bank in batches while a
 * progress bar shows the share done. `OnStarted` disables commands, counts all scenes into
 * `_progressValueMax` and starts the bar. Each call to `CanStartCore` collects the next batch from
 * `_progressValue` onward and posts its rendering to the UI thread. The posted callback advances
 * `_progressValue`. `OnFinished` and `OnConcluded` both stop the bar and re-enable commands on the
 * UI thread.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using FenbeRa.SystemUtils;

public sealed class SettingsChangeNotice : RunnableTask
{
    private int _progressValue;
    private int _progressValueMax;
    /// <summary>
    /// Current batch, filled under the write lock and emptied by the UI callback after rendering.
    /// </summary>
    private List<SceneItem> _previewsToBeRenderedList = new List<SceneItem>();
    private ProgressBar _progressBar = new ProgressBar();

    public SettingsChangeNotice()
    {
    }

    protected override void OnStarted(ActionContext mCapsule)
    {
        // The read lock covers only the counting of scenes across banks.
        using (LockManager.Instance.ReadLock())
        {
            // Commands stay disabled until OnFinished or OnConcluded re-enables them.
            mCapsule.MainWindow.WindowContext.DisableCommands();
            _progressValue = 0;
            _progressValueMax = 0;
            _previewsToBeRenderedList.Clear();


            foreach (var bank in mCapsule.Workspace.WEBanks.Banks)
            {
                _progressValueMax += bank.Scenes.Count;
            }
        }
        
        // Progress bar changes are posted to the UI thread; `Start` is skipped if the bar is
        // already running.
        UiDispatcher.PostWrite(_ =>
        {
            mCapsule.ProgressBar.MainTitle = "";
            mCapsule.ProgressBar.Title = "Rendering previews";
            if(!mCapsule.ProgressBar.IsActive)
                mCapsule.ProgressBar.Start();
        }, null);
    }


    protected override bool CanStartCore(ActionContext mCapsule)
    {	
        int step;
        List<SceneItem> sortedList = new List<SceneItem>();
        using (LockManager.Instance.WriteLock())
        {
            // Batch size is 1 scene below 100 scenes and otherwise one hundredth of the total by
            // integer division; for example, 250 scenes gives a step of 2, 99 scenes gives 1.
            step = _progressValueMax < 100 ? 1 : _progressValueMax / 100;
            
            //sort by index.
            foreach(var bank in mCapsule.Workspace.WEBanks.Banks)
                foreach(var scene in bank.Scenes)
                    sortedList.Add(scene);

            // Takes up to `step` scenes starting at `_progressValue`, bounded by the list length;
            // with 250 scenes, progress 248 and step 2, that is indices 248 and 249.
            for (int i = _progressValue; (i < sortedList.Count) && (i < _progressValue + step); i++)
                _previewsToBeRenderedList.Add(sortedList[i]);
        
            FenbeRa.SystemUtils.EZLogger.Info($"Rendering previews for scenes {_progressValue} - {_progressValue + step}");
            
            // With an empty batch nothing is posted and progress stays unchanged.
            if (_previewsToBeRenderedList.Count > 0)
            {
                //On GUI thread. 
                UiDispatcher.PostWrite(_ =>
                {
                    foreach (var scene in _previewsToBeRenderedList)
                    {
                        //first clear any existing previews.
                        if (scene.PreviewImage != null)
                            scene.ClearPreviews();

                        //if new bank, update title
                        if (mCapsule.ProgressBar.MainTitle != scene.Bank.Name)
                            mCapsule.ProgressBar.MainTitle = scene.Bank.Name;

                        scene.UpdateScenePreview(true);

                    }

                    // Progress is counted only after the batch has rendered, then the batch list
                    // is emptied for the next call.
                    _progressValue += _previewsToBeRenderedList.Count;
                    _previewsToBeRenderedList.Clear();
                    // The bar takes a fraction, for example 50 of 250 scenes gives 0.2.
                    mCapsule.ProgressBar.Next(_progressValue / (double)_progressValueMax);
                }, null);
            }

            // With no scenes at all, 0 < 0 is false, so the result is false at once.
            return _progressValue < _progressValueMax;
        }

    }

    protected override void OnFinished(ActionContext mCapsule)
    {
        UiDispatcher.PostWrite(_ =>
        {
            mCapsule.ProgressBar.Stop();
            mCapsule.MainWindow.UpdateControls();
            mCapsule.MainWindow.WindowContext.EnableCommands();
        }, null);
    }

    protected override void OnConcluded(ActionContext mCapsule)
    {
        UiDispatcher.PostWrite(_ =>
        {
            mCapsule.ProgressBar.Stop();
            mCapsule.MainWindow.UpdateControls();
            mCapsule.MainWindow.WindowContext.EnableCommands();
        }, null);
    }
}
