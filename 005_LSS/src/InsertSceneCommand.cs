/*
 * Records a bank address and a scene item so that inserting the scene can be applied and reversed
 * on the banks held by the ActionContext. Execute puts a duplicate of the stored scene into the
 * addressed bank and refreshes that duplicate's preview. InvExecute finds the scene at the same
 * position and removes it. A SceneIndex of -1 ties the two together: Execute appends at the end,
 * so InvExecute removes the bank's last scene.
 */
using System.Linq;

	/// <summary>
	/// encapsulates a scene insertion so that it can be undone/redone
	/// </summary>
	public sealed class InsertSceneCommand : IEditCommand
	{
		/// <summary>
		/// Bank index and scene position; SceneIndex -1 means append, and any other value is the
		/// insertion index that InvExecute also uses for removal.
		/// </summary>
		SceneAddress sceneSettings = SceneAddress.Unset;
		SceneItem scene = null;

		public InsertSceneCommand() { }

		public InsertSceneCommand(SceneAddress setting, SceneItem scene)
		{
			this.sceneSettings = setting;
			this.scene = scene;
		}

		public override string TypeName
		{
			get { return "InsertScene"; }
		}

        public override ActionKind ActionType
        {
            // Reported as Edit, so a CompositeCommand holding this command takes its description
            // ahead of any Select command.
            get { return ActionKind.Edit; }
        }

        public override string GenerateDescription(ActionContext undoRedoInfo)
		{
			// Needs scene to be set; after the parameterless constructor or Clear it is null.
			return "Insert scene " + scene.Name;
		}

		public override void Clear()
		{
			this.sceneSettings = SceneAddress.Unset;
			this.scene = null;
		}

		public override void Copy(IEditCommand sourceCommand)
		{
			this.Clear();
			InsertSceneCommand insertSceneCommand = (InsertSceneCommand)sourceCommand;
			this.sceneSettings = insertSceneCommand.sceneSettings;
			this.scene = insertSceneCommand.scene;
		}

		public override IEditCommand Clone()
		{
			InsertSceneCommand insertSceneCommand = new InsertSceneCommand();
			insertSceneCommand.Copy(this);
			return insertSceneCommand;
		}

		public override void Execute(ActionContext undoRedoInfo)
		{
			// Find the bank
			SceneBank bank = undoRedoInfo.WEBanks.Banks[this.sceneSettings.BankIndex];

			// Get a scene
			SceneItem createGuidScene = this.scene.Duplicate();

            // Insert scene
            if (this.sceneSettings.SceneIndex == -1)
            {
                // The bank receives the result of Duplicate, while this.scene stays as the
                // template for later redos.
                bank.AddScene(createGuidScene);
            }
            else
            {
                bank.InsertScene(this.sceneSettings.SceneIndex, createGuidScene);
            }

            // Clear the previews.
            if (createGuidScene.PreviewImage != null)
            {
                createGuidScene.ClearPreviews();
            }
            createGuidScene.UpdateScenePreview(true);
		}

		public override void InvExecute(ActionContext undoRedoInfo)
		{
			// Find the bank
			SceneBank bank = undoRedoInfo.WEBanks.Banks[this.sceneSettings.BankIndex];

			// Find the scene.
			SceneItem sceneToRemove = this.sceneSettings.SceneIndex != -1 ?
				bank.Scenes[this.sceneSettings.SceneIndex] : bank.Scenes.Last();

			// Clear the previews
			if (sceneToRemove.PreviewImage != null)
            {
                sceneToRemove.ClearPreviews();
            }

            // Remove scene
            bank.RemoveScene(sceneToRemove);

            // Set the LastSelectedScene to null to stop Preview Window refference
            undoRedoInfo.LastSelectedScene = null;
        }
	}
