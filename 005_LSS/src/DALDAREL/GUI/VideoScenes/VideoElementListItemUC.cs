/*
 * A list-item control shows one scene element: it renders that element's preview when constructed
 * and whenever it is refreshed, and it has a remove button. Removing takes the global write lock,
 * finds the element's position in the scene being edited, and runs one composite command whose
 * remove action targets that position.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.SystemUtils;
using Avalonia.Markup.Xaml;
using ReactiveUI;

namespace LSS.GUI.VideoScenes
{
    public partial class VideoElementListItemUC : ChildWidget
    {
        private SceneElement videoElement;

        public VideoElementListItemUC()
        {
            InitializeComponent();

            // The preview is rendered as soon as the markup loads, before any VideoElement has
            // been assigned.
            UpdateControls();
        }

        public static readonly DirectProperty<VideoElementListItemUC, SceneElement> VideoElementProperty =
            AvaloniaProperty.RegisterDirect<VideoElementListItemUC, SceneElement>(
                nameof(VideoElement),
                o => o.VideoElement,
                (o, v) =>
                {
                    // The setter runs under the write lock, so changing the element cannot
                    // interleave with other holders of that lock.
                    using var l = LockManager.Instance.WriteLock();

                    o.VideoElement = v;
                },
                null,
                BindingMode.OneWay);

        public SceneElement VideoElement
        {
            get
            {
                return videoElement;
            }

            set
            {
                videoElement = value;
            }
        }

        public override void UpdateControls()
        {
            videoElementPreview.Render();
        }
        
        private async void removeButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using var vl = LockManager.Instance.WriteLock(); 

            var scene = AppContext.VideoSceneForEdit;

            // If the element is not in the list, IndexOf returns -1, and that value goes to the
            // remove action unchanged.
            int index = scene.Elements.IndexOf(videoElement);

            // The command label combines "Remove" with the element's display name.
            WindowContext.ExecuteCommand(new CompositeCommand(
                new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.Unassigned),
                new AddressEdit(-1L),
                new ElementIndexOperand(-1),
                new RemoveVideoElementAction(index),
                true, $"Remove {videoElement.IG.DisplayName}"), true);
        }
    }
}
