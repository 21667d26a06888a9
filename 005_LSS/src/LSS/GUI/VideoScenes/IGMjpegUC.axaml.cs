/*
 * Edits a video scene's Mjpeg image generator through undoable commands run on the window context,
 * each inside the global write lock. Choosing a file sets the generator's path. If the generator
 * then reports itself valid, an aspect-ratio command follows and the two commands are merged.
 * Otherwise the path change is undone and a converter dialog opens, whose converted and deleted
 * events feed back into this control. The frame and preview-time controls issue a command only
 * when the new value differs from the generator's current one.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using LSS.GUI.Tools;
using System;

namespace LSS.GUI.VideoScenes
{
    public partial class IGMjpegUC : IGUC
    {
        public IGMjpegUC() : base()
        {
            InitializeComponent();
        }
        
        public override Type AcceptedIGType { get {  return typeof(LSS.Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator); } }

        public Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator IGMjpeg {
            // Yields null when the base Image is not an MjpegImageGenerator; the frame handlers
            // check for this before reading it.
            get { return Image as Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator; }
        }

        async void browseButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open video file";
            dlg.Filters.Add(new FileDialogFilter() { Name = "Motion Jpeg Video files", Extensions = { "avi", "mp4", "mpg", "mjpeg", "mov" } });

            var result = await dlg.ShowAsync(ParentWindow);
            if (result != null)
            {
                // Only a single selected file is handled; a cancelled dialog or an empty result
                // does nothing.
                if (result.Length == 1)
                {
                    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                    {                        
                        string fileName = result[0];

                        WindowContext.ExecuteCommand(new SetIgmJpegFilePathAction(IGIndex, fileName), true);
                        // Validity is read after the path command has run, so it reflects the
                        // newly chosen file.
                        if (IGMjpeg.IsValid)
                        {
                            var vs = AppContext.Workspace.GetScene(AppContext.VideoSceneForEdit);
                            WindowContext.ExecuteCommand(GenerateCommandForApplyingImageAspectRatio(vs, IGIndex), true);
                            // Merging joins the path change and the aspect-ratio change, so one
                            // undo reverts both.
                            WindowContext.MergeTwoLastCommands();
                        }
                        else
                        {                            
                            // Undoing removes the rejected path, so the generator goes back to its
                            // previous file while the converter dialog is open.
                            WindowContext.Undo();                            
                            IGMjpegFileConverterDialog dialog = new IGMjpegFileConverterDialog(fileName);
                            dialog.Topmost = true;
                            dialog.ShowDialog((Window)ApplicationController.GetInstance().Context.LastOpenedWindow);
                            CenterDialogInParent(dialog);
                            // ShowDialog is not awaited, so these handlers are attached right
                            // after the dialog opens and run when it reports a converted or
                            // deleted file.
                            dialog.VideoFileConverted += convertingVideoDialog_VideoFileConverted;
                            dialog.VideoFileDeleted += convertingVideoDialog_VideoFileDeleted;
                        }
                    }
                }
            }
        }

        void convertingVideoDialog_VideoFileConverted(string newFilePath)
        {            
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                // This repeats the valid-file path of the browse handler for the converted file,
                // without checking validity again.
                WindowContext.ExecuteCommand(new SetIgmJpegFilePathAction(IGIndex, newFilePath), true);
                var vs = AppContext.Workspace.GetScene(AppContext.VideoSceneForEdit);
                WindowContext.ExecuteCommand(GenerateCommandForApplyingImageAspectRatio(vs, IGIndex), true);
                WindowContext.MergeTwoLastCommands();
            }
        }

        void convertingVideoDialog_VideoFileDeleted(string remFilePath)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {                
                // Clearing the path sets an empty string; the deleted file's path passed in is not
                // used.
                WindowContext.ExecuteCommand(new SetIgmJpegFilePathAction(IGIndex, ""), true);
            }
        }

        void startFrameNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            if (IGMjpeg == null)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {                
                // The new value is cast to int, so 12.7 becomes 12. If it already matches, no
                // command is recorded, because it would change nothing.
                if (IGMjpeg.StartFrame == (int)e.NewValue.Value)
                    return;
                WindowContext.ExecuteCommand(new SetStartFrameCommand(IGIndex, (int)e.NewValue.Value), false);
            }
        }
        void endFrameNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            if (IGMjpeg == null)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {                
                // This follows the start-frame check: the value is compared as an int, and an
                // unchanged end frame adds no command.
                if (IGMjpeg.EndFrame == (int)e.NewValue.Value)
                    return;
                WindowContext.ExecuteCommand(new SetEndFrameCommand(IGIndex, (int)e.NewValue.Value), false);
            }
        }
        void previewTimeSlider_ValueChanged(object sender, FenbeRa.GUIUtils.DALDARELColorizedSlider.EventArgs e)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {                
                if (IGMjpeg.PreviewTimePerc == previewTimeSlider.ValueBase)
                    return;
                // The slider value is cast to int and paired with 100, so a slider at 37 gives
                // PositionValue(37, 100).
                WindowContext.ExecuteCommand(new SetPreviewTimeCommand(IGIndex, new PositionValue((int)previewTimeSlider.ValueBase, 100)), false);
            }
        }
    }
}
