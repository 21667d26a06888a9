/*
 * Switches one demo sequence of the workspace's demo control on or off, together with a play mode
 * that decides how it repeats. The three settings are exposed as notifying properties, as integer
 * slots addressed by position through FindIndex and TestOption (0 is the demo index, 1 the
 * activate flag, 2 the play mode), and as XML child elements through Save and Load. Execute looks
 * the demo up by index, turns the play mode into a repeat kind, deactivates every other demo, and
 * passes the chosen demo, or null when deactivating, to the rendering context's demo player.
 */
using System;
using System.Linq;
using LSS.Data.Controls;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    public sealed class ActivateDemo : EditAction
    {
        /// <summary>
        /// Starts at the enum's zero value and stays there in the two shorter constructors, while
        /// Clear sets REPEAT instead.
        /// </summary>
        private DemoPlayMode playMode;
        /// <summary>
        /// A value of -1 means no demo is chosen, and Execute does nothing for any negative index.
        /// </summary>
        private int demoIndex = -1;
        private bool activate = true;

        public ActivateDemo()
        {

        }

        public ActivateDemo(int i_DemoIndex, bool i_Activate)
        {
            demoIndex = i_DemoIndex;
            activate = i_Activate;
        }
        public ActivateDemo(int i_DemoIndex, bool i_Activate, DemoPlayMode i_PlayMode)
        {
            demoIndex = i_DemoIndex;
            activate = i_Activate;
            playMode = i_PlayMode;

        }
        public override string TypeName => "ActivateDemo";
        public override string DisplayName => "Activate Demo";

        public override ActionKind ActionType => ActionKind.Control;

        public int DemoIndex
        {
            get => demoIndex;
            // Returns early on an unchanged value, so no notifications fire. Otherwise it also
            // notifies DemoIndexPlusOne, because that property is derived from the same field.
            set
            {
                if (demoIndex == value)
                    return;
                demoIndex = value;
                this.RaisePropertyChanged(nameof(DemoIndex));
                this.RaisePropertyChanged(nameof(DemoIndexPlusOne));
            }
        }

        /// <summary>
        /// One-based form for display: index 0 reads 1, and the unset -1 reads 0.
        /// </summary>
        public int DemoIndexPlusOne => demoIndex + 1;

        public bool Activate
        {
            get => activate;
            set
            {
                if (activate == value)
                    return;
                activate = value;
                this.RaisePropertyChanged(nameof(Activate));
                this.RaisePropertyChanged(nameof(ActivateAsInt));
            }
        }

        public int ActivateAsInt => activate ? 1 : 0;

        public DemoPlayMode PlayMode
        {
            get => playMode;
            set
            {
                if (playMode == value)
                    return;
                playMode = value;
                this.RaisePropertyChanged(nameof(PlayMode));
                this.RaisePropertyChanged(nameof(PlayModeAsInt));
            }
        }

        public int PlayModeAsInt => (int)playMode;

        /// <summary>
        /// Reads a setting by slot number and returns -1 for any unknown slot. Slot 0 also returns
        /// -1 when no demo is chosen, so -1 alone does not tell those two cases apart.
        /// </summary>
        public override int FindIndex(int propertyIndex)
        {
            switch (propertyIndex)
            {
                case 0:
                    return demoIndex;
                case 1:
                    return activate ? 1 : 0;
                case 2:
                    return (int)playMode;
            }

            return -1;
        }

        /// <summary>
        /// Writes through the public properties, so notifications fire for real changes. In slot 1
        /// only exactly 1 means true, so 2 or -1 both clear the flag. In slot 2 the integer is cast
        /// straight to the enum. Any other slot returns false and changes nothing.
        /// </summary>
        public override bool TestOption(int propertyIndex, int newValue)
        {
            switch (propertyIndex)
            {
                case 0:
                    DemoIndex = newValue;
                    return true;
                case 1:
                    Activate = newValue == 1;
                    return true;
                case 2:
                    PlayMode = (DemoPlayMode)newValue;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The text depends only on the activate flag, not on which demo or play mode is set.
        /// </summary>
        public override string GenerateDescription(MainViewModel i_Workspace)
        {
            if (activate)
                return "Activate demo";

            return "Deactivate demo";
        }

        /// <summary>
        /// Writes the fields directly, so no property-change notifications are raised.
        /// </summary>
        public override void Clear()
        {
            demoIndex = -1;
            activate = true;
            playMode = DemoPlayMode.REPEAT;

        }

        /// <summary>
        /// The cast throws InvalidCastException when the source is a different EditAction type.
        /// Fields are copied without notifications.
        /// </summary>
        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ActivateDemo source = (ActivateDemo)i_Source;

            demoIndex = source.demoIndex;
            activate = source.activate;
            playMode = source.playMode;
        }

        public override EditAction Clone()
        {
            ActivateDemo cloned = new ActivateDemo();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            DemoSequence demo;
            DemoRepeatKind repeatMode;
            DemoControl2 controls = i_Workspace.WEControls.DemoControl;

            // An index outside the demo list leaves every demo and the player untouched.
            if ((demoIndex < 0 || (controls.Demos.Count <= demoIndex)))
                return;

            demo = controls.Demos[demoIndex];

            if (activate)
            {
                // PLAY_ALL maps to FORWARD_REPEAT and PLAY_ONE maps to FORWARD_ONETIME. Every
                // other mode, REPEAT included, maps to LOOP_REPEAT.
                switch (playMode)
                {
                    case DemoPlayMode.PLAY_ALL:
                        repeatMode = DemoRepeatKind.FORWARD_REPEAT;
                        break;
                    case DemoPlayMode.PLAY_ONE:
                        repeatMode = DemoRepeatKind.FORWARD_ONETIME;
                        break;
                    default:
                        repeatMode = DemoRepeatKind.LOOP_REPEAT;
                        break;
                }

                // Returns early when the demo is already active and playing with the same repeat
                // kind, so playback is not restarted. A play mode whose integer value is 0 skips
                // this check and always restarts.
                if (demo.IsActive && demo.IsPlaying && ((int)playMode != 0) && (demo.RepeatMode == repeatMode))
                    return;

                // Demos are compared by reference, so every other demo is switched off and at most
                // this one stays active.
                foreach (DemoSequence d in controls.Demos)
                {
                    if (!ReferenceEquals(d, demo))
                    {
                        d.IsActive = false;
                        d.IsPlaying = false;
                    }
                }

                demo.RepeatMode = repeatMode;
                demo.IsActive = true;

                // One-time play resets the demo's timing, while the repeating kinds clear its
                // playback state instead.
                if (demo.RepeatMode == DemoRepeatKind.FORWARD_ONETIME)
                    demo.ResetTiming();
                else
                    demo.ClearPlayback();

                demo.IsPlaying = true;
                i_Workspace.RenderingContext.GetDemoPlayer().SetActiveDemo(demo);
            }
            else
            {
                // Only the indexed demo is switched off, but the player's active demo is cleared
                // to null whichever demo it held.
                demo.IsActive = false;
                demo.IsPlaying = false;
                i_Workspace.RenderingContext.GetDemoPlayer().SetActiveDemo(null);
            }
        }

        /// <summary>
        /// Activate is written with bool.ToString and PlayMode as its integer value, which is the
        /// form Load reads back.
        /// </summary>
        public override void Save(FenbeRa.Xml.XmlSaveFile i_SaveFile, System.Xml.XmlElement i_Element)
        {
            FenbeRa.Xml.XmlUtils.AppendElement(i_SaveFile.XmlDoc, i_Element, "DemoIndex", this.demoIndex.ToString());
            FenbeRa.Xml.XmlUtils.AppendElement(i_SaveFile.XmlDoc, i_Element, "Activate", this.activate.ToString());
            FenbeRa.Xml.XmlUtils.AppendElement(i_SaveFile.XmlDoc, i_Element, "PlayMode", ((int)this.playMode).ToString());
        }

        /// <summary>
        /// Each child element is offered to the three readers in turn and counts once, for the
        /// first reader that accepts it. DemoIndex is read within a range of 0 to int.MaxValue.
        /// Values go straight into the fields without notifications.
        /// </summary>
        public override bool Load(FenbeRa.Xml.XmlLoadFile i_LoadFile, System.Xml.XmlNode i_Node)
        {
            int count = 0;
            int playMode;

            foreach (System.Xml.XmlNode element in i_Node.ChildNodes)
            {
                if (FenbeRa.Xml.XmlUtils.TryToLoadInt(element, "DemoIndex", 0, int.MaxValue, ref this.demoIndex))
                {
                    ++count;
                    continue;
                }

                if (FenbeRa.Xml.XmlUtils.TryToLoadBool(element, "Activate", ref this.activate))
                {
                    ++count;
                    continue;
                }

                if (FenbeRa.Xml.XmlUtils.TryToLoadEnumAsInt(element, "PlayMode", typeof(DemoPlayMode), out playMode))
                {
                    this.playMode = (LSS.Data.Controls.DemoPlayMode)playMode;
                    ++count;
                    continue;
                }
            }

            // Succeeds when at least two elements were read. For example, a file with DemoIndex
            // and Activate but no PlayMode still loads and keeps the current play mode. Two
            // DemoIndex elements would also reach the count.
            return count >= 2;
        }

    }
}
