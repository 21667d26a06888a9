/*
 * Rebuilds every scene preview across all banks of the workspace as a background task whose
 * lifecycle methods share two counters. OnStarted disables the window's commands, totals the
 * scenes and starts the progress bar. Each CanStartCore call takes the next batch under the write
 * lock and hands the rendering to the UI dispatcher. OnFinished and OnConcluded both stop the
 * progress bar, update controls and re-enable commands. All progress bar and preview work is
 * posted to the UI dispatcher rather than done on the calling thread.
 */
using System.Collections.Generic;

/// <summary>
/// Re-renders every scene preview in batches, one batch per CanStartCore, advancing the progress bar
/// after each batch.
/// </summary>
public sealed class RenderPreviewsAction : TaskStateBase
{
    /// <summary>
    /// _sceneCount counts scenes already handed out for rendering, and _scenesTotal is fixed by
    /// OnStarted; CanStartCore keeps returning true until the first reaches the second.
    /// </summary>
    private int _sceneCount = 0;
    private int _scenesTotal = 0;
    protected override void OnStarted(MainViewModel manager)
    {
        // Commands stay disabled from here until OnFinished or OnConcluded re-enables them.
        using (FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
        {
            if (manager.MainWindow != null)
            {
                manager.MainWindow.WindowContext.DisableCommands();
            }
            else
            {
                var view = manager.NewShellWindow?.ActiveView;
                if (view != null)
                {
                    view.WindowContext.DisableCommands();
                }
            }
        
            _sceneCount = 0;
            _scenesTotal = 0;

            foreach (var b in manager.Workspace.WEBanks.Banks)
            {
                _scenesTotal += b.Scenes.Count;
            }
        }
        
        UiDispatcher.PostWithWriteLock((arg) =>
        {
            manager.ProgressBar.MainTitle = "";
            manager.ProgressBar.Title = "Rendering previews";

            if (!manager.ProgressBar.IsActive)
            {
                manager.ProgressBar.Start();
            }
        }, null);

    }

    protected override bool CanStartCore(MainViewModel manager)
    {
        using (var locker = FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            {
                // Aims at roughly a hundredth of the scenes per batch, never fewer than one: 250
                // scenes give a step of 2 and 125 calls, while any total under 100 renders one
                // scene per call.
                int step = _scenesTotal < 100 ? 1 : _scenesTotal / 100;

                // The flat scene list is rebuilt on every call and _sceneCount indexes into it, so
                // the order of banks and scenes must stay the same between calls.
                var scenes = new List<Scene>();

                foreach (var b in manager.Workspace.WEBanks.Banks)
                {
                    foreach (var s in b.Scenes)
                    {
                        scenes.Add(s);
                    }
                }

                List<Scene> res = new List<Scene>();

                for (int i = _sceneCount; i < scenes.Count && i < (_sceneCount + step); i++)
                {
                    res.Add(scenes[i]);
                }

                if (res.Count != 0)
                {
                    // Advanced here, before the posted rendering runs, so the next call picks the
                    // following batch.
                    _sceneCount += res.Count;

                    UiDispatcher.PostWithWriteLock((arg) =>
                    {
                        Scene s = null;
                        foreach (var scene in res)
                        {
                            s = scene;

                            // Any existing preview image is released before
                            // UpdateScenePreview(true) builds a new one.
                            if (s.PreviewImage != null)
                            {
                                s.ReleasePreviewImage();
                            }

                            // The main title switches to the bank name only when the batch crosses
                            // into another bank.
                            if (manager.ProgressBar.MainTitle != s.Bank.Name) 
                            {
                                manager.ProgressBar.MainTitle = s.Bank.Name;
                            }

                            s.UpdateScenePreview(true);
                        }

                        // Progress is the fraction of scenes handed out; for example, 10 of 250
                        // gives 0.04.
                        manager.ProgressBar.Next((double)_sceneCount / (double)_scenesTotal);
                    }, null);
                }
            }

            // With no scenes at all the total is 0, so this returns false on the first call.
            return _sceneCount < _scenesTotal;
        }
    }

    protected override void OnFinished(MainViewModel manager)
    {
        UiDispatcher.PostWithWriteLock((arg) =>
        {
            manager.ProgressBar.Stop();

            if (manager.MainWindow != null)
            {
                manager.MainWindow.UpdateControls();
            }
            else if (manager.NewMainWindow != null)
            {
                manager.NewMainWindow.UpdateControls();
            }

            if (manager.MainWindow != null)
            {
                manager.MainWindow.WindowContext.EnableCommands();
            }
            else
            {
                LSS.GUI.NewDesign.ShellView view = manager.NewShellWindow?.ActiveView;
                if (view != null)
                {
                    view.WindowContext.EnableCommands();
                }
            }
        }, null);
    }

    /// <summary>
    /// Performs the same cleanup as OnFinished, so commands are re-enabled whichever way the task
    /// ends.
    /// </summary>
    protected override void OnConcluded(MainViewModel manager)
    {
        UiDispatcher.PostWithWriteLock((arg) =>
        {
            manager.ProgressBar.Stop();

            if (manager.MainWindow != null)
            {
                manager.MainWindow.UpdateControls();
            }
            else if (manager.NewMainWindow != null)
            {
                manager.NewMainWindow.UpdateControls();
            }

            if (manager.MainWindow != null)
            {
                manager.MainWindow.WindowContext.EnableCommands();
            }
            else
            {
                LSS.GUI.NewDesign.ShellView view = manager.NewShellWindow?.ActiveView;
                if (view != null)
                {
                    view.WindowContext.EnableCommands();
                }
            }
        }, null);
    }
}
