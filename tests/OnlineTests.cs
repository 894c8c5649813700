using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using JaldaFen;
using JaldaFen.ZALRETRO;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Xunit;

public class OnlineTests
{
	// Two player processes meet through the loopback relay; the dice pick who is blue (first). The
	// side whose turn it is drags, both step until the turn has settled, and the tanks must agree.
	[Fact]
	public void TwoPlayersPlayATurnEachWayAndAgree()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		string relay = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();

		using (var a = new PlayerProcess("A", relay))
		using (var b = new PlayerProcess("B", relay))
		{
			a.Run("wait 1");
			b.Run("wait 1");
			a.Run("call Game.HideModeSelection MultiPlayer");
			b.Run("call Game.HideModeSelection MultiPlayer");
			string[] showA = StepUntil(a, b, s => s[0].StartsWith("match PlayerTurn round 1 turn 1 "));
			PlayerProcess blue = showA.Contains("  text blueYou: You") ? a : b, red = blue == a ? b : a;
			Assert.Contains("  text redYou: You", red.Run("show"));

			for (int turn = 1; turn <= 2; turn++)
			{
				(turn % 2 == 1 ? blue : red).Run("drag 960 700 960 300");
				string[] after = StepUntil(a, b, s => s[0].Contains(" turn " + (turn + 1) + " ") && s[0].Contains("Turn "));
				Assert.Equal(Tanks(after), Tanks(b.Run("show")));
			}
			string[] end = Tanks(a.Run("show"));
			Assert.Equal(end, Tanks(b.Run("show")));
			Assert.NotEqual(Tanks(showA), end);

			// One side leaves: the other is told, ends the match and says so.
			red.Quit();
			string[] left = null;
			for (int i = 0; i < 100 && (left == null || left[0] != "no match"); i++)
			{
				Thread.Sleep(20);
				blue.Run("wait 0.5");
				left = blue.Run("show");
			}
			Assert.Equal("no match", left[0]);
			Assert.Contains("  text alertDescription: The opponent left the match.", left);
		}
	}

	// The higher roll moves first, both sides seed with the product of the rolls, and the second
	// player takes the first player's rules.
	[Theory]
	[InlineData(70, 30)]
	[InlineData(7, 12)]
	public void DiceRollPicksTheFirstPlayerAndTheSeed(int ourRoll, int theirRoll)
	{
		bool weAreFirst = ourRoll > theirRoll;
		var play = new Play().Run("frames 1");
		ZALRETRO.StartNetwork(ZALRETRO.NetworkingPlatforms.AI, (platform, success) => { });
		Multiplayer multiplayer = UnityEngine.Object.FindObjectOfType<Multiplayer>();
		var flags = BindingFlags.Instance | BindingFlags.NonPublic;
		typeof(Multiplayer).GetField("_turnDiceRoll", flags).SetValue(multiplayer, ourRoll);
		typeof(Multiplayer).GetField("_opponentDiceRoll", flags).SetValue(multiplayer, -1);
		int firstToAmount = RulesPanel.FirstToAmount;

		var dice = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TurnDice);
		dice.Add(UnityEngine.Application.version);
		dice.Add(theirRoll);
		dice.Add("Opponent");
		RulesPanel.FirstToAmount = firstToAmount + 1;
		RulesPanel.PackRulesMessage(dice);
		RulesPanel.FirstToAmount = firstToAmount;
		typeof(Multiplayer).GetMethod("_RecievedMessage", flags).Invoke(multiplayer, new object[] { new Message(dice._type, dice._data.Bytes) });

		Match match = play.Match;
		Assert.Equal(!weAreFirst, match.invertAllTheThings);
		Assert.Equal(ourRoll * theirRoll, match.seed);
		Assert.Equal(weAreFirst ? firstToAmount : firstToAmount + 1, RulesPanel.FirstToAmount);
		RulesPanel.FirstToAmount = firstToAmount;
	}

	// Steps both players a little at a time (the other side's messages arrive between steps) until
	// both shows pass the check; returns A's.
	private static string[] StepUntil(PlayerProcess a, PlayerProcess b, Func<string[], bool> done)
	{
		for (int i = 0; i < 120; i++)
		{
			a.Run("wait 0.5");
			b.Run("wait 0.5");
			string[] showA = a.Run("show"), showB = b.Run("show");
			if (done(showA) && done(showB) && showA[0] == showB[0]) return showA;
			Thread.Sleep(20);
		}
		throw new TimeoutException("players never reached the expected state:\n" + string.Join("\n", a.Run("show")) + "\n" + string.Join("\n", b.Run("show")));
	}

	// Tank lines without the screen position, which depends on each device's camera.
	private static string[] Tanks(string[] show) =>
		show.Where(l => l.StartsWith("  blue") || l.StartsWith("  red")).Select(l => l.Substring(0, l.IndexOf(" screen"))).ToArray();

	private sealed class PlayerProcess : IDisposable
	{
		private readonly Process _process;
		private readonly StringBuilder _output = new StringBuilder();
		private readonly string _prefs = Path.Combine(Path.GetTempPath(), "onlinetest_" + Guid.NewGuid().ToString("N"));

		public PlayerProcess(string name, string relay)
		{
			var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--name", name, "--prefs", _prefs })
				info.ArgumentList.Add(arg);
			info.Environment["PLAYGAMES_RELAY"] = relay;
			_process = Process.Start(info);
			_process.OutputDataReceived += (_, e) => { lock (_output) _output.Append(e.Data).Append('\n'); };
			_process.BeginOutputReadLine();
		}

		// Runs one command and returns what it printed; "frames 0" after it marks its end.
		public string[] Run(string command)
		{
			int start;
			lock (_output) start = _output.Length;
			_process.StandardInput.WriteLine(command);
			_process.StandardInput.WriteLine("frames 0");
			_process.StandardInput.Flush();
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(60))
			{
				lock (_output)
				{
					string text = _output.ToString(start, _output.Length - start);
					int end = text.IndexOf("> frames 0\n", StringComparison.Ordinal);
					if (end >= 0)
						return text.Substring(0, end).Split('\n').SkipWhile(l => !l.StartsWith("> ")).Skip(1).Where(l => !l.StartsWith("[Message]")).ToArray();
				}
				Assert.False(_process.HasExited, "player " + command + " exited");
				Thread.Sleep(5);
			}
			throw new TimeoutException("player did not finish: " + command);
		}

		public void Quit()
		{
			_process.StandardInput.WriteLine("quit");
			_process.StandardInput.Flush();
			Assert.True(_process.WaitForExit(10000), "player did not quit");
		}

		public void Dispose()
		{
			if (!_process.HasExited) _process.Kill();
			_process.Dispose();
			if (Directory.Exists(_prefs)) Directory.Delete(_prefs, true);
		}
	}

	[Fact]
	public void MessageSerialisesAndReadsBack()
	{
		var sent = new Message(ZALRETRO.MessageType.Turn, new byte[] { 4, 1, 2, 3 });
		byte[] wire = sent.Serialize();
		Assert.Equal(8, wire.Length);

		Message back = Message.UnSerialize(wire);
		Assert.Equal(ZALRETRO.MessageType.Turn, back.type);
		Assert.Equal(new byte[] { 4, 1, 2, 3 }, back.content);

		Message empty = Message.UnSerialize(new Message(ZALRETRO.MessageType.Cancel, null).Serialize());
		Assert.Equal(ZALRETRO.MessageType.Cancel, empty.type);
		Assert.Null(empty.content);

		// Messages made at once, as in one frame, are each their own.
		Message[] made = Enumerable.Range(0, 1000).Select(_ => new Message(ZALRETRO.MessageType.Turn, null)).ToArray();
		Assert.Equal(made.Length, made.Distinct().Count());
	}

	// The engine's matchmaker has no service here, so creating a match fails: the caller hears a
	// cancel and may host again. Stopping the network ends the search that repeats every second.
	[Fact]
	public void UnityHostingFailureIsReportedAndStopEndsTheSearch()
	{
		var play = new Play().Run("frames 1");
		ZALRETRO.StartNetwork(ZALRETRO.NetworkingPlatforms.Unity, (platform, success) => { });
		var received = new List<ZALRETRO.MessageType>();
		ZALRETRO.AddReceivedMessageDelegate(message => received.Add(message.type));
		ZALRETRO.StartHosting(null, null, null);
		ZALRETRO.StartHosting(null, null, null);
		int searches = 0;
		ZALRETRO.GetAvailablePeers((success, peers, type) => searches++);
		play.Run("frames 1");
		Assert.Equal(new[] { ZALRETRO.MessageType.Cancel, ZALRETRO.MessageType.Cancel }, received);

		ZALRETRO.StopNetwork();
		play.Run("wait 3");
		Assert.Equal(1, searches);
	}

	// Another device's match is offered even when that device has our name, or a name holding the
	// listing's delimiters; our own is not.
	[Fact]
	public void MatchListOffersOtherDevicesWhateverTheirNames()
	{
		new Play("Phone").Run("frames 1");
		ZALRETRO.StartNetwork(ZALRETRO.NetworkingPlatforms.Unity, (platform, success) => { });
		PeerInfo[] found = null;
		ZALRETRO.GetAvailablePeers((success, peers, type) => found = peers);
		var matches = new List<MatchInfoSnapshot> { Listing(1, "Phone", UnityEngine.SystemInfo.deviceUniqueIdentifier), Listing(2, "Phone", "another"), Listing(3, "Tom && Ann || Co", "third") };
		object unity = ((IList)typeof(ZALRETRO).GetNestedType("MatchMaker", BindingFlags.NonPublic).GetField("_platforms").GetValue(null))[0];
		unity.GetType().GetMethod("OnMatchList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(unity, new object[] { true, "", matches });
		ZALRETRO.StopNetwork();
		Assert.Equal(new[] { (NetworkID)2, (NetworkID)3 }, found.Select(peer => ((PeerInfoUnity)peer).networkID));
	}

	private static MatchInfoSnapshot Listing(int id, string deviceName, string deviceId) => new MatchInfoSnapshot
	{
		networkId = (NetworkID)id,
		name = NetworkUtils.PackMatchRequest("JaldaFenMatch", new List<KeyValuePair<string, long>> { new KeyValuePair<string, long>(deviceName, 1), new KeyValuePair<string, long>(deviceId, 2) })
	};

	// A scene built after another one started the network makes the messaging helper anew; a
	// message that arrives then is still delivered.
	[Fact]
	public void MessageInANewSceneIsDelivered()
	{
		new Play().Run("call Game.HideModeSelection HotSeat", "frames 1");
		var play = new Play().Run("frames 1");
		var received = new List<ZALRETRO.MessageType>();
		ZALRETRO.AddReceivedMessageDelegate(message => received.Add(message.type));
		ZALRETRO.iOSPluginWrapper._ReceiveCancelled();
		play.Run("frames 1");
		Assert.Equal(new[] { ZALRETRO.MessageType.Cancel }, received);
	}

	[Fact]
	public void LaunchMessageReadsBackItsSubtypeAndValues()
	{
		var launch = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TankLaunch);
		launch.Add(7);
		launch.Add(new Fixed2(new Fixed(1.5), new Fixed(-2)));
		launch.Add(Fixed.Pi);

		var read = new NetMessage.RecievedMessage(Message.UnSerialize(new Message(launch._type, launch._data.Bytes).Serialize()));
		Assert.Equal(ZALRETRO.MessageType.Turn, read.Type);
		Assert.Equal(Multiplayer.MessageSubType.TankLaunch, read.SubType);
		Assert.True(read.NextInteger(out int id) && id == 7);
		Assert.True(read.NextFixed2(out Fixed2 force) && force.x == new Fixed(1.5) && force.y == new Fixed(-2));
		Assert.True(read.NextFixed(out Fixed rotation) && rotation == Fixed.Pi);
		Assert.False(read.NextInteger(out _));

		// A subtype byte past the last name is read as None, so the handler ignores the message.
		var unknown = new NetData.WriteData();
		unknown.Add((byte)200);
		Assert.Equal(Multiplayer.MessageSubType.None, new NetMessage.RecievedMessage(new Message(ZALRETRO.MessageType.Turn, unknown.Bytes)).SubType);
	}
}
