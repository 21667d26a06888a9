/*
 * Reports the current show setup to a RemoteController. Refresh and Validate start and stop it.
 * InsertActions reads the remote control model, the scene banks, the live settings and app info
 * under the read lock into a ShowProject and then lets the controller add commands to the list.
 */
using System.Collections.Generic;
using FenbeRa.SystemUtils;

public sealed class ShowSnapshotRecorder : ControlSourceBase
{
	private readonly RemoteController remoteController = new RemoteController();

	public override void Refresh()
	{
		this.remoteController.Start();
	}

	public override void Validate()
	{
		remoteController.Stop();
	}

	public override void InsertActions(ref List<IEditCommand> a, long b)
	{
		RemoteControlModel model;
		ShowProject project;
		using (LockManager.Instance.ReadLock())
		{
			model = ApplicationController.GetInstance().Context.WEControls.jwo(typeof(RemoteControlModel)) as RemoteControlModel;
			if (model == null)
			{
				// With no remote control model, the list is left unchanged.
				return;
			}
			project = default(ShowProject);
			bool isEnabled = model.IsEnabled;
			project.IsEnabled = isEnabled;
			BankCollection wEBanks = ApplicationController.GetInstance().Context.WEBanks;
			int count = wEBanks.Count;
			project.Items = new List<SceneAddress>();
			// Example: banks with 3 and 1 scenes give (0,0), (1,0), (2,0) and (0,1), with the
			// scene index first and the bank index second.
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < wEBanks[i].Scenes.Count; j++)
				{
					project.Items.Add(new SceneAddress(j, i));
				}
			}
			project.Selected = ApplicationController.GetInstance().Context.SelSceneAddress;
			LightEffectSettings liveSettings = ApplicationController.GetInstance().Context.LiveSettings;
			// Without live settings, Mode defaults to 255 and Index to 128.
			project.Mode = liveSettings?.Brightness ?? ((byte)255);
			project.Index = liveSettings?.AnimationSpeedPerc ?? 128;
			project.Title = ApplicationController.GetInstance().Context.Info.ProductVersion;
			project.Label = ApplicationController.GetInstance().Context.Info.ShortProductName;
			project.Description = "https://www.product-home.example/app/";
			project.Path = model.DeviceName;
			project.Count = ApplicationController.GetInstance().Context.WEShows.Count;
		}
		remoteController.CollectCommands(project, ref a);
	}
}
