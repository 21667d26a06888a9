/*
 * Holds per-window state for the new design: indices for the selected MIDI device, the shown MTC
 * position and the demo, plus the highlighted effect and a flag for unsaved changes. Each of these
 * properties is a plain field-backed getter and setter, with no validation and no change
 * notification. The command, selection and title methods have empty bodies, and SelMIDIDevice
 * returns null.
 */
using System;
using Avalonia.Media.Imaging;
using LSS.GUI;
using NP.Ava.UniDock;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Timeline2;

namespace LSS.GUI.NewDesign
{
    public class WindowContext2
    {
        /// <summary>
        /// All three index fields start at 0, and their setters accept any int, including negative
        /// values.
        /// </summary>
        private int _selMIDIDeviceIndex;
        private int _selMTCShowIndex;
        private int _selDemoIndex;
        /// <summary>
        /// Typed as object, so the setter accepts any value, including null.
        /// </summary>
        private object _highlightEffect;
        private bool _changesDetected;

        #region MIDI

        /// <summary>
        /// Index of currently selected MIDI device
        /// </summary>
        public int SelMIDIDeviceIndex
        {
            get => _selMIDIDeviceIndex;
            set
            {
                _selMIDIDeviceIndex = value;
            }
        }

        /// <summary>
        /// This getter does not read SelMIDIDeviceIndex; it returns null whatever index is stored.
        /// </summary>
        public MidiDeviceMapping SelMIDIDevice
        {
            get => null;
        }
        #endregion

        #region MTC
        /// <summary>
        /// Index of the device whose MTC position is shown.
        /// </summary>
        public int SelMTCShowIndex
        {
            get => _selMTCShowIndex;
            set
            {
                _selMTCShowIndex = value;
            }
        }
        #endregion

        #region Demo
        public int SelDemoIndex
        {
            get => _selDemoIndex;
            set
            {
                _selDemoIndex = value;
            }
        }
        #endregion

        #region Highlight
        /// <summary>
        /// Effect that is highlighted currently.
        /// </summary>
        public object HighlightEffect
        {
            get => _highlightEffect;
            set
            {
                _highlightEffect = value;
            }
        }
        #endregion

        public void ClearCommands()
        {
        }

        public void ExecuteCommand(CommandBase2 command, bool explicitRemember)
        {
        }

        public void EnableCommands()
        {
        }

        public void DisableCommands()
        {
        }

        public void SelectOnly(object item)
        {
        }

        public void Select(object item)
        {
        }


        public void UpdateTitle()
        {
        }

        /// <summary>
        /// Indicates whether anything is left to be saved.
        /// </summary>
        public bool ChangesDetected
        {
            get => _changesDetected;
            // The setter only stores the flag. It does not call UpdateTitle, so the title is not
            // refreshed when the flag changes.
            set
            {
                _changesDetected = value;
            }
        }
    }
}
