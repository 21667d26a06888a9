/*
 * Action list that sends a snapshot of application state to a RemoteController on each delta.
 * Inside a read lock it gathers the remote device's state, every scene address, the selected
 * scene, live settings, product info and the show count. The controller receives the snapshot and
 * the command list after the lock is released. When no RemoteDevice control is found, the method
 * returns without calling the controller.
 */
using System.Collections.Generic;
using FenbeRa.SystemUtils;

public sealed class SnapshotReporter : ActionListBase
{
    #region Constants and fields

    private readonly RemoteController remoteController = new RemoteController();

    #endregion

    #region Public Methods

    public override void Start()
    {
        remoteController.Start();
    }

    public override void Stop()
    {
        remoteController.Stop();
    }

    public override void ApplyDelta(ref List<CommandBase2> commands, long time)
    {
        ControlState state;
        using (LockManager.Instance.ReadLock())
        {
            if (ApplicationHost.GetInstance().Context.WEControls.GetControl(typeof(RemoteDevice)) is not RemoteDevice device)
                return;

            state = default;
            state.IsEnabled = device.IsEnabled;

            // bankCount is read once, before the loop, so a bank added during the lock would not
            // be included.
            var banks = ApplicationHost.GetInstance().Context.WEBanks;
            var bankCount = banks.Count;
            state.Items = new List<SceneKey>();
            for (var bank = 0; bank < bankCount; bank++)
            {
                for (var scene = 0; scene < banks[bank].Scenes.Count; scene++)
                    state.Items.Add(new SceneKey(scene, bank));
            }

            state.Selected = ApplicationHost.GetInstance().Context.SelSceneAddress;

            var settings = ApplicationHost.GetInstance().Context.LiveSettings;
            // Without live settings, Mode defaults to 255 and Index to 128.
            state.Mode = settings != null ? settings.Brightness : (byte)255;
            state.Index = settings?.AnimationSpeedPerc ?? 128;
            state.Title = ApplicationHost.GetInstance().Context.Info.ProductVersion;
            state.Description = ApplicationHost.GetInstance().Context.Info.ShortProductName;
            state.Path = "https://www.vendor.example/lss4/";
            state.Tag = device.DeviceName;
            state.Count = ApplicationHost.GetInstance().Context.WEShows.Count;
        }

        // This runs outside the lock, so the controller's processing does not hold the read lock.
        remoteController.ProcessFrame(state, ref commands);
    }

    #endregion
}
