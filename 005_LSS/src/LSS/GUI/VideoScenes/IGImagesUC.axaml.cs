/*
 * Editor panel for IGImages generators: the browse button lets the user pick one image file, then
 * applies it as the background of the scene being edited and adjusts the aspect ratio, merging
 * both into one command.
 */
using Avalonia.Interactivity;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.SystemUtils;
using System;
using Avalonia.Controls;

namespace LSS.GUI.VideoScenes
{
    public partial class IGImagesUC : IGUC
    {
        public IGImagesUC() => InitializeComponent();

        public override Type AcceptedIGType => typeof(IGImages);

        private async void browseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog()
            {
                Title = "Open background file"
            };
            dlg.Filters.Add(new FileDialogFilter()
            {
                Name = "Image Files", 
                Extensions = { "bmp", "jpg", "jpeg", "png" }
            });

            var path = await dlg.ShowAsync(ParentWindow);
            // A cancelled dialog gives null and a multiple selection gives more than one path;
            // both skip the edit.
            if (path?.Length == 1)
            {
                // The write lock is held until the method returns, covering both commands and the
                // merge.
                using var access = LockManager.Instance.WriteLock();
                var backImagePath = path[0];
                var vs = AppContext.Workspace.GetVideoSceneForEdit(AppContext.VideoSceneForEdit);
                WindowContext.ExecuteCommand(new ImageBackgroundCommand(vs, IGIndex, backImagePath), true);
                WindowContext.ExecuteCommand(GenerateCommandForApplyingImageAspectRatio(vs, IGIndex), true);
                // This relies on the two commands just executed being the last two recorded.
                WindowContext.MergeTwoLastCommands();
            }
        }
    }
}
