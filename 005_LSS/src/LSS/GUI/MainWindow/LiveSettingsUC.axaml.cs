/*
 * A live-settings panel that turns clicks on a repeat toggle and moves of the brightness, speed,
 * fade and red, green, blue and white sliders into commands run through the application
 * controller. Each handler takes the shared write lock before it reads the current live settings
 * or executes anything, so the comparison and the command see the same state. Slider handlers skip
 * the command when the stored setting already equals the slider's value, so a ValueChanged event
 * with an unchanged value issues nothing.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using LSS;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public partial class LiveSettingsUC : DockWidget
    {
        public LiveSettingsUC()
        {
            InitializeComponent(true);
        }

        /// <summary>
        /// The cast throws if the parent window is not a MainWindow, and the null-forgiving
        /// operator means a missing parent is not checked here.
        /// </summary>
        public MainWindow MainWindow => (MainWindow)ParentWindow!;

        public override bool IsHelpVisible
            => true;

        override public void OnHelp()
        {
            // The help page is a relative path, and it is opened together with the owning window.
            var url = "docs/mainwindow/livesettings/index.html";
            GUIUtils.OpenUrl(url, ParentWindow!);
        }

        void repeatToggle_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the sliders, there is no equality check here, so every click issues a toggle.
            using (LockManager.Instance.WriteLock())
                ApplicationController.GetInstance().ExecuteCommand(new RepeatModeAction(SetRepeatAction.RepeatKind.Toggle), ActionKind.None, true, false);
        }

        void brightnessSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // The slider works in hundredths of the stored value: a slider value of 75 is
                // compared as 0.75 and sent as 0.75. The comparison is exact double equality.
                if (ApplicationController.GetInstance().Context.LiveSettings.BrightnessDbl == brightnessSlider.Value / 100)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new BrightnessAction(brightnessSlider.Value / 100), ActionKind.None, true, false);
            }
        }

        void speedSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Speed, fade and the colour channels compare the slider's integer value against
                // an integer setting, so fractional slider movement that rounds to the same
                // integer sends nothing.
                if (ApplicationController.GetInstance().Context.LiveSettings.AnimationSpeedPerc == speedSlider.ValueInt)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new SpeedCommand(speedSlider.ValueInt), ActionKind.None, true, false);
            }
        }

        void fadeSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LiveSettings.FadeDurationInt == fadeSlider.ValueInt)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new FadeCommand(fadeSlider.ValueInt), ActionKind.None, true, false);
            }
        }


        void redSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LiveSettings.Red == redSlider.ValueInt)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new SetRedAction(redSlider.ValueInt), ActionKind.None, true, false);
            }
        }

        void greenSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LiveSettings.Green == greenSlider.ValueInt)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new SetGreenAction(greenSlider.ValueInt), ActionKind.None, true, false);
            }
        }

        void blueSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LiveSettings.Blue == blueSlider.ValueInt)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new SetBlueAction(blueSlider.ValueInt), ActionKind.None, true, false);
            }
        }

        void whiteSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LiveSettings.White == whiteSlider.ValueInt)
                    return;
                // White goes through its own command type, whereas red, green and blue each use a
                // per-channel action.
                ApplicationController.GetInstance().ExecuteCommand(new WhiteCommand(whiteSlider.ValueInt), ActionKind.None, true, false);
            }
        }
    }
}
