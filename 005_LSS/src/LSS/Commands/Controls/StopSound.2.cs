/*
 * Stops sound playback held on the ActionContext. On Windows it stops and releases the
 * SoundPlayer, and elsewhere it kills the external sound process. It carries no settings, so
 * saving writes nothing and loading always succeeds.
 */
using FenbeRa.Xml;
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace LSS.Commands.Controls
{
    public sealed class StopSound : IEditCommand
    {
        public override string TypeName => "StopSound";

        public override string DisplayName => "Stop Sound";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            base.Clear();
        }

        public override void Copy(IEditCommand from)
        {
            base.Copy(from);
        }
        public override IEditCommand Clone()
        {
            StopSound copy = new StopSound();
            copy.Copy(this);
            return copy;
        }
        public override void Execute(ActionContext ams)
        {
            // Any exception is swallowed, so a failed stop reports no error to the caller. On
            // Windows the method returns after the SoundPlayer step and never touches the external
            // process.
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (ams.SoundPlayer != null)
                    {
                        ams.SoundPlayer.Stop();
                        ams.SoundPlayer.Dispose();
                        ams.SoundPlayer = null;
                    }
                    return;
                }

                if (ams.ExternalSoundProcess != null && !ams.ExternalSoundProcess.HasExited)
                {
                    try
                    {
                        // Kill can throw if the process exits in between. The finally block still
                        // disposes the process and clears the reference.
                        ams.ExternalSoundProcess.Kill();
                    }
                    catch(Exception) { }
                    finally
                    {
                        ams.ExternalSoundProcess.Dispose();
                        ams.ExternalSoundProcess = null;
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// With no settings to compare, any two StopSound commands count as equal.
        /// </summary>
        public override bool CompareProperty(IEditCommand other)
        {
            return other.TypeName == TypeName;
        }

        public override void Save(XmlSaveFile xmlSaveFile, XmlElement xmlParent)
        {

        }

        public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
        {
            return true;
        }
    }
}
