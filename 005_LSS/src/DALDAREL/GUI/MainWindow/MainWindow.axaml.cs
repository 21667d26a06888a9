/*
 * Shuts down the main window's companions and wraps a few helpers. On closing, it clears the
 * startup-complete flag and closes every other desktop window except message boxes. Two
 * object-taking wrappers both call InitEmptyWorkspace. The recent-files menu is rebuilt through
 * LockManager.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;

public partial class MainWindow : DALDARELWindow
{
        private void CloseOtherWindows(object? thisInst, WindowClosingEventArgs args)
        {

            MainViewModel.SetStartupComplete(false);
            // Windows are gathered first and closed in a second loop, because closing them while
            // enumerating Desktop.Windows could change that collection mid-iteration.
            List<Window> dockedWindows = new List<Window>();

            foreach (var w in ApplicationHost.GetInstance().Context.Desktop.Windows)
            {
                if (w == this)
                    continue;

                if (w.GetType() == typeof(MsBox.Avalonia.Windows.MsBoxWindow))
                    continue;

                dockedWindows.Add(w);
                
            }

            foreach (var w in dockedWindows) {
                w.Close();
            }

            
        }

        /// <summary>
        /// The object parameter gives this a callback-style signature, and its twin below does the
        /// same work.
        /// </summary>
        private void InitEmptyWorkspaceFromTimer(object o)
        {
            InitEmptyWorkspace();
        }

        private void InitEmptyWorkspaceFromCallback(object o)
        {
            InitEmptyWorkspace();
        }

        private void RebuildOpenRecentMenu()
        {
            LockManager.Instance.usingWriteLockOrNot(() =>
            {
                RebuildOpenRecentNativeMenuItems();
            });
        }
    }
