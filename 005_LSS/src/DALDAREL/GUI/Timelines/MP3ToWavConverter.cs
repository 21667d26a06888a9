/*
 * Checks an audio file chosen for the timeline before it is used. An mp3, or a wav not in the
 * 16-bit 44.1 kHz stereo PCM format that the dialog text names, triggers a Yes/No dialog owned by
 * the parent window, and on Yes the converter writes a new wav. ConvertToWav returns the path to
 * use: the new one after conversion, the original when the file already passes, or an empty string
 * on No or on a failed conversion.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using FenbeRa.Audio;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System;
using System.Threading.Tasks;

namespace LSS.GUI.Timelines
{
    public class MP3ToWavConverter
    {
        /// <summary>
        /// Path being worked on; ConvertToWav sets it and Convert passes it by ref so the converter
        /// can replace it with the new file's path.
        /// </summary>
        private string filename;
        private ConvertorMP3toWMA converter;

        private Window parentWindow;

        // The timeline's music source button makes one over its window (written by area start).
        public MP3ToWavConverter(Window parentWindow)
        {
            // Owner of both dialogs, which open centered over it.
            this.parentWindow = parentWindow;
            converter = new ConvertorMP3toWMA();
        }

        public async Task<string> ConvertToWav(string fileToCheck)
        {
            filename = fileToCheck;
            
            if (converter.IsMp3(filename))
            {
                var msgBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "Creating new wav file",
                    ContentMessage = "MP3 audio is not supported.\nDo you want to create a new wav file?",
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/logo_icon.ico")))
                });

                // The dialog is awaited, so the method resumes only after the user answers; any
                // result other than Yes, including closing the dialog, gives an empty string.
                var result = await msgBox.ShowWindowDialogAsync(parentWindow);
                if(result == ButtonResult.Yes)
                {
                    if(Convert())
                        return filename;
                    else
                        return "";
                }
                else
                {
                    return "";
                }
            }
            
            // Reached only by files that are not mp3, because the mp3 branch returns on every
            // path.
            if (!converter.Is44WavFormat(filename))
            {
                var msgBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "Creating new wav file",
                    ContentMessage = "This wav file has an incorrect format.\nExpected format: PCM, 16-bit, 44.1 kHz, stereo (2 channels).\n\nDo you want to create a new wav file with the correct format?",
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/logo_icon.ico")))
                });

                var result = await msgBox.ShowWindowDialogAsync(parentWindow);
                if(result == ButtonResult.Yes)
                {
                    if(Convert())
                        return filename;
                    else
                        return "";
                }
                else
                {
                    return "";
                }
            }

            return filename;
        }
        
        private bool Convert()
        {
            // The out path is not used; the name returned to the caller comes from the ref update
            // of filename.
            bool succeeded = converter.Convert(ref this.filename, out string path);

            return succeeded;
        }
    }
}
