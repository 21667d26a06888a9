/*
 * Plays a single sound file by path, using a backend for each platform: SoundPlayer on Windows, an
 * afplay child process on macOS and an aplay child process on Linux. Execute first stops whatever
 * the shared ActionContext still holds from an earlier play, then starts the new sound and stores
 * the player or process back in the context so the next run can stop it. The path comes from the
 * constructor, the SoundFilePath setter, TestOption dimension 0 or Load, and is saved as a
 * SoundPath element. Errors while starting playback are swallowed.
 */
using System;
using System.Reactive;
using System.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;

using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using System.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    public sealed class PlaySound : IEditCommand
    {
        /// <summary>
        /// Null after the default constructor until a path is set; Clear sets it to an empty
        /// string.
        /// </summary>
        string mSoundFilePath;

        public PlaySound() { }

        public PlaySound(string soundFilePath)
        {
            mSoundFilePath = soundFilePath;
        }

        public override string TypeName => "PlaySound";
        public override string DisplayName => "Play Sound";
        
        public override ActionKind ActionType => ActionKind.Control;
        
        public string SoundFilePath
        {
            get => mSoundFilePath;
            set
            {
                if (mSoundFilePath == value)
                    return;
        
                mSoundFilePath = value;
                
                // Both notifications are raised because SoundFilePathReadonly reads the same
                // field.
                this.RaisePropertyChanged(nameof(SoundFilePath));
                this.RaisePropertyChanged(nameof(SoundFilePathReadonly));
            }
        }
        
        public string SoundFilePathReadonly => mSoundFilePath;

        public override void Clear()
        {
            base.Clear();
            
            mSoundFilePath = "";
        }
        
        public override void Copy(IEditCommand action)
        {
            base.Copy(action);

            // For a different command type the as cast yields null, and the next line throws
            // NullReferenceException.
            var realAction = action as PlaySound;

            this.mSoundFilePath = realAction.mSoundFilePath;
        }
        
        public override IEditCommand Clone()
        {
            var retVal = new PlaySound();
            retVal.Copy(this);
            return retVal;
        }
        
        public override void Execute(ActionContext context)
        {
            // On Windows only the stored SoundPlayer is released; on other platforms only the
            // stored process is.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (context.SoundPlayer != null)
                {
                    context.SoundPlayer.Stop();
                    context.SoundPlayer.Dispose();
                    context.SoundPlayer = null;
                }
            }
            else if (context.ExternalSoundProcess != null && !context.ExternalSoundProcess.HasExited)
            {
                // Kill can throw when the process ends between the HasExited check and this call;
                // the finally still disposes the process and clears the context.
                try
                {
                    context.ExternalSoundProcess.Kill();
                }
                catch (Exception)
                {
                    // Ignore exceptions
                }
                finally
                {
                    context.ExternalSoundProcess.Dispose();
                    context.ExternalSoundProcess = null;
                }
            }

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // SoundPlayer.Play returns without waiting for the sound to end, so the player
                    // is kept in the context for the next Execute to stop.
                    var player = new SoundPlayer(mSoundFilePath);
                    player.Play();
                    context.SoundPlayer = player;
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    var process = new Process();
                    process.StartInfo.FileName = "afplay";
                    // ArgumentList passes the path as one argument, so spaces in it need no
                    // quoting.
                    process.StartInfo.ArgumentList.Add(mSoundFilePath);
                    process.StartInfo.UseShellExecute = false; // Important for no shell usage
                    process.Start();
                    context.ExternalSoundProcess = process;
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    var process = new Process();
                    process.StartInfo.FileName = "aplay";
                    process.StartInfo.ArgumentList.Add(mSoundFilePath);
                    process.StartInfo.UseShellExecute = false; // Important for no shell usage
                    process.Start();
                    context.ExternalSoundProcess = process;
                }
            }
            catch (Exception e)
            {
                // Ignore exceptions
            }
        }
        
        /// <summary>
        /// Dimension 0 goes through the setter so its change notifications fire; other dimensions
        /// are rejected with false.
        /// </summary>
        public override bool TestOption(int dimension, string value)
        {
            switch (dimension)
            {
                case (0):
                    SoundFilePath = value;
            
                    return true;
            }
        
            return false;
        }
        
        /// <summary>
        /// Only dimension 0 has a label; other dimensions return an empty string.
        /// </summary>
        public override string GetLabel(int dimension)
        {
            switch (dimension)
            {
                case (0):
                    return mSoundFilePath;
            }

            return "";
        }
        
        public override void Save(XmlSaveFile saveFile, XmlElement thisElement)
        {
            XmlUtils.AppendElement(saveFile.XmlDoc, thisElement, "SoundPath", mSoundFilePath.ToString());
        }
        
        public override bool Load(XmlLoadFile loadFile, XmlNode thisNode)
        {
            int numFound = 0;
            
            foreach (XmlNode childNode in thisNode.ChildNodes)
            {
                if (XmlUtils.TryToLoadString(childNode, "SoundPath", ref mSoundFilePath))
                    numFound++;
            }
          
            // Loading counts as successful only when exactly one SoundPath child is found; none or
            // several yield false.
            return numFound == 1;
        }
    }
}
