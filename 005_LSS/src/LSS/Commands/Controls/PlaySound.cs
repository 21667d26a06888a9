/*
 * Plays a sound file as one command step and keeps at most one sound per stage. On Windows it uses
 * a SoundPlayer stored in stage.SoundPlayer; on macOS and Linux it starts an afplay or aplay child
 * process stored in stage.ExternalSoundProcess. Execute first stops whatever an earlier run left
 * on the stage, then starts the new sound and stores its handle so the next run can stop it. The
 * path is the only parameter: the GUI reaches it at index 0, and it is saved as a single SoundPath
 * XML element.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using Avalonia.Threading;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Xml;
using System.Runtime.InteropServices;

namespace LSS.Commands.Controls;

[ByteMarker(1)]
public sealed class PlaySound : CommandBase2
{
    #region Privates

    private string soundFilePath;

    #endregion



    #region Overrides of CommandBase2

    public override string TypeName => "PlaySound";
    public override string DisplayName => "Play Sound";

    public override ActionKind ActionType => ActionKind.Control;

    /// <summary>
    /// The setter raises notifications for this property and for SoundFilePathReadonly, since both
    /// read the same field; assigning the current value raises nothing.
    /// </summary>
    public string SoundFilePath
    {
        get => soundFilePath;
        set
        {
            if (soundFilePath != value)
            {
                soundFilePath = value;
                this.RaisePropertyChanged(nameof(SoundFilePath));
                this.RaisePropertyChanged(nameof(SoundFilePathReadonly));
            }
        }
    }

    public string SoundFilePathReadonly => soundFilePath;

    public override void Clear()
    {
        base.Clear();
        // Clear writes the field directly, leaving an empty string rather than null and raising no
        // change notification.
        soundFilePath = "";
    }

    public override void Copy(CommandBase2 rhs)
    {
        base.Copy(rhs);

        var source = rhs as PlaySound;
        soundFilePath = source.soundFilePath;
    }

    public override CommandBase2 Clone()
    {
        var result = new PlaySound();
        result.Copy(this);

        return result;
    }

    #endregion

    public override void Execute(MainViewModel stage)
    {
        // The previous sound is stopped before the new one starts. Off Windows the process is
        // killed only while it is still running, a failing Kill is ignored, and the finally block
        // still disposes it and clears the reference.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            if (stage.SoundPlayer != null)
            {
                stage.SoundPlayer.Stop();
                stage.SoundPlayer.Dispose();
                stage.SoundPlayer = null;
            }
        }
        else if(stage.ExternalSoundProcess is not null && !stage.ExternalSoundProcess.HasExited)
        {
            try
            {
                stage.ExternalSoundProcess.Kill();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                stage.ExternalSoundProcess.Dispose();
                stage.ExternalSoundProcess = null;
            }
        }

        try
        {
            // Any exception from creating or starting the player or process is swallowed. The old
            // handle was already cleared, so a missing file or tool leaves the stage with no
            // stored sound, and on platforms other than these three nothing plays.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {

                var player = new SoundPlayer(SoundFilePath);
                player.Play();
                stage.SoundPlayer = player;
            }
            else
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    var process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = "afplay";
                    process.StartInfo.ArgumentList.Add(SoundFilePath);
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    stage.ExternalSoundProcess = process;

                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    var process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = "aplay";
                    process.StartInfo.ArgumentList.Add(SoundFilePath);
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    stage.ExternalSoundProcess = process;
                }
            }
        }
        catch (Exception)
        { }
    }
    public override bool TrySetParameter(int nGUIIndex, string value)
    {
        switch (nGUIIndex)
        {
            case 0:
                SoundFilePath = value;
            return true; 
        }
        return false;
    }
    public override string GetParameterValue(int nIndex)
    {
        switch (nIndex)
        {
            case 0:
                return SoundFilePath;
        }
        return "";
    }

    #region Serizalition

    public override void Save(XmlSaveFile saveFile, XmlElement parent)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "SoundPath", soundFilePath.ToString());
    }

    /// <summary>
    /// Every child node is tried, and the load succeeds only when exactly one SoundPath element
    /// matched; zero matches, or two or more, report failure.
    /// </summary>
    public override bool Load(XmlLoadFile loadFile, XmlNode  parent)
    {
        int nElems = 0;

        foreach(XmlNode node in parent.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(node, "SoundPath", ref soundFilePath))
                nElems++;
        
        }
        return (nElems == 1);
    }

    #endregion
}
