/*
 * Turns brightness, speed and scene values from an HTTP auto-play server, plus UDP requests from a
 * mesh network, into a list of scene commands built once per frame. Start registers the HTTP
 * listeners and the UDP subscription. The listeners add commands to a pending list, and the UDP
 * callback copies each packet into a concurrent queue. ProcessFrame, given the current
 * ControlState, starts or stops the HTTP server to match IsEnabled, drains both sources under the
 * shared lock, replies to each sender and appends the scene controls to the caller's list. Status
 * text, the HTML page and the binary info replies all read the ControlState that ProcessFrame last
 * stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;
using LSS.Commands.Controls;

/// <summary>
/// Device-side remote control server that answers remote control queries over UDP.
/// Processes brightness, speed, and scene change commands received through the HTTP server.
/// </summary>
public sealed class RemoteController
{
	/// <summary>
	/// Null until Start obtains the mesh instance, and null again after Stop or a failed subscribe;
	/// ProcessFrame drains UDP packets only while this is set.
	/// </summary>
	private MeshNetwork _networkControl;
	/// <summary>
	/// Snapshot from the latest ProcessFrame call, read by the scene listener, the status, info and
	/// page builders.
	/// </summary>
	private ControlState _proj;
	/// <summary>
	/// Guards _pendingOperations, _networkControl and _proj between the HTTP listener callbacks and
	/// the frame thread.
	/// </summary>
	private readonly object _lock = new object();
	/// <summary>
	/// Commands from HTTP listeners that wait here until the next enabled frame; each entry is
	/// created with null as its first argument.
	/// </summary>
	private readonly List<CommandEntry2> _pendingOperations = new List<CommandEntry2>();
	/// <summary>
	/// Filled by the UDP callback without taking _lock; only ProcessFrame dequeues, and Stop
	/// empties it.
	/// </summary>
	private readonly ConcurrentQueue<(byte[] data, IPEndPoint from)> _receivedPackets = new ConcurrentQueue<(byte[], IPEndPoint)>();

	public RemoteController()
	{
	}

	public void Start()
	{
		// Listeners are registered before the UDP subscription, so HTTP values still queue
		// commands when no mesh instance is available.
		AutoPlayHttpServer.GetInstance().AddBrightnessListener(OnBrightnessChanged);
		AutoPlayHttpServer.GetInstance().AddSpeedListener(OnSpeedChanged);
		AutoPlayHttpServer.GetInstance().AddAnimationListener(OnSceneChanged);

		lock (_lock)
		{
			try
			{
				_networkControl = MeshNetwork.LSS4Instance;
				// A null LSS4Instance leaves UDP off without an exception; only a throwing
				// subscribe reaches the catch.
				_networkControl?.SubscribeDevicePackets(UdpReceiveHandler);
			}
			catch (Exception ex)
			{
				// After this failure the controller keeps working over HTTP; only the UDP path is
				// disabled.
				EZLogger.Error("LSSRemoteController: Failed to start UDP - " + ex.Message);
				_networkControl = null;
			}
		}

		AutoPlayHttpServer.GetInstance().SetStatusProvider(() => GenerateStatusResponse());
		AutoPlayHttpServer.GetInstance().SetPageProvider(url => HandleWebRequest(url));
	}

	public void Stop()
	{
		AutoPlayHttpServer.GetInstance().RemoveBrightnessListener(OnBrightnessChanged);
		AutoPlayHttpServer.GetInstance().RemoveSpeedListener(OnSpeedChanged);
		AutoPlayHttpServer.GetInstance().RemoveAnimationListener(OnSceneChanged);
		lock (_lock)
		{
			if (_networkControl != null)
			{
				_networkControl.UnsubscribeDevicePackets(UdpReceiveHandler);
				_networkControl = null;
			}
			// Drops packets queued before unsubscribing so that a later Start does not answer old
			// requests.
			while (_receivedPackets.TryDequeue(out _)) { }
		}
	}

	private void OnBrightnessChanged(int brightnessValue)
	{
		lock (_lock)
		{
			// Maps the 0–255 HTTP value to a fraction: 255 gives 1.0, 128 gives about 0.502.
			_pendingOperations.Add(new CommandEntry2(null, new BrightnessCommand(brightnessValue / 255.0)));
		}
	}

	private void OnSpeedChanged(int speedValue)
	{
		lock (_lock)
		{
			// Rescales 0–255 onto 0–200 and truncates: 255 gives 200, 128 gives 128 × 200 / 255 ≈
			// 100.39, so 100.
			_pendingOperations.Add(new CommandEntry2(null, new SetSpeedAction((int)(speedValue * 200.0 / 255.0))));
		}
	}

	private void OnSceneChanged(int sceneValue)
	{
		lock (_lock)
		{
			// Value 0 clears the selected scene.
			if (sceneValue == 0)
			{
				_pendingOperations.Add(new CommandEntry2(null, new UnselectScene()));
			}
			else if (_proj.Count > 0 && sceneValue <= _proj.Count)
			{
				// Values 1..Count select shows by zero-based index: anim=3 with five shows sends
				// ShowControl index 2.
				_pendingOperations.Add(new CommandEntry2(null,
					new ShowControl(sceneValue - 1, ShowControl.Type.Schedule, 0, false, false)));
			}
			else if (_proj.Items.Count > 0)
			{
				// Larger values are resolved to a bank and scene, with the bank count taken from
				// the distinct BankIndex values. A null result adds nothing, and the byte cast
				// wraps values above 255 (300 becomes 44).
				int bankCount = _proj.Items.Select(sc => sc.BankIndex).Distinct().Count();
				int[] scenesPerBank = SceneAddressing.CountScenesPerBank(_proj.Items, bankCount);
				var scene = SceneAddressing.ResolveSceneAddress(_proj.Items, bankCount, scenesPerBank, (byte)sceneValue, _proj.Count);
				if (scene is { } s)
				{
					_pendingOperations.Add(new CommandEntry2(null,
						new SceneControl(s, true, true, true)));
				}
			}
		}
	}

	/// <summary>
	/// Runs once per frame. A disabled project returns early, which leaves pending commands and
	/// queued packets in place for a later enabled frame.
	/// </summary>
	public void ProcessFrame(ControlState project, ref List<CommandBase2> spiOperations)
	{
		lock (_lock)
		{
			_proj = project;

			if (project.IsEnabled && !AutoPlayHttpServer.GetInstance().IsRunning())
			{
				AutoPlayHttpServer.GetInstance().Start();
			}
			else if (!project.IsEnabled && AutoPlayHttpServer.GetInstance().IsRunning())
			{
				AutoPlayHttpServer.GetInstance().Stop();
			}

			if (!project.IsEnabled) return;

			// Pending commands are copied and then cleared so that each one is emitted in exactly
			// one frame.
			var tempOps = new List<CommandEntry2>(_pendingOperations);
			_pendingOperations.Clear();

			// Packets are handled in arrival order; while _networkControl is null they stay
			// queued.
			while (_networkControl != null && _receivedPackets.TryDequeue(out var packet))
			{
				// Same four-byte minimum as the receive callback.
				if (packet.data == null || packet.data.Length < 4) continue;

				var (response, operations) = ProcessPacket(packet.data);
				if (response != null)
				{
					// Each reply goes back to the sender's endpoint. A failed send is only logged,
					// and that packet's operations are still applied.
					try { _networkControl.SendTo(response, 0, response.Length, packet.from); }
					catch (Exception ex) { EZLogger.Error("LSSRemoteController: Failed to send UDP response - " + ex.Message); }
				}

				// Only entries that carry a scene control go forward.
				foreach (var op in operations)
					if (op.sceneCtrl != null)
						tempOps.Add(op);
			}

			// Entries are appended after anything the caller has already put in spiOperations;
			// entries with a null sceneCtrl are skipped.
			foreach (var op in tempOps)
				if (op.sceneCtrl != null)
					spiOperations.Add(op.sceneCtrl);
		}
	}

	/// <summary>
	/// UDP receive callback from MeshNetwork - queues packets for main thread processing
	/// </summary>
	private void UdpReceiveHandler(byte[] data, int length, IPEndPoint from)
	{
		// Copies only the first length bytes into a new array, because the caller's buffer may be
		// longer than the valid data and the queued packet must not share it.
		if (data == null || length < 4) return;
		var packetCopy = new byte[length];
		Buffer.BlockCopy(data, 0, packetCopy, 0, length);
		_receivedPackets.Enqueue((packetCopy, from));
	}

	/// <summary>
	/// Process received UDP packets and generate response
	/// </summary>
	private (byte[] response, List<CommandEntry2> operations) ProcessPacket(byte[] data)
	{
		var operations = new List<CommandEntry2>();

		if (data == null || data.Length < 4) return (null, operations);

		// The whole packet is decoded as ASCII and matched with Contains, so a text query is
		// recognised anywhere in the payload.
		string request = Encoding.ASCII.GetString(data);

		// Text-based queries
		if (request.Contains("Get LEC3 Full Info"))
		{
			byte[] fullInfo = BuildLEC3FullInfo();
			// The reply header puts the command code in Size (154 for full info, 151 for base
			// info) and the body length in Checksum, the same layout the binary branch below uses.
			var resp = new BankHeader { Size = 154u, Checksum = (uint)fullInfo.Length };
			return (resp.ToBytes().Concat(fullInfo).ToArray(), operations);
		}

		if (request.Contains("Get LEC3 Info"))
		{
			byte[] baseInfo = BuildLEC3BaseInfo();
			var resp = new BankHeader { Size = 151u, Checksum = (uint)baseInfo.Length };
			return (resp.ToBytes().Concat(baseInfo).ToArray(), operations);
		}

		// LEC3 binary protocol requests
		if (data.Length >= 4 && data[0] == 'L' && data[1] == 'E' && data[2] == 'D' && data[3] == 'N')
		{
			// For packets that start with "LEDN", the command code is read from the header's Size.
			// 201 gets the fixed thumbnail reply, while 152 and unknown codes get no reply.
			var req = BankHeader.FromBytes(data);
			switch (req.Size)
			{
				case 154:
					{
						byte[] fullInfo = BuildLEC3FullInfo();
						var resp = new BankHeader { Size = 154u, Checksum = (uint)fullInfo.Length };
						return (resp.ToBytes().Concat(fullInfo).ToArray(), operations);
					}
				case 151:
					{
						byte[] baseInfo = BuildLEC3BaseInfo();
						var resp = new BankHeader { Size = 151u, Checksum = (uint)baseInfo.Length };
						return (resp.ToBytes().Concat(baseInfo).ToArray(), operations);
					}
				case 201:
					{
						byte[] thumbData = BuildThumbnailResponse();
						return (thumbData, operations);
					}
				case 152: return (null, operations);
			}
		}

		return (null, operations);
	}

	/// <summary>
	/// Produces the key/value status block, with file = 0 when no scene is selected or the project
	/// has no items.
	/// </summary>
	private string GenerateStatusResponse()
	{
		lock (_lock)
		{
			ControlState proj = _proj;

			int fileIndex = 0;
			if (proj.Selected.HasValue && proj.Items.Count > 0)
			{
				var scene = proj.Selected.Value;
				int sceneCount = proj.Items.Select(sc => sc.BankIndex).Distinct().Count();
				int[] scenesPerBank2 = SceneAddressing.CountScenesPerBank(proj.Items, sceneCount);
				fileIndex = SceneAddressing.ComputeSceneNumber(proj.Items, sceneCount, scenesPerBank2, scene.BankIndex, scene.SceneIndex, proj.Count);
			}

			int brightness = proj.Mode;
			// Converts the 0–200 speed back to 0–255: an Index of 100 gives 100 × 255 / 200 =
			// 127.5, which truncates to 127.
			int speed = (int)(proj.Index * 255.0 / 200.0);

			int bankCount = proj.Items.Select(sc => sc.BankIndex).Distinct().Count();
			int[] scenesPerBank = SceneAddressing.CountScenesPerBank(proj.Items, bankCount);
			string animStr = BuildAnimList(scenesPerBank, proj.Count);

			return $"[status]\r\nfile = {fileIndex}\r\nbrightness = {brightness}\r\nspeed = {speed}\r\nanim = {animStr}\r\n<hr />";
		}
	}

	/// <summary>
	/// Lists the scene number of every bank and scene pair in bank order, skipping numbers of 0 or
	/// less, as a comma-separated string such as "3,4,7".
	/// </summary>
	private string BuildAnimList(int[] scenesPerBank, int showCount)
	{
		var animList = new List<int>();
		for (int bank = 0; bank < scenesPerBank.Length; bank++)
		{
			for (int scene = 0; scene < scenesPerBank[bank]; scene++)
			{
				int fileIndex = SceneAddressing.ComputeSceneNumber(_proj.Items, scenesPerBank.Length, scenesPerBank, bank, scene, showCount);
				if (fileIndex > 0)
					animList.Add(fileIndex);
			}
		}
		return string.Join(",", animList);
	}

	private byte[] BuildLEC3FullInfo()
	{
		lock (_lock)
		{
			ControlState proj = _proj;
			var full = new SerializedPacket();

			full.Sequence = 260;
			full.Timestamp = MachineIdentity.GetMachineSeed();
			full.Length = 1;

			string[] versionParts = proj.Title.Split('.');
			int major = 0;
			int minor = 0;
			int patch = 0;
			// A Title with fewer than three dot-separated parts leaves all three numbers at 0, and
			// any part that fails TryParse also becomes 0.
			if (versionParts.Length >= 3)
			{
				int.TryParse(versionParts[0], out major);
				int.TryParse(versionParts[1], out minor);
				int.TryParse(versionParts[2], out patch);
			}
			// Packs the version into one integer: Title "1.2.3" gives 0x010203 = 66051.
			full.Serial = (uint)(major << 16 | minor << 8 | patch);

			full.Channel = 0;
			full.Priority = 1;
			full.Flags = 0;
			full.Reserved = 0;
			full.Mode = 0;
			full.Source = 0u;
			full.Origin = new PackedHeader();
			full.Status = 0;
			full.Kind = 0;

			// A null Tag falls back to "LSS 4"; at most 18 bytes of the name are copied into
			// Label.
			byte[] devName = Encoding.ASCII.GetBytes(proj.Tag ?? "LSS 4");
			Array.Copy(devName, 0, full.Label, 0, Math.Min(devName.Length, 18));

			full.Group = 0;
			full.Level = 0;
			full.Rank = 0;
			full.Header.ProtocolVersion = 257;
			// The header's fields go by the names PackedSettings gives them, in its byte order:
			// device count, current scene and scene flags are its three mode bytes, the brightness
			// range its Config record (maximum, value), the speed table its Payload, the play state
			// its Channel, the speed range its Calibration packet, the playlist index its Reserved
			// byte and the active show its Offset.
			full.Header.BrightnessMode = 1;

			int bankCount = 0;
			int[] scenesPerBank = new int[0];
			if (proj.Items.Count > 0)
			{
				bankCount = proj.Items.Select(sc => sc.BankIndex).Distinct().Count();
				scenesPerBank = SceneAddressing.CountScenesPerBank(proj.Items, bankCount);
			}

			int currentScene = 0;
			if (proj.Selected.HasValue && proj.Items.Count > 0)
			{
				var selected = proj.Selected.Value;
				int sceneNumber = SceneAddressing.ComputeSceneNumber(proj.Items, bankCount, scenesPerBank, selected.BankIndex, selected.SceneIndex, proj.Count);
				// Only scene numbers that fit in a byte are reported; otherwise the current scene
				// stays 0.
				if (sceneNumber >= 1 && sceneNumber <= 255)
					currentScene = sceneNumber;
			}

			full.Header.GammaMode = (byte)currentScene;
			full.Header.FadeMode = 0;
			full.Header.Config.BlockSize = 256;
			full.Header.Channel = 1;
			full.Header.Calibration.PacketType = 256;
			full.Header.Reserved = 0;
			full.Header.Offset = -1;
			full.Origin.SecondByte = 1;
			full.Origin.ThirdByte = 0;

			for (int i = 0; i < 256; i++)
				full.Header.Payload[i] = (byte)(proj.Index * 255.0 / 200.0);

			full.Header.Config.Kind = proj.Mode;

			for (int i = 0; i < 256; i++)
				full.Payload[i] = 0;

			// Sets a 1 in Payload at the index of each available scene number, so index 0 stays 0
			// because the numbers start at 1.
			for (int bank = 0; bank < scenesPerBank.Length; bank++)
			{
				for (int scene = 0; scene < scenesPerBank[bank]; scene++)
				{
					int sceneNumber = SceneAddressing.ComputeSceneNumber(proj.Items, bankCount, scenesPerBank, bank, scene, proj.Count);
					if (sceneNumber >= 1 && sceneNumber <= 255)
						full.Payload[sceneNumber] = 1;
				}
			}

			// Show slots 1..Count are also marked, matching the anim values 1..Count that
			// OnSceneChanged treats as shows.
			for (int i = 0; i < proj.Count && i < 256; i++)
				full.Payload[i + 1] = 1;

			full.Code = 0;
			full.Tag = 0;
			full.Slot = 0;
			full.Phase = 0;
			full.Width = 0;
			full.Height = 0;
			full.Depth = 0;
			full.Token = 0ul;
			full.Offset = 0;
			full.Stride = 0;
			full.Layer = 0;
			full.Lane = 0;
			full.Gain = 0;
			full.Bias = 0;
			full.Shift = 0;
			full.Hash = 0ul;
			full.Span = 0;
			full.Window = 0;
			full.Marker = 0;
			Array.Clear(full.Caption, 0, 18);
			full.Weight = 0;
			full.Bank = 0;
			full.Page = 0;
			full.Step = 0;
			full.Route = 0;
			full.Zone = 0;
			full.Stage = 0;
			full.Index = 0;
			// Holds the host's IPv4 address from GetWiFiIP, or 0 when none is found.
			full.Delay = GetWiFiIP();
			// The ushort cast keeps only the low 16 bits of the sum.
			full.Burst = (ushort)(9766u + MachineIdentity.GetMachineSeed());
			full.Pulse = 0;
			full.Trim = 0;
			full.Fade = 1;
			full.Rate = 0u;
			full.Limit = 0u;
			full.Cycle = 0u;
			full.Spin = 2;
			full.Lock = 4;
			full.Gate = 0;
			full.Latch = 0;
			full.Cue = 0;
			full.Scale = 0;
			full.Tint = 255;
			full.Hue = 0;
			full.Dim = 255;
			full.Chroma = 0;
			full.Glow = 0;
			full.Flare = 0;

			return full.ToBytes();
		}
	}

	private byte[] BuildLEC3BaseInfo()
	{
		// Builds the short info body from the device name, the machine seed and fixed field
		// values.
		var baseInfo = new ArtNetPacket
		{
			Opcode = 1,
			SourceId = 0x0A00_0101u, // 10.0.1.1
		};
		// Same name fallback and 18-byte limit as the full info.
		byte[] devName = Encoding.ASCII.GetBytes(_proj.Tag ?? "LSS 4");
		Array.Copy(devName, 0, baseInfo.Data, 0, Math.Min(devName.Length, 18));
		baseInfo.Offset = MachineIdentity.GetMachineSeed();
		baseInfo.Length = 1;
		baseInfo.Flags = 16384;
		baseInfo.Tag = 6;
		return baseInfo.ToBytes();
	}

	/// <summary>
	/// Builds the 8-byte thumbnail reply: "LEDN" magic, command 201 and an empty size field.
	/// </summary>
	private byte[] BuildThumbnailResponse()
	{
		// BitConverter writes in the machine's byte order, so on a little-endian host 201 is
		// stored as the bytes C9 00.
		var resp = new byte[8];
		Encoding.ASCII.GetBytes("LEDN").CopyTo(resp, 0);
		Array.Copy(BitConverter.GetBytes((ushort)201), 0, resp, 4, 2);
		Array.Copy(BitConverter.GetBytes((ushort)0), 0, resp, 6, 2);
		return resp;
	}

	/// <summary>
	/// Returns the first non-loopback IPv4 address found for the host name; if the lookup throws,
	/// or no such address exists, it returns 0.
	/// </summary>
	private static uint GetWiFiIP()
	{
		try
		{
			var host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (var ip in host.AddressList)
			{
				if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !ip.Equals(IPAddress.Loopback))
					return (uint)ip.Address;
			}
		}
		catch { }
		return 0u;
	}

	/// <summary>
	/// The url is HTML-encoded before it goes into the example links. The mapping section appears
	/// only when there is at least one bank and at least one item.
	/// </summary>
	private string HandleWebRequest(string url)
	{
		var proj = _proj;

		int totalScenes = 0;
		if (proj.Items != null)
			totalScenes = proj.Items.Select(sc => sc.BankIndex).Distinct().Count();

		int sceneCount = proj.Items?.Count ?? 0;
		var scenesPerBank = SceneAddressing.CountScenesPerBank(proj.Items, totalScenes);

		string mappingHtml = "";

		if (totalScenes > 0 && sceneCount > 0)
		{
			string mapping = BuildAnimationMapping(proj.Count, totalScenes, sceneCount, scenesPerBank);
			string hostText = WebUtility.HtmlEncode(url);
			mappingHtml = $@"<div style='margin-top:12px;padding:12px;background:#16213e;border-radius:8px;text-align:left;'>
					<h3 style='color:#e63946;margin:0 0 8px 0;font-size:15px;'>Scene Mapping</h3>
					<p style='color:#a8dadc;font-size:12px;margin-bottom:8px;'>{proj.Count} show(s), {totalScenes} bank(s), {sceneCount} scenes</p>
					<div style='max-height:35vh;overflow-y:auto;font-size:13px;color:#a8dadc;'>
						{mapping}
					</div>
					<div style='margin-top:10px;padding-top:8px;border-top:1px solid #333;'>
						<div style='color:#888;font-size:10px;margin-bottom:4px;'>HTTP Control</div>
						<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Animation:</div>
						<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;margin-bottom:4px;'>http://{hostText}:80/setautoplay.html?anim=1</code>
						<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Brightness (0-255):</div>
						<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;margin-bottom:4px;'>http://{hostText}:80/setautoplay.html?brightness=128</code>
						<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Speed (0-255):</div>
						<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;'>http://{hostText}:80/setautoplay.html?speed=128</code>
					</div>
				</div>";
		}

		// Braces are doubled in the CSS and script because the page is an interpolated verbatim
		// string.
		return $@"<!DOCTYPE html>
<html lang='en'>
<head>
<meta charset='UTF-8'>
<meta name='viewport' content='width=device-width, initial-scale=1.0'>
<title>LSS4 Remote</title>
<style>
* {{ margin: 0; padding: 0; box-sizing: border-box; }}
html, body {{ height:100%;overflow:hidden;background:#1a1a2e;color:#fff;font-family:-apple-system,BlinkMacSystemFont,'Segoe UI',Roboto,sans-serif; }}
.container {{ max-width:400px;width:100%;text-align:center;display:flex;flex-direction:column;justify-content:center;height:100vh;padding:20px; }}
.logo {{ font-size:48px;font-weight:700;color:#e63946;margin-bottom:4px;letter-spacing:-1px; }}
.version {{ color:#a8dadc;font-size:14px;margin-bottom:12px; }}
.subtitle {{ color:#888;font-size:14px;margin-bottom:16px;line-height:1.3; }}
.link {{ display:inline-block;color:#e63946;text-decoration:none;font-size:14px;margin-bottom:12px;border:1px solid #e63946;padding:8px 20px;border-radius:5px; }}
.tab-btn {{ transition: all 0.2s; cursor:pointer; }}
.mapping-text {{ font-size:13px;line-height:1.5;color:#a8dadc;white-space:pre-line;padding:4px 0; }}
.tab-content {{ max-height:35vh;overflow-y:auto;font-size:13px;color:#a8dadc; }}
.tab-content::-webkit-scrollbar {{ width:4px; }}
.tab-content::-webkit-scrollbar-thumb {{ background:#e63946;border-radius:2px; }}
</style>
<script>
function showTab(idx) {{
	var tabs = document.querySelectorAll('.tab-content');
	var btns = document.querySelectorAll('.tab-btn');
	for (var i = 0; i < tabs.length; i++) {{
		tabs[i].style.display = i === idx ? 'block' : 'none';
		btns[i].style.background = i === idx ? '#e63946' : 'transparent';
		btns[i].style.color = i === idx ? '#fff' : '#a8dadc';
	}}
}}
</script>
</head>
<body>
<div class='container'>
	<div class='logo'>{proj.Tag ?? "LSS 4"}</div>
	<div class='version'>{proj.Title ?? "Unknown"}</div>
	<p class='subtitle'>Remote Control Server<br>Brightness, Speed & Scene via HTTP</p>
	<a class='link' href='{proj.Path ?? "https://www.product-home.example/"}' target='_blank'>LED Strip Studio</a>
	{mappingHtml}
</div>
</body>
</html>";
	}

	/// <summary>
	/// Builds the preview text: up to 8 shows, up to 4 banks with up to 3 scenes each, and the last
	/// scene of the last bank when there are more than 4 banks. Bank b's first anim value is (b +
	/// 1) × step + 1, so with a step of 10, bank 1 starts at anim=11.
	/// </summary>
	private string BuildAnimationMapping(int showCount, int totalScenes, int sceneCount, int[] scenesPerBank)
	{
		string mapping = "<div class='mapping-text'>";
		// Max throws on an empty array, so an empty bank list is treated as 0.
		int maxScenesPerBank = scenesPerBank.Length == 0 ? 0 : scenesPerBank.Max();
		int step = SceneAddressing.CalculateRangeStep(showCount, maxScenesPerBank, totalScenes);

		for (int i = 0; i < showCount && i < 8; i++)
			mapping += $"\nanim={i + 1} → Show {i + 1}";

		if (showCount > 8)
			mapping += "\n...";

		for (int bankIdx = 0; bankIdx < Math.Min(4, totalScenes); bankIdx++)
		{
			// A bank beyond scenesPerBank counts as having no scenes, but its Scene 1 line is
			// still written.
			int uniqueScenes = bankIdx < scenesPerBank.Length ? scenesPerBank[bankIdx] : 0;
			int animStart = (bankIdx + 1) * step + 1;
			mapping += $"\nanim={animStart} → Bank {bankIdx + 1}, Scene 1";
			if (uniqueScenes > 1) mapping += $"\nanim={animStart + 1} → Bank {bankIdx + 1}, Scene 2";
			if (uniqueScenes > 2) mapping += $"\nanim={animStart + 2} → Bank {bankIdx + 1}, Scene 3";
			if (uniqueScenes > 3) mapping += "\n...";
			// Adds an ellipsis between the listed banks but not after the last one shown.
			if (bankIdx < Math.Min(4, totalScenes) - 1 && bankIdx < totalScenes - 1) mapping += "\n...";
		}

		if (totalScenes > 4)
			mapping += $"\n...\nanim={(totalScenes + 1) * step + scenesPerBank[totalScenes - 1]} → Bank {totalScenes}, Scene {scenesPerBank[totalScenes - 1]}";

		mapping += "</div>";
		return mapping;
	}
}
