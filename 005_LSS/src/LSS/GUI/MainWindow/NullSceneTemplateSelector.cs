/*
 * Picks how a scene value is displayed: null or the off-scene instance goes to NullTemplate,
 * anything else to NormalTemplate. When the chosen template is unset, a plain text block is built
 * instead.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace LSS.GUI.MainWindow
{
    public class NullSceneTemplateSelector : IDataTemplate
    {
        IDataTemplate? normalTemplate = null;
        public IDataTemplate NormalTemplate
        {
            get { return normalTemplate; }
            set { normalTemplate = value; }
        }
        IDataTemplate? nullTemplate = null;
        public IDataTemplate NullTemplate
        {
            get { return nullTemplate; }
            set { nullTemplate = value; }
        }

        /// <summary>
        /// Accepting every item means this selector handles all the data it is given, and the
        /// choice is made in Build.
        /// </summary>
        public bool Match(object? data)
        {
            return true;
        }

        public Control Build(object? data)
        {
            // The off-scene instance is compared by reference and shown the same way as a missing
            // scene.
            if(data == null || data == OffScene.GetInstance())
            {
                if (NullTemplate == null)
                {
                    // With no null template set, the fixed text "Off" is shown.
                    return new TextBlock()
                    {
                        Text = "Off"
                    };
                }
                else
                {
                    return NullTemplate.Build(data);
                }
            } else
            {
                if (NormalTemplate == null)
                {
                    // With no normal template set, the item's ToString text is shown.
                    return new TextBlock()
                    {
                        Text = data.ToString()
                    };
                }
                else
                {
                    return NormalTemplate.Build(data);
                }
            }
        }
    }
}
