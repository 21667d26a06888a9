/*
 * Hosts the bank tabs of a multi-scene window and turns a tab change into a command. Under the
 * global write lock, it ignores changes made before the tabs or parent window exist, and changes
 * that match the model's selected bank. Otherwise it runs one composite command: first a
 * scene-selection command with -1, then a switch of the window content to the chosen bank.
 */
using Avalonia.Controls;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using LSS.GUI.Commands;
using LSS.GUI.MultiScenes;
using FenbeRa.Audio;
using NP.Utilities;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MultiScenes
{
    public partial class MultiSceneBanksUC : DockWidget
    {
        public MultiSceneBanksUC()
        {
            InitializeComponent();
        }

        public MultiSceneWindow MultiSceneWindow => ParentWindow as MultiSceneWindow;

        public MultiSceneWindowModel MultiSceneWindowModel => MultiSceneWindow.MultiSceneWindowModel;

        protected override void OnDispose()
        {
        }

        private void banksTabs_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            using var l = LockManager.Instance.WriteLock();

            // Selection events can arrive during initialization, before the tab control or parent
            // window is set.
            if(banksTabs == null || MultiSceneWindow == null)
                return; // not initialized yet

            {
                if (banksTabs.SelectedIndex == MultiSceneWindowModel.SelectedBankIndex)
                    return; // no change

                // Both steps run together as a single command labelled "Select bank".
                WindowContext.ExecuteCommand(new CompositeCommand(new SelectSceneCommand2(-1),
                    new ToggleMultiSceneSelectedBankWindowContent(banksTabs.SelectedIndex),
                    true, "Select bank"), explicitRemember: false);
            }
        }
    }
}
