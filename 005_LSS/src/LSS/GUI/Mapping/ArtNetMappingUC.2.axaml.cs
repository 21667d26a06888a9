/*
 * Builds the ArtNet activation drop-down menu from the state reported by `Loader` and wires its
 * items to click handlers. `InitActivation` clears the menu and fills it with either the activated
 * layout or, when `GetMode` is 0, the layout from `DisplayDeactivatedArtNetMenu`. It also colors
 * `eActivationStatus` and sets the tooltip on `bActivation`. The refresh, restart and reset
 * handlers change `Loader` state first and then call `InitActivation`, so the menu is rebuilt from
 * the new values.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.Controls;
using LSS.GUI.Tools;
using FenbeRa.SystemUtils;
using Avalonia.Collections;
using System.Text.Json;
using System.Net.Http;
using Avalonia;
using Spectra;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ReactiveUI;
using Avalonia.Media;
using MsBox.Avalonia.Enums;
using Avalonia.Media.Imaging;
using LSS.GUI.Windows;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Presenters;
using Newtonsoft.Json;
using LS3.Sys;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        private void InitActivation()
        {
            // The menu is cleared on every call because the refresh and reset handlers call this
            // method again; without clearing, each rebuild would add a second copy of every item.
            this.menuActivation.Items.Clear();
            // Mode 0 hands off to the deactivated layout and returns early, so none of the
            // activated items below are added.
            if ((int)Loader.GetMode() == 0)
            {
                DisplayDeactivatedArtNetMenu();
                return;
            }

            // Dark green is only the starting status color; it is replaced below when `GetEnabled`
            // is true.
            this.eActivationStatus.Fill = new SolidColorBrush(Colors.DarkGreen);
            ToolTip.SetTip(this.bActivation, "Available ArtNet Universes: "+Loader.GetLevel() + "\nActivation Valid Till: " + Loader.GetTimestamp().ToString("yyyy-MM-dd HH:mm:ss"));


            var buyMoreUniverses = new MenuItem { Header = "Buy more universes" };
            buyMoreUniverses.Click += this.BuyMoreUniverses_Click;
            this.menuActivation.Items.Add(buyMoreUniverses);

            var btnRenew = new MenuItem { Header = "Renew" };

          
            // Renew is clickable only when `GetEnabled` is true. In that case the status ellipse
            // and the button share the "#bb0" brush, and the header shows `GetTimestamp` as a long
            // date.
            btnRenew.IsEnabled = Loader.GetEnabled();
            if (Loader.GetEnabled())
            {
                this.eActivationStatus.Fill = new SolidColorBrush(Avalonia.Media.Color.Parse("#bb0"));
                btnRenew.Background = new SolidColorBrush(Avalonia.Media.Color.Parse("#bb0"));
                btnRenew.Header = "Renew (expiration date: " + Loader.GetTimestamp().ToLongDateString()+ ")";
            }

            btnRenew.Click += this.RenewButton_Click;
            this.menuActivation.Items.Add(btnRenew);

            var refreshButton = new MenuItem { Header = "Force Activation Refresh" };
            refreshButton.Click += this.RefreshButton_Click;
            this.menuActivation.Items.Add(refreshButton);

            // The separators split the action items from deactivation and from the read-only lines
            // at the end.
            this.menuActivation.Items.Add(new Separator());


            var deactivateButton = new MenuItem { Header = "Deactivate on this computer" };
            deactivateButton.Click += this.DeactivateButton_Click;
            this.menuActivation.Items.Add(deactivateButton);

            this.menuActivation.Items.Add(new Separator());

            // These two items are disabled, so they show the universe count and validity date as
            // plain information rather than actions.
            this.menuActivation.Items.Add(new MenuItem { Header = "Available ArtNet Universes: " + Loader.GetLevel().ToString(), IsEnabled = false });
            this.menuActivation.Items.Add(new MenuItem { Header = "Activation valid till: " + Loader.GetTimestamp().ToString("yyyy-MM-dd"), IsEnabled = false });

        }

        /// <summary>
        /// Runs only from `InitActivation` after the menu has been cleared and the status set to
        /// red. When `GetFlagB` is true, it shows only a restart item and a title line, then
        /// returns.
        /// </summary>
        private void DisplayDeactivatedArtNetMenu()
        {

            ToolTip.SetTip(this.bActivation, "No activation found");
            this.eActivationStatus.Fill = new SolidColorBrush(Colors.Red);
            if (Loader.GetFlagB())
            {

                var btnReacivate = new MenuItem { Header = "Try to Restart the Activation" };
                // Calls `QueryWithFlag(false)` and then rebuilds the menu, the same steps as
                // `ResetActivationState`.
                btnReacivate.Click += (_, _) =>
                {
                    Loader.QueryWithFlag(false);
                    this.InitActivation();
                };
                this.menuActivation.Items.Add(btnReacivate);

                this.menuActivation.Items.Add(new Separator());
                // A null title becomes an empty, disabled header, so the line still appears.
                this.menuActivation.Items.Add(new MenuItem { Header = Loader.GetTitle() ?? "", IsEnabled = false });
                return;
            }



            if (Loader.GetEnabled())
            {
                // In this layout Renew uses a dark red background instead of the "#bb0" color used
                // in the activated layout.
                var btnRenew = new MenuItem { Header = "Renew (expiration date: " + Loader.GetTimestamp().ToLongDateString() + ")", IsEnabled = Loader.GetEnabled(), Background = new SolidColorBrush(Colors.DarkRed) };
                btnRenew.Click += this.RenewButton_Click;
                this.menuActivation.Items.Add(btnRenew);
            }

            // `QueryDefault` is called on every rebuild. The activate item appears when it returns
            // false or when `GetFlagA` is true.
            if (!Loader.QueryDefault() || Loader.GetFlagA())
            {
                var btnActivated = new MenuItem { Header = "Activate with a new key!", };
                btnActivated.Click += this.ActivateButton_Click;
                this.menuActivation.Items.Add(btnActivated);
            }


            var buyButton = new MenuItem { Header = "Purchase new ArtNet Universe(s) License" };
            buyButton.Click += this.BuyButton_Click;
            this.menuActivation.Items.Add(buyButton);

            this.menuActivation.Items.Add(new Separator());

            var refreshButton = new MenuItem { Header = "Force Activation Refresh" };
            refreshButton.Click += this.RefreshButton_Click;
            this.menuActivation.Items.Add(refreshButton);
        }


        private void BuyButton_Click(object? sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            Loader.RebuildIndex();
        }

        private async void ActivateButton_Click(object? sender, RoutedEventArgs e)
        {

            EZLogger.LogFunctionNameInfo();
            // The key dialog is anchored on the control named "selfControl". A null or empty
            // result skips registration.
            var key = LSS.GUI.Windows.InputDialogWindow.GetValue(this.FindControl<Control>("selfControl"), "Enter Activation Key");

            if (!string.IsNullOrEmpty(key))
            {
                Utils.ArtNetLicenseSystem.Register(key);
            }
        }

        private void BuyMoreUniverses_Click(object? sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            Loader.SyncRecords();
        }

        private void RenewButton_Click(object? sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            Loader.FlushBuffers();
        }

        private async void DeactivateButton_Click(object? sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            // Only a Yes answer continues. Network streams are stopped before `DeActivate` is
            // given the current `LicenseSystem` profile.
            var result = await IOHandling.MessageBoxUtil.ShowMessageBoxAsync(
               "Are you sure you want to deactivate this computer?",
               "Deactivate Computer",
               MsBox.Avalonia.Enums.ButtonEnum.YesNo,
               MsBox.Avalonia.Enums.Icon.Question);
            if (result == MsBox.Avalonia.Enums.ButtonResult.Yes)
            {
                NetworkStreamUtils.StopEverything();
                Utils.ArtNetLicenseSystem.DeActivate(Utils.LicenseSystem.Profile());
            }
        }

        /// <summary>
        /// `ReloadConfig` and `QueryWithFlag(true)` run before `InitActivation`, so the rebuilt
        /// menu reads the `Loader` values that exist after both calls.
        /// </summary>
        private void RefreshButton_Click(object? sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            Loader.ReloadConfig();
            Loader.QueryWithFlag(true);
            InitActivation();
        }

        /// <summary>
        /// Unlike refresh, this skips `ReloadConfig` and passes false to `QueryWithFlag` before
        /// rebuilding the menu.
        /// </summary>
        private void ResetActivationState(object? sender, RoutedEventArgs e)
        {
            Loader.QueryWithFlag(false);
            InitActivation();
        }
    }
}
