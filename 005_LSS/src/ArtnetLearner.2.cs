/*
 * Listens for Art-Net UDP datagrams and turns each one into commands. While learning, a datagram
 * becomes a learn command that binds a changed DMX channel to a pending control change or special
 * command; otherwise the DMX packet is parsed into edit commands. Start binds the socket and Stop
 * closes it. ApplyDelta drains the waiting datagrams and appends the resulting commands to the
 * caller's list. The learning state is two index lists into the workspace's Art-Net ControlChanges
 * and SpecialCommands, guarded by lock(this). The Learn, Unlearn and ClearLearning methods change
 * these lists and then post property-change notifications through UiDispatcher.
 */
using System;
using System.Collections.Generic;
using Avalonia.Collections;
using ReactiveUI;
using LSS.Commands.Controls.Artnets;
using FenbeRa.SystemUtils;

public sealed class ArtnetLearner : ControlSourceBase
{
    /// <summary>
    /// Assigned and cleared only inside lock(this), the same lock that ApplyDelta's read loop
    /// holds.
    /// </summary>
    System.Net.Sockets.UdpClient socket = null;

	/// <summary>
	/// Positions in the workspace's Art-Net ControlChanges list that are waiting to be learned;
	/// when several are listed, ApplyDelta only uses the first.
	/// </summary>
	AvaloniaList<int>  learningControlChangeIndices = new AvaloniaList<int>();

	/// <summary>
	/// Positions in the Art-Net SpecialCommands list waiting to be learned; ApplyDelta consults
	/// them only when no control-change position is pending.
	/// </summary>
	AvaloniaList<int>  learningSpecialCommandIndices = new AvaloniaList<int>();

	public ArtnetLearner()
	{
	}

	/// <summary>
	/// Builds a fresh list on every get by looking up each stored position in the current
	/// workspace, so changing the returned list does not change what is being learned.
	/// </summary>
	public AvaloniaList<SceneCopy> LearningControlChanges
	{
		get {

			lock (this)
			{
			
	
				AvaloniaList<SceneCopy> result = new AvaloniaList<SceneCopy>();
				
				var workspace = ApplicationController.GetInstance().Context.Workspace;
				var artnet = workspace.WEControls.Artnet;

				foreach (var index in this.learningControlChangeIndices)
				{
					var controlChange = artnet.ControlChanges[index];
					result.Add(controlChange);
				}

				return result;
				
			}
		}
	}

	/// <summary>
	/// Same lookup as LearningControlChanges, applied to the SpecialCommands list.
	/// </summary>
	public AvaloniaList<SpecialCommand> LearningSpecialCommands
	{
		get {

			lock (this)
			{
			
	
				AvaloniaList<SpecialCommand> result = new AvaloniaList<SpecialCommand>();
				
				var workspace = ApplicationController.GetInstance().Context.Workspace;
				var artnet = workspace.WEControls.Artnet;

				foreach (var index in this.learningSpecialCommandIndices)
				{
					var specialCommand = artnet.SpecialCommands[index];
					result.Add(specialCommand);
				}

				return result;
				
			}
		}
	}

	/// <summary>
	/// True while at least one position of either kind is pending; ApplyDelta calls it while
	/// already holding lock(this), which the re-entrant Monitor lock allows.
	/// </summary>
	public bool IsLearning
	{
		get { lock (this)
			{
				if (learningControlChangeIndices.Count > 0)
					return true;

				if (learningSpecialCommandIndices.Count > 0)
					return true;

					return false; }
		}
	}

	/// <summary>
	/// Creates a new UdpClient on each call and binds it to every local address.
	/// </summary>
	public override void Start()
	{
		lock (this)
		{

			socket = new System.Net.Sockets.UdpClient();
		

			try
			{
				// 6454 is the standard Art-Net UDP port; if it is already bound, socket stays null
				// and ApplyDelta then reads nothing.
				socket.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 6454)); // Real Artnet Port!
	
			}
			catch(Exception)
			{
	
				socket = null;
				return;
			}
		}
	}

	/// <summary>
	/// Returns early when no socket is open, so a call after a failed Start or a previous Stop does
	/// nothing.
	/// </summary>
	public override void Stop()
	{
		lock (this)
		{
            if (socket == null)
				return;

			socket.Close();

			socket = null;
		}
	}

    /// <summary>
    /// Parses datagrams on a clone of the workspace's Art-Net control while holding only this
    /// object's lock, not the workspace lock, then copies the clone's state back into the live
    /// control.
    /// </summary>
    public override void ApplyDelta(ref List<IEditCommand> actions, long timestamp)
	{

		Workspace2 workspace;
        ArtnetControl artnet = null;
        ArtnetControl artnetCopy = null;

		using (LockManager.Instance.ReadLock())
		{
			workspace = ApplicationController.GetInstance().Context.Workspace;
			var controls = workspace.WEControls;

			artnet = controls.Artnet;

		    artnetCopy = (ArtnetControl)artnet.Clone();

            // CopyStateFrom after Clone brings the live control's state into the copy, so the
            // parsing below starts from it.
            artnetCopy.CopyStateFrom(controls.Artnet);
		}



		List<RenderItem>
			renderItems = new List<RenderItem>();


		// Read all datagrams that are available on the UdpClient object
		//

		lock (this)
		{
			// Drains every datagram already queued without blocking, because Receive is only
			// called while Available reports waiting bytes.
			while (socket != null && socket.Available > 0)
			{

				System.Net.IPEndPoint?
remoteEndPoint = null;

				byte[]
					data = socket.Receive(ref remoteEndPoint);

				// While learning, packets are not applied as DMX; they only decide which channel
				// to bind.
				if (IsLearning)
				{
					List<int>
channels = artnetCopy.ParseChangedChannels(data);

					// Only the first changed channel is used: if ParseChangedChannels returns [5,
					// 9] and control change position 2 is pending, the command added is
					// LearnArtnetControlChange(2, 5).
					if (channels.Count > 0)
					{
						// Control changes take precedence; a special command is learned only when
						// no control change is pending.
						if (learningControlChangeIndices.Count > 0)
						{
							int
     index = learningControlChangeIndices[0];
							// The pending positions are left as they are in this method, so each
							// further datagram with changes adds another learn command.
							renderItems.Add(new RenderItem(null, new LearnArtnetControlChange(index, channels[0])));
						}
						else
						if (learningSpecialCommandIndices.Count > 0)
						{
							int
     index = learningSpecialCommandIndices[0];
							renderItems.Add(new RenderItem(null, new LearnArtnetSpecialCommand(index, channels[0])));
						}
					}
				}
				else
				{
				
					// Outside learning, the packet's DMX values are parsed on the copy and any
					// resulting commands are appended to renderItems.
					artnetCopy.ParseDmxPacket(ref renderItems, data);

				}

			}
		}


		using (LockManager.Instance.ReadLock())
		{

            // Writes the state gathered on the copy back into the live control before the commands
            // are handed on.
            artnet.CopyStateFrom(artnetCopy);
			RemoveRedundantItems(renderItems);

			var context = ApplicationController.GetInstance().Context;

			foreach (var item in renderItems)
			{
				// Commands whose context is a SpecialCommand are kept only when
				// CanBeAddedToContext accepts the current context; all other commands are appended
				// as they are.
				if (item.Context != null && item.Context is SpecialCommand)
				{
					if (item.Action.CanBeAddedToContext(context))
						actions.Add(item.Action);
				}
				else
					actions.Add(item.Action);
			}

		}
	}

	/// <summary>
	/// Starts learning a single control change, located by IndexOf in the workspace list, and
	/// replaces any pending positions of both kinds.
	/// </summary>
	public void LearnControlChange(SceneCopy
		controlChange)
	{
		lock(this)
		{
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Clear();
			var workspace = ApplicationController.GetInstance().Context.Workspace;
			var artnet = workspace.WEControls.Artnet;
			var index = artnet.ControlChanges.IndexOf(controlChange);
			learningControlChangeIndices.Add(index);
		}

		// Notifications are posted through UiDispatcher after the lock is released; their handlers
		// read the getters above, which take the same lock.
		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Pends positions 0 through Count - 1 instead of looking the given items up; for example,
	/// three items pend positions 0, 1 and 2.
	/// </summary>
	public void LearnControlChanges(System.Collections.Generic.IList<SceneCopy>
		controlChanges)
	{
		lock(this)
		{
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Clear();

			for (int i = 0; i < controlChanges.Count; i++)
			{
				learningControlChangeIndices.Add(i);
			}
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Counterpart of LearnControlChange for SpecialCommands; any pending control changes are
	/// dropped.
	/// </summary>
	public void LearnSpecialCommand(SpecialCommand
		specialCommand)
	{
		lock(this)
		{
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Clear();
			var workspace = ApplicationController.GetInstance().Context.Workspace;
			var artnet = workspace.WEControls.Artnet;
			var index = artnet.SpecialCommands.IndexOf(specialCommand);
			learningSpecialCommandIndices.Add(index);
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Like LearnControlChanges, pends positions 0 through Count - 1, here in SpecialCommands.
	/// </summary>
	public void LearnSpecialCommands(System.Collections.Generic.IList<SpecialCommand>
		specialCommands)
	{
		lock(this)
		{
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Clear();

			for (int i = 0; i < specialCommands.Count; i++)
			{
				learningSpecialCommandIndices.Add(i);
			}
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Removes only this control change's position but clears every pending special command.
	/// </summary>
	public void UnlearnControlChange(SceneCopy
		controlChange)
	{
		lock(this)
		{
			var workspace = ApplicationController.GetInstance().Context.Workspace;
			var artnet = workspace.WEControls.Artnet;
			var index = artnet.ControlChanges.IndexOf(controlChange);
			learningControlChangeIndices.Remove(index);
			learningSpecialCommandIndices.Clear();
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Removes this special command's position and clears all pending control changes.
	/// </summary>
	public void UnlearnSpecialCommand(SpecialCommand
		specialCommand)
	{
		lock(this)
		{
			var workspace = ApplicationController.GetInstance().Context.Workspace;
			var artnet = workspace.WEControls.Artnet;
			var index = artnet.SpecialCommands.IndexOf(specialCommand);
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Remove(index);
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

	/// <summary>
	/// Ends learning of both kinds; IsLearning becomes false, so ApplyDelta goes back to parsing
	/// DMX packets.
	/// </summary>
	public void ClearLearning()
	{
		lock(this)
		{
			learningControlChangeIndices.Clear();
			learningSpecialCommandIndices.Clear();
		}

		UiDispatcher.Post2((o) => 
		{
			this.RaisePropertyChanged(nameof(LearningControlChanges));
			this.RaisePropertyChanged(nameof(LearningSpecialCommands));
			this.RaisePropertyChanged(nameof(IsLearning));
		}, null);

	}

}
