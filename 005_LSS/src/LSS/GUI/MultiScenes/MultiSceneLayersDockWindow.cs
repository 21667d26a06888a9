/*
 * Builds a dock window that fills itself with a MultiSceneLayersUC and exposes it through a typed,
 * read-only Content property.
 */
using Avalonia.Controls;
using Avalonia.Input;
using NP.Ava.UniDock;




namespace LSS.GUI.MultiScenes
{
    public class MultiSceneLayersDockWindow : ParentDockWindow
    {
        public MultiSceneLayersDockWindow() : base()
        {
            base.Content = new MultiSceneLayersUC();
        }

        public new MultiSceneLayersUC Content
        {
            get
            {
                // Throws InvalidCastException if base Content was set to another type.
                return (MultiSceneLayersUC)base.Content;
            }
        }
    }

}
