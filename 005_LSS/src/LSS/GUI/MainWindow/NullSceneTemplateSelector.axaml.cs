/*
 * Chooses how a scene value is shown. Null or the off-scene instance gets NullTemplate, and
 * anything else gets NormalTemplate, with plain TextBlocks as fallbacks when a template is unset.
 * Match returns true for all data, so this selector claims every item it is offered.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

namespace LSS.GUI.MainWindow
{
    using static M;

    public class NullSceneTemplateSelector : IDataTemplate
    {
        IDataTemplate normalTemplate;
        public IDataTemplate NormalTemplate
        {
            get => normalTemplate;
            set => normalTemplate = value;
        }

        IDataTemplate nullTemplate;
        public IDataTemplate NullTemplate
        {
            get => nullTemplate;
            set => nullTemplate = value;
        }

        public bool Match(object data)
        {
            return true; ;
        }

        public Control Build(object data)
        {
            // Because data is typed as object, this is a reference comparison with the off-scene
            // instance.
            if (data == null || data == OffScene.GetInstance())
            {
                if (NullTemplate == null)
                    return new TextBlock() { Text = "Off" }; ;

                return NullTemplate.Build(data);
            }
            else
            {
                if (NormalTemplate == null)
                    return new TextBlock() { Text = data.ToString() };

                return NormalTemplate.Build(data);
            }
        }
    }
}
