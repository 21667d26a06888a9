/*
 * Dock window whose content is a new MultiSceneLayersUC created at construction, exposed with its
 * own type through UC.
 */
using Avalonia.Controls;

namespace LSS.GUI.MultiScenes
{
    public class MultiSceneLayersDockWindow : ParentDockWindow
    {
        #region Construction
        public MultiSceneLayersDockWindow()
        {
            this.Content = new MultiSceneLayersUC();
        }
        #endregion Construction

        #region Public Properties And Methods
        /// <summary>
        /// The direct cast throws InvalidCastException if Content is later set to a different type.
        /// </summary>
        public MultiSceneLayersUC UC => (MultiSceneLayersUC)this.Content;
        #endregion Public Properties And Methods
    }
}
