using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using Avalonia.Interactivity;

using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

using System.ComponentModel.DataAnnotations;
using FenbeRa.SystemUtils;
using Avalonia.Layout;

namespace LSS.GUI.Others


{
    /// <summary>
    /// This class is the bottom statusbar button used to open the help chat
    /// </summary>
    public partial class ChatButton : UserControl
    {
        public ChatButton()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// This handles the click action on this button
        /// </summary>
        /// <param name="sender">This is the sender</param>
        /// <param name="e">RouteEventArgs</param>
        private void OnChatButtonClick(object? sender, RoutedEventArgs e)
        {
            // The chat window is chosen and shown while holding the shared write lock, so the
            // last-opened window cannot change between reading its title and opening the chat.
            using (LockManager.Instance.WriteLock())
            {
                // The window's DefaultTitle becomes the chat tab name, so each window maps to one
                // chat tab; repeated clicks reuse that tab.
                string id = ApplicationController.GetInstance().Context.LastOpenedWindow.DefaultTitle;

                string tabName = id;

                ChatWindow.ShowOrActivate(tabName);
            }
        }

        #endregion

    }
}
