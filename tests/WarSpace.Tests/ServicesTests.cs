// The services: settings that persist, server data, Interop over the wire, and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// Several tests change shared static state (Player.Local, Battle_Arena.Instance,
/// Utilities.SaveFolder, GoogleIAB, the current culture) and put it back in finally blocks, so a
/// failed assertion still leaves the next test a clean start.
/// </summary>
public class ServicesTests
{
	[Fact]
	public void MusicSoundEffectsGuidesAndThePasswordSurviveARestart()
	{
		using (TestGame test = new TestGame("settings"))
		{
			UnityEngine.Random.seed = 3;	// a map with obstacles
			// Turns guides on in the settings page, then starts a legacy battle against the easy
			// AI; 25 seconds of game time is enough for the battle scene to load.
			test.Do("click SettingsToggle", "wait 1", "click guidesToggle", "click PlayToggle", "click legacyButton", "wait 2", "click easyAi", "click aiBar/AI", "wait 25");
			Assert.Equal("battle_template", Application.loadedLevelName);
			// an asteroid field's popup, told not to show again
			Battle_Arena.Instance.obstacles.Find(o => o.layer == LayerMask.NameToLayer("ObstacleAsteroid")).SendMessage("OnClick");
			// Clicking the popup's disable button sets the Asteroids flag checked at the end; quit
			// must write the save that the restart reads.
			test.Do("wait 0.5", "click Asteroids/disable", "click musicToggle", "click sfxToggle", "quit");

			// a restart on the same save folder, with no user or password given: the saved ones log in
			Game again = new Game();
			// Settings here carry no User or Password, so the login message naming the first run's
			// user shows the credentials came from the save folder.
			Assert.Contains("Logged in as " + test.User, again.Start(new Settings { Port = TestGame.Server.Port, SaveFolder = test.SaveFolder }));
			Assert.True(Player.Local.Music && Player.Local.SoundEffects && Player.Local.GuidesEnabled);
			again.Execute("click SettingsToggle");
			Assert.True(TestGame.Active("guidesToggle").GetComponent<UIToggle>().value);
			// Execute takes one command per call, so the same route into a battle is run in a
			// loop, with a shorter wait.
			foreach (string command in new[] { "click PlayToggle", "click legacyButton", "wait 2", "click easyAi", "click aiBar/AI", "wait 3" }) again.Execute(command);
			Assert.True(TestGame.Active("musicToggle").GetComponent<UIToggle>().value && TestGame.Active("sfxToggle").GetComponent<UIToggle>().value);
			again.Execute("quit");
			// The second quit writes the save again, and reading it directly shows the restored
			// flags and the Asteroids flag survived a second save.
			Player saved = Utilities.LoadState("local");
			Assert.True(saved.Music && saved.SoundEffects && saved.GuidesEnabled && saved.UsefulBools[(int)Player.UsefulBooleans.Asteroids]);
			Assert.Equal("pw", saved.Password);
		}
	}

	[Fact]
	public void SyncDataStoresServerValuesAsTheStringsTheGettersParse()
	{
		Ship ship = new Ship();
		// The values arrive as an int, a long and a string; the getters must turn each back into
		// the property's type, and Laser, which is not in the dictionary, keeps its default of 1.
		Utilities.SyncData(ship, new Dictionary<string, object> { { "Shield", 7 }, { "HullIndex", 3L }, { "Name", "Nova" } });
		Assert.Equal(7, ship.Shield);
		Assert.Equal(3, ship.HullIndex);
		Assert.Equal("Nova", ship.Name);
		Assert.Equal(1, ship.Laser);

		Player player = new Player();
		// A float, a numeric string for an int property, and "1" for a bool must all read back
		// through their getters: 12.5, 99 and true.
		Utilities.SyncData(player, new Dictionary<string, object> { { "Id", 42 }, { "Salvage", 12.5f }, { "SessionKey", "99" }, { "AcceptsChallenges", "1" } });
		Assert.Equal(42, player.Id);
		Assert.Equal(12.5f, player.Salvage);
		Assert.Equal(99, player.SessionKey);
		Assert.True(player.AcceptsChallenges);
	}

	[Fact]
	public void ARequestIsAnsweredThroughOnCompleteAndASyncChangesTheServersValue()
	{
		using (TestGame test = new TestGame("sync"))
		{
			Ship ship = Player.Local.Ships[0];
			Request shield = Utilities.SyncParameterReliable(ship, "Shield", 7);
			Request password = Utilities.SyncParameterReliable(Player.Local, "Password", "pw2");
			Request seen = null;
			int calls = 0;
			Action once = null;
			// The handler removes itself while running; Request.current is only set during a
			// completion callback, so it must point at the password request then and be null
			// afterwards.
			once = () => { seen = Request.current; calls++; Request.current.OnComplete -= once; };
			password.OnComplete += once;
			password.OnComplete += () => calls += 10;
			Assert.True(test.WaitFor(() => calls > 0 && shield.Response != null, 10));
			Assert.Same(password, seen);
			Assert.Null(Request.current);
			// Eleven means each handler ran exactly once: once adds 1 and the second handler adds
			// 10.
			Assert.Equal(11, calls);
			Assert.True(password.successful && shield.successful);

			using (RawClient other = new RawClient())
			{
				// A second connection logs in with the function code RawClient uses for login; the
				// old password must be refused with code 1.
				RawClient.Reply refused = other.Send("9", "user", test.User, "password", "pw");
				Assert.False(refused.Ok);
				Assert.Equal(1, refused.Code);
				RawClient.Reply login = other.Send("9", "user", test.User, "password", "pw2");
				Assert.True(login.Ok);
				// The new password logs in and the server returns the synced Shield as the string
				// "7".
				Assert.Equal("7", ((Dictionary<string, object>)((Dictionary<string, object>)login.Data["ships"])["0"])["Shield"]);
			}
		}
	}

	[Fact]
	public void ADroppedConnectionIsReportedAndAnUnansweredRequestIsAnsweredAfterTheRestore()
	{
		using (TestGame test = new TestGame("drop"))
		{
			Interop interop = Interop.Instance;
			int begun = 0, ended = 0;
			interop.OnConnectionIssueBegin += () => begun++;
			interop.OnConnectionIssueEnd += () => ended++;
			int port = TestGame.Server.Port;
			Request motd;
			// Stopping the server must raise OnConnectionIssueBegin once; a request sent while it
			// is down gets no response, and the end event stays unraised.
			TestGame.Server.Stop();
			try
			{
				Assert.True(test.WaitFor(() => begun == 1, 10));
				motd = interop.SendRequest(new Dictionary<string, object> { { "f", "24" } }, Interop.OperationCodes.Runtime);
				test.Do("wait 2");
				Assert.Null(motd.Response);
				Assert.Equal(0, ended);
			}
			finally { TestGame.Server.Start(); }
			// The restarted server must keep its port, since the game reconnects to the same one.
			Assert.Equal(port, TestGame.Server.Port);
			// Waits up to 15 seconds of wall time, running 0.1 s of game time per pass with a 20
			// ms sleep, until the held request is answered.
			for (DateTime until = DateTime.Now.AddSeconds(15); motd.Response == null && DateTime.Now < until; Thread.Sleep(20)) test.Do("wait 0.1");
			Assert.True(motd.successful);
			Assert.Equal(1, begun);
			Assert.Equal(1, ended);
		}
	}

	[Theory]
	[InlineData(0, "Corvette", 20, 0)]
	[InlineData(19, "Corvette", 20, 0)]
	[InlineData(20, "Frigate", 30, 20)]
	[InlineData(59, "Cruiser", 60, 40)]
	[InlineData(60, "Heavy Cruiser", 80, 60)]
	[InlineData(99, "Battleship", 100, 80)]
	[InlineData(100, "Dreadnought", 150, 100)]
	[InlineData(150, "Dreadnought", 150, 100)]
	public void WeightClassesChangeAtTheirBorders(int weight, string name, int next, int bottom)
	{
		// At a border the class moves up: 19 is a Corvette (bottom 0, next 20) but 20 a Frigate
		// (bottom 20, next 30); past 100 everything stays a Dreadnought with bottom 100 and next
		// 150.
		Assert.Equal(name, Utilities.WeightToClass(weight));
		Assert.Equal(next, Utilities.NextWeight(weight));
		Assert.Equal(bottom, Utilities.WeightBottom(weight));
		// The step is the class's width, e.g. 50 for any weight of 100 or more.
		Assert.Equal(next - bottom, Utilities.WeightStep(weight));
	}

	[Fact]
	public void OrdinalsAndDefenceUpgradeCosts()
	{
		// 11, 12, 13, 111 and 112 take "th" even though they end in 1, 2 or 3, while 21, 22 and
		// 1001 take "st", "nd" and "st".
		int[] numbers = { 1, 2, 3, 4, 11, 12, 13, 21, 22, 111, 112, 1001 };
		string[] suffixes = { "st", "nd", "rd", "th", "th", "th", "th", "st", "nd", "th", "th", "st" };
		for (int i = 0; i < numbers.Length; i++)
			Assert.Equal(numbers[i] + suffixes[i], numbers[i] + Utilities.Ordinal(numbers[i]));
		for (int level = 1; level < 100; level++)
			Assert.True(Config.DefenceUpgradeCost(level + 1) > Config.DefenceUpgradeCost(level) && Config.DefenceUpgradeCost(level) > 0);
	}

	[Fact]
	public void MovesStayInsideTheRadiusAndBeamAndDoNotCrossObstacles()
	{
		FrameLoop.Reset();
		try
		{
			// a default ship at the origin facing +z: radius 848, beam 240 degrees (no Awake: ShipData stays null)
			GameObject shipObject = new GameObject("ship");
			shipObject.SetActive(false);
			Battle_Ship ship = shipObject.AddComponent<Battle_Ship>();
			// 800 ahead lies inside the 848 radius and 900 outside; 500 straight behind falls
			// outside the 240-degree beam.
			Assert.True(Utilities.IsMovementValid(ship, new Vector3(0, 0, 800), false));
			Assert.False(Utilities.IsMovementValid(ship, new Vector3(0, 0, 900), false));
			Assert.False(Utilities.IsMovementValid(ship, new Vector3(0, 0, -500), false));
			// With the flag true, straight behind is allowed up to 1900 but not at 2100, so these
			// moves use other limits than the radius and beam.
			Assert.True(Utilities.IsMovementValid(ship, new Vector3(0, 0, -1900), true));
			Assert.False(Utilities.IsMovementValid(ship, new Vector3(0, 0, -2100), true));

			// a thin bar turned 45 degrees about Y across the way ahead
			GameObject arenaObject = new GameObject("arena");
			arenaObject.SetActive(false);
			Battle_Arena.Instance = arenaObject.AddComponent<Battle_Arena>();
			GameObject bar = new GameObject("bar");
			BoxCollider box = bar.AddComponent<BoxCollider>();
			// A bar 600 long and 50 thick, centred 400 ahead and turned 45 degrees, crosses the
			// line from the origin to (0, 0, 800).
			box.size = new Vector3(600, 100, 50);
			bar.transform.position = new Vector3(0, 0, 400);
			bar.transform.rotation = Quaternion.Euler(0, 45, 0);
			Battle_Arena.Instance.obstacles.Add(bar);
			// onBar lies 250 along the long axis, inside the half-length of 300; besideBar lies
			// 250 along the thin axis, well outside the half-thickness of 25.
			Vector3 onBar = bar.transform.TransformPoint(new Vector3(250, 0, 0)), besideBar = bar.transform.TransformPoint(new Vector3(0, 0, 250));
			Assert.False(Utilities.IsMovementValid(ship, new Vector3(0, 0, 800), false));
			// The path to (400, 0, 50) passes beyond the bar's end, so it stays valid.
			Assert.True(Utilities.IsMovementValid(ship, new Vector3(400, 0, 50), false));
			// With the flag true the crossing no longer matters, but an end point inside the bar
			// is still refused while one beside it is accepted.
			Assert.True(Utilities.IsMovementValid(ship, new Vector3(0, 0, 800), true));
			Assert.False(Utilities.IsMovementValid(ship, onBar, true));
			Assert.True(Utilities.IsMovementValid(ship, besideBar, true));
		}
		finally
		{
			// Clears the arena set above so later tests do not see this bar.
			Battle_Arena.Instance = null;
			FrameLoop.Reset();
		}
	}

	[Fact]
	public void WithoutASaveFileLoadStateGivesANewPlayerAndVerifyLocalDataGrowsItsArrays()
	{
		string saved = Utilities.SaveFolder;
		// A fresh folder under the temp path that does not exist, so no save file can be found.
		Utilities.SaveFolder = Path.Combine(Path.GetTempPath(), "warspace-none-" + Guid.NewGuid());
		try
		{
			Player player = Utilities.LoadState("local");
			Assert.NotNull(player);
			Assert.Null(player.username);
			// Loading without a save gives a new player with no username and must not create the
			// folder.
			Assert.False(Directory.Exists(Utilities.SaveFolder));

			Ship ship = new Ship();
			player.UsefulBools = new bool[] { false, true };
			player.LevelsPlayed = new bool[12];
			player.LevelsPlayed[11] = true;
			player.Ships = new Ship[] { ship };
			// VerifyLocalData works on Player.Local, so the player is put there first.
			Player.Local = player;
			Utilities.VerifyLocalData();
			// Short arrays grow to full size while keeping existing entries: UsefulBools to the
			// enum count with index 1 still true, GuidePagesViewed to 25, Ships to 3 with the
			// first ship the same instance; LevelsPlayed, already 12 long, is kept as it is.
			Assert.Equal((int)Player.UsefulBooleans.Count, player.UsefulBools.Length);
			Assert.True(player.UsefulBools[1]);
			Assert.Equal(25, player.GuidePagesViewed.Length);
			Assert.Equal(12, player.LevelsPlayed.Length);
			Assert.True(player.LevelsPlayed[11]);
			Assert.Equal(3, player.Ships.Length);
			Assert.Same(ship, player.Ships[0]);
		}
		finally
		{
			Utilities.SaveFolder = saved;
			Player.Local = null;
		}
	}

	[Fact]
	public void TheWireCodecRoundTripsNestedValuesWithNumbersAsInvariantStrings()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// With a comma as decimal separator, formatting with the current culture would give "1,5";
		// the codec must still write "1.5".
		CultureInfo.CurrentCulture = comma;
		MemoryStream stream = new MemoryStream();
		try
		{
			// Message id 7, code 3, not ok, with an int, float, bool, null, a list and
			// dictionaries nested two deep, the inner one typed Dictionary<string, int>.
			Interop.WriteMessage(stream, 7, 3, false, new Dictionary<string, object> {
				{ "n", -5 }, { "f", 1.5f }, { "b", true }, { "none", null }, { "list", new List<object> { "a", 2.25, null } },
				{ "nested", new Dictionary<string, object> { { "inner", new Dictionary<string, int> { { "y", 3 } } } } } });
			// A second message with no data, to check that null data survives.
			Interop.WriteMessage(stream, 8, 0, true, null);
		}
		finally { CultureInfo.CurrentCulture = culture; }

		stream.Position = 0;
		int id, code;
		bool ok;
		Dictionary<string, object> data;
		Assert.True(Interop.ReadMessage(stream, out id, out code, out ok, out data));
		Assert.Equal(new object[] { 7, 3, false }, new object[] { id, code, ok });
		// Every number comes back as an invariant string, true as "1", a null value as a key that
		// is present, and the inner Dictionary<string, int> as Dictionary<string, object>.
		Assert.Equal("-5", data["n"]);
		Assert.Equal("1.5", data["f"]);
		Assert.Equal("1", data["b"]);
		Assert.True(data.ContainsKey("none") && data["none"] == null);
		Assert.Equal(new List<object> { "a", "2.25", null }, data["list"]);
		Assert.Equal("3", ((Dictionary<string, object>)((Dictionary<string, object>)data["nested"])["inner"])["y"]);
		Assert.True(Interop.ReadMessage(stream, out id, out code, out ok, out data));
		Assert.Equal(8, id);
		Assert.Null(data);
		// Past the last whole message ReadMessage returns false.
		Assert.False(Interop.ReadMessage(stream, out id, out code, out ok, out data));

		// a frame cut short is the end of the stream
		byte[] bytes = stream.ToArray();
		// Only the first 10 bytes: an incomplete frame must also give false.
		Assert.False(Interop.ReadMessage(new MemoryStream(bytes, 0, 10), out id, out code, out ok, out data));
	}

	[Fact]
	public void APurchaseFailsUnlessBillingIsPaid()
	{
		FrameLoop.Reset();
		Purchaser purchaser = new GameObject("Services").AddComponent<Purchaser>();
		List<string> results = new List<string>();
		Action<string, Purchaser.PurchaseResult> done = (product, result) => results.Add(product + " " + result);
		try
		{
			Assert.True(purchaser.ProductAvailability("premiumship1"));
			// The first purchase, with GoogleIAB in its starting state, must report Error; with
			// refusal set to -1003 the second reports Violation.
			purchaser.PurchaseItem("premiumship1", done);
			GoogleIAB.refusal = -1003;
			purchaser.PurchaseItem("premiumship1", done);
			GoogleIAB.paying = true;
			// With paying on the purchase succeeds, and the fourth still succeeds after paying is
			// turned off again.
			purchaser.PurchaseItem("premiumship1", done);
			GoogleIAB.paying = false;
			purchaser.PurchaseItem("premiumship1", done);
			Assert.Equal(new[] { "premiumship1 Error", "premiumship1 Violation", "premiumship1 Success", "premiumship1 Success" }, results);
		}
		finally
		{
			// Puts GoogleIAB back to paying off, refusal 1 and nothing owned for the next test.
			GoogleIAB.paying = false;
			GoogleIAB.refusal = 1;
			GoogleIAB.owned.Clear();
			FrameLoop.Reset();
		}
	}
}
