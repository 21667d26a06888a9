/*
 * Stops whatever background sound the main view model is playing, as an edit action with no
 * settings of its own. On Windows it stops and disposes the view model's sound player; on other
 * platforms it kills and disposes the external sound process. In both cases the reference is then
 * cleared on the view model, so a later call finds nothing and does nothing. It saves and loads no
 * data, and any two instances compare as equal.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Xml;
using LSS.Data;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class StopSound : EditAction
    {
        #region EditAction Members
        public override string TypeName { get { return "StopSound"; } }
        public override string DisplayName { get { return "Stop Sound"; } }
        public override ActionKind ActionType { get { return ActionKind.Edit; } }

        public override void Clear()
        {
            base.Clear();
        }

        public override void Copy(EditAction a)
        {
            base.Copy(a);
        }

        public override EditAction Clone()
        {
            var noOp = new StopSound();

            noOp.Copy(this);

            return noOp;
        }

        /// <summary>
        /// An exception thrown while stopping is swallowed by the outer catch, so the caller
        /// carries on.
        /// </summary>
        public override void Execute(MainViewModel a)
        {
            // Stop background music (cross-platform)
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (a.SoundPlayer != null)
                    {
                        a.SoundPlayer.Stop();
                        a.SoundPlayer.Dispose();
                        // Clearing the reference is what makes a second StopSound do nothing,
                        // since the null check above then skips the block.
                        a.SoundPlayer = null;
                    }
                }
                else
                {
                    if (a.ExternalSoundProcess != null && !a.ExternalSoundProcess.HasExited)
                    {
                        // Dispose and the null assignment sit in finally so the process handle is
                        // released and cleared even when Kill throws.
                        try 
                        { 
                            a.ExternalSoundProcess.Kill(); 
                        } 
                        catch(Exception)
                        { 
                            // Process might have already exited
                        }
                        finally
                        {
                            a.ExternalSoundProcess.Dispose();
                            a.ExternalSoundProcess = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Error stopping background music, continue execution
            }
        }

        /// <summary>
        /// Only the type name is compared, so any StopSound matches any other, as there are no
        /// properties that could differ.
        /// </summary>
        public override bool CompareProperty(EditAction a)
        {
            return a.TypeName == TypeName;
        }

        public override void Save(XmlSaveFile sFile, XmlElement node)
        {}

        public override bool Load(XmlLoadFile pFile, XmlNode node)
        {
            return true;
        }
        #endregion
    }
}
