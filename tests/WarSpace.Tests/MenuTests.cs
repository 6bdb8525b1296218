// The menu jobs (JOBS.md 1, 3-14), each through the host's commands and the real screens, with the other player over the wire.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The helpers here, FreeSlot, Restart, As, Matched and Until, are also used by MenuRuleTests. Each
/// test owns its TestGame and any RawClient through using blocks, so both are disposed even when an
/// assertion fails.
/// </summary>
public class MenuTests
{
	// The slot purchase with Eonars that frees slot 1 for a new ship
	internal static readonly string[] FreeSlot = { "click ShipsToggle", "click \"Slots1/Button - Purchase Slot\"", "click eonarsBuy", "click PurchaseSuccess/OkButton" };

	/// <summary>The program started again (after its pending requests are answered), as the player of the last login.</summary>
	internal static void Restart(TestGame test)
	{
		// Restarts are used to check what the server kept, so the answers to requests already sent
		// have to be in before the quit.
		test.WaitFor(() => Interop.Instance.PendingRequests == 0);
		test.Do("quit");
		// The same port and save folder let the new start reuse the saved login. test.Started
		// keeps its output, which the tests search for "Logged in as".
		test.Started = test.Game.Start(new Settings { Port = TestGame.Server.Port, SaveFolder = test.SaveFolder });
	}

	/// <summary>A raw client logged in as an existing player: that player from elsewhere.</summary>
	internal static RawClient As(string user)
	{
		// The client logs in with request 9 and the password "pw". The reply's player and ships
		// are copied onto it so that later requests go out as that player's session. Callers
		// dispose it through using.
		RawClient raw = new RawClient("as");
		RawClient.Reply login = raw.Send("9", "user", user, "password", "pw");
		raw.Player = (Dictionary<string, object>)login.Data["player"];
		raw.Ships = (Dictionary<string, object>)login.Data["ships"];
		raw.Id = (string)raw.Player["Id"];
		raw.Key = (string)raw.Player["SessionKey"];
		return raw;
	}

	/// <summary>While the player is away, matchmaking f (14 legacy, 30 Star League) puts its ship and the rival's in a game,
	/// which the rival leaves when finish; then the player comes back.</summary>
	internal static void Matched(TestGame test, RawClient rival, string f, bool finish)
	{
		// The game quits first, so the player is away while its own login from elsewhere enters
		// matchmaking.
		test.Do("quit");
		using (RawClient me = As(test.User))
		{
			// The rival queues first, so the player's request finds the rival; the "game" key
			// proves that the two were paired.
			rival.Send(f, "shipId", rival.ShipId);
			Assert.Contains("game", me.Send(f, "shipId", me.ShipId).Data.Keys);
		}
		// The rival's request 10 ends the game with the rival leaving, which is reported as a
		// Victory in AGameFinishedWhileAwayIsReportedOnReturn.
		if (finish) rival.Send("10", "sid", rival.ShipId);
		Restart(test);
	}

	/// <summary>Game time and real time (the connection's thread retries once a second) until the condition holds.</summary>
	internal static bool Until(TestGame test, Func<bool> condition)
	{
		// Each pass checks the condition, sleeps 20 ms of real time and advances game time by 0.2
		// s. It gives up with false after 15 s of real time or as soon as the game has stopped
		// running.
		for (DateTime end = DateTime.Now.AddSeconds(15); !condition(); Thread.Sleep(20))
		{
			if (DateTime.Now > end || !test.Game.Running) return false;
			test.Do("wait 0.2");
		}
		return true;
	}

	[Theory]
	[InlineData(1)]
	[InlineData(-1)]
	public void WithNoShipSelectedTheMenusOpenOnTheShipsPage(int saved)
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			Player.Local.SelectedShipIndex = saved;	// saved by a player with a ship in slot 1 on this device, or with none selected
			// The state is stored locally, so it is in place when the restart loads it.
			Utilities.SaveState(Player.Local, "local");
			Restart(test);
			Assert.True(MenuUI.Instance.ShipSlots.gameObject.activeInHierarchy);
			Assert.False(MenuUI.Instance.Play.gameObject.activeInHierarchy);
			Assert.Equal("No ship selected", MenuUI.Instance.BottomBar.shipName.text);
			// The challenge poll only runs with a ship selected, so the incoming challenge from
			// the rival can only show after Slots0 is clicked.
			test.Do("wait 11", "click Slots0");	// the challenge poll goes on once a ship is selected
			rival.Send("21", "shipId", rival.ShipId, "opponentName", test.User);
			Assert.True(test.WaitFor(() => MenuUI.Instance.BottomBar.IncomingChallengePopup.gameObject.activeInHierarchy));
		}
	}

	[Fact]
	public void TheLogoutButtonWalksBackThenLogsOut()
	{
		using (TestGame test = new TestGame())
		{
			// From the ship view the logout button first steps back to the ship slots, then to
			// Play, and only the third press quits.
			test.Do("click ShipsToggle", "click Slots0", "click logoutButton");
			Assert.True(MenuUI.Instance.ShipSlots.gameObject.activeInHierarchy);
			test.Do("click logoutButton");
			Assert.True(MenuUI.Instance.Play.gameObject.activeInHierarchy);
			Assert.Contains("The game quit.", test.Do("click logoutButton"));
			Assert.False(test.Game.Running);
		}
	}

	[Fact]
	public void TheConnectionLostPopupOpensAndClosesWithTheConnection()
	{
		using (TestGame test = new TestGame())
		{
			// With the server stopped, requests fail and the ConnectionLost popup should appear.
			TestGame.Server.Stop();
			try { Assert.True(Until(test, () => TestGame.Active("ConnectionLost") != null)); }
			finally { TestGame.Server.Start(); }
			Assert.True(Until(test, () => TestGame.Active("ConnectionLost") == null));
			// The message-of-the-day request is answered again once the connection is back.
			test.Do("click motd");
			Assert.True(test.WaitFor(() => MenuUI.Instance.BottomBar.MotdTitle.text == TestGame.Server.MotdTitle));
		}
	}

	[Fact]
	public void ShipSlotsShowTheShipAndSellASlotForEonarsButNotThroughUnpaidBilling()
	{
		using (TestGame test = new TestGame())
		{
			Ship ship = Player.Local.Ships[0];
			// The slot shows the ship's weight out of 20 needed to reach Frigate; "show" dumps the
			// screen text that is searched.
			Assert.Contains("\"" + ship.Weight + "/20 to Frigate\"", test.Do("click ShipsToggle", "show"));
			test.Do("click Slots0");
			Assert.True(MenuUI.Instance.ShipView.gameObject.activeInHierarchy);
			Assert.Equal(ship.Weight + " tonne Corvette", MenuUI.Instance.BottomBar.shipClass.text);
			// From the ship view, logoutButton steps back to the slots; purchaseBuy is the billing
			// route, which the test server answers as unpaid.
			test.Do("click logoutButton", "click \"Slots1/Button - Purchase Slot\"", "click purchaseBuy");
			Assert.NotNull(TestGame.Active("PurchaseFail"));
			Assert.Equal(1, Player.Local.ShipyardSlots);
			test.Do("click PurchaseFail/OkButton", "click \"Slots1/Button - Purchase Slot\"", "click eonarsBuy", "wait 1");
			// The Eonars route costs the new player's whole balance, which the server still holds
			// after the restart.
			Assert.Equal(0, Player.Local.Salvage);
			// The bought slot is empty, which is what FreeSlot relies on elsewhere.
			Assert.Equal("Empty Slot", MenuUI.Instance.ShipSlots.Slots[1].transform.Find("Label - Ship Name").GetComponent<UILabel>().text);
			Restart(test);
			Assert.Equal(2, Player.Local.ShipyardSlots);
			Assert.Equal(0, Player.Local.Salvage);
		}
	}

	[Fact]
	public void ANewShipIsBoughtNamedAndSelected()
	{
		using (TestGame test = new TestGame())
		{
			test.Do(FreeSlot);
			// While the version is wrong, the purchase is refused and no ship is stored, and the
			// existing ship keeps its name.
			TestGame.Server.RequiredVersion = "x";	// a refused purchase stores no ship
			try { test.Do("click Slots1", "type shipNameInput Nova", "click purchaseButton"); Assert.True(Until(test, () => Interop.Instance.PendingRequests == 0)); }
			finally { TestGame.Server.RequiredVersion = Interop.Version; }
			Assert.Equal("Pioneer", Player.Local.Ships[0].Name);
			Assert.Null(Player.Local.Ships[1]);
			// The name typed earlier is still in the input, so a second click buys the ship as
			// Nova.
			test.Do("click purchaseButton");
			Assert.True(test.WaitFor(() => Player.Local.Ships[1] != null));
			Assert.Equal("Nova", Player.Local.Ships[1].Name);
			// The new ship becomes the selected one and the menus return to the ship slots.
			Assert.Equal(1, Player.Local.SelectedShipIndex);
			Assert.True(MenuUI.Instance.ShipSlots.gameObject.activeInHierarchy);
			Assert.Equal("Nova", MenuUI.Instance.BottomBar.shipName.text);
		}
	}

	[Fact]
	public void DefencesAndAbilitiesCostEonarsAndAreSynced()
	{
		using (TestGame test = new TestGame())
		{
			Ship ship = Player.Local.Ships[0];
			float salvage = Player.Local.Salvage;
			test.Do("click ShipsToggle", "click Slots0");
			// Each shield upgrade is expected to add weight until the ship is heavy enough for a
			// deep scan.
			while (ship.Weight < Config.DeepScanWeight)
				test.Do("click shieldUpgrade");
			test.Do("click \"deepScansContainer/Button - Upgrade\"");
			Assert.Equal(1, ship.Scans);
			// The upgrades and the scan together cost more than 15 Eonars.
			Assert.True(Player.Local.Salvage < salvage - 15);
			int shield = ship.Shield;
			salvage = Player.Local.Salvage;
			// The restart loads from the server, so the same balance, shield and scan count there
			// prove that each purchase was synced.
			Restart(test);
			Assert.Equal(salvage, Player.Local.Salvage);
			Assert.Equal(shield, Player.Local.Ships[0].Shield);
			Assert.Equal(1, Player.Local.Ships[0].Scans);
		}
	}

	[Fact]
	public void TheShipAndThePlayerAreRenamedAndThePasswordChanged()
	{
		using (TestGame test = new TestGame())
		{
			// NewUser gives a name that no player holds yet, so the rename cannot clash with the
			// name in use.
			string name = TestGame.NewUser("renamed");
			test.Do("click ShipsToggle", "click Slots0", "click rename", "type RenameShip/rename Falcon", "click RenameShip/ok");
			Assert.True(test.WaitFor(() => MenuUI.Instance.GenericPrompt.Title.text == "Success"));
			test.Do("wait 1", "click GenericPrompt/OkButton", "click SettingsToggle", "click Settings/rename", "type RenamePlayer/rename " + name, "click RenamePlayer/ok");
			Assert.True(test.WaitFor(() => Player.Local.Username == name));
			Restart(test);
			// The saved login follows the new name.
			Assert.Contains("Logged in as " + name, test.Started);
			// The confirm field is typed before the new password field.
			test.Do("click SettingsToggle", "click Settings/password", "type Password/confirm pw2", "type Password/newPassword pw2", "click Password/OkButton");
			Assert.True(test.WaitFor(() => MenuUI.Instance.GenericPrompt.Detail.text == "Password succesfully changed."));
			Restart(test);
			// The saved login still works after the password change.
			Assert.Contains("Logged in as " + name, test.Started);
			Assert.Equal("Falcon", Player.Local.Ships[0].Name);
		}
	}

	[Fact]
	public void StatsShowHistoryAchievementsLeaguesAndStarLeagueRanks()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// A finished Star League game gives the ship a universal rank.
			Matched(test, rival, "30", true);
			Ship ship = Player.Local.Ships[0];
			// The rank label shows the number followed by Utilities.Ordinal's suffix for it, so it
			// only matches once the rank has been set.
			Assert.True(test.WaitFor(() => ship.UniversalRank > 0 && MenuUI.Instance.BottomBar.shipUniversalRank.text == ship.UniversalRank + Utilities.Ordinal(ship.UniversalRank)));
			test.Do("click StatsToggle", "wait 1", "click starLeaguePage/classToggles0", "wait 1");
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<MenuUI_StarLeagueItem>(), row => row.playerName.text == "You");
			test.Do("click historyToggle", "wait 1");
			Assert.Equal("Won\n1", MenuUI.Instance.GameHistory.wins.text);
			Assert.Equal(1, MenuUI.Instance.GameHistory.gamesGrid.transform.childCount);
			test.Do("click achievementsToggle", "wait 1");
			// Every achievement gets a row, earned or not.
			Assert.Equal(Achievements.AllAchievements.Count, MenuUI.Instance.Achievements.achievementsGrid.transform.childCount);
			test.Do("click leagueToggle", "wait 1");
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<MenuUI_LeagueRankItem>());	// until players or ships is chosen
			test.Do("click leaguePage/players", "wait 1");
			Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<MenuUI_LeagueRankItem>());
		}
	}

	[Fact]
	public void TheLobbyShowsYourTurnWithdrawsAndReportsTheResult()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			Matched(test, rival, "14", false);
			// After the rival's move in an unfinished game it is the player's turn, and both the
			// lobby text and the sidebar sprite show it.
			Assert.True(test.WaitFor(() => MenuUI.Instance.Play.shipState.text == "Pioneer is in battle: your turn!"));
			Assert.True(MenuUI.Instance.Sidebar.YourTurnSprite.gameObject.activeInHierarchy);
			float salvage = Player.Local.Salvage;
			// The withdraw button opens a confirmation, and the Withdraw popup's own button sends
			// the withdrawal.
			test.Do("click Play/withdrawButton", "click Withdraw/withdrawButton");
			Assert.True(test.WaitFor(() => TestGame.Active("OldGame") != null));
			Assert.Equal("Defeat", MenuUI.Instance.BottomBar.oldBattle.outcomeLabel.text);
			Assert.Equal(salvage, Player.Local.Salvage);	// a withdrawn side earns nothing
			Assert.False(Player.Local.Ships[0].IsInBattle);
			// The withdraw button hides once the ship is out of battle.
			Assert.False(MenuUI.Instance.Play.withdrawButton.gameObject.activeInHierarchy);
			// After the result is closed, the connection still answers message-of-the-day
			// requests.
			test.Do("click OldGame/okButton", "click motd");
			Assert.True(test.WaitFor(() => MenuUI.Instance.BottomBar.MotdTitle.text == TestGame.Server.MotdTitle));
		}
	}

	[Fact]
	public void AGameFinishedWhileAwayIsReportedOnReturn()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			Matched(test, rival, "14", true);
			Assert.True(test.WaitFor(() => TestGame.Active("OldGame") != null));
			Assert.Equal("Victory", MenuUI.Instance.BottomBar.oldBattle.outcomeLabel.text);
			// The report names the rival that the player met while away.
			Assert.Equal(rival.User, MenuUI.Instance.BottomBar.oldBattle.usernameLabel.text);
		}
	}

	[Fact]
	public void MatchmakingFindsTheWaitingPlayer()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// The rival waits in legacy matchmaking, so the player's request pairs with it at
			// once.
			rival.Send("14", "shipId", rival.ShipId);
			test.Do("click legacyButton");
			Assert.True(test.WaitFor(() => Application.loadedLevelName == "battle_template"));
			Assert.Equal(Battle.BattleType.Legacy, Battle.Type);
			Assert.Equal(rival.User, Battle.HostilePlayerData.Username);
		}
	}

	[Fact]
	public void AChallengeSentAndAcceptedStartsTheBattle()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// A challenge battle is always legacy, so the type left over from a Star League game
			// has to be reset.
			Battle.Type = Battle.BattleType.StarLeague;	// as after a Star League game
			test.Do("click challenge", "type opponentNameInput " + rival.User);
			Assert.True(test.WaitFor(() => TestGame.Active("challengeWait") != null));
			TestGame.Server.RequiredVersion = "x";	// one poll of the challenger fails: the wait goes on
			// Six seconds of waiting cover a poll made while the version is wrong.
			try { test.Do("wait 6"); Assert.True(Until(test, () => Interop.Instance.PendingRequests == 0)); }
			finally { TestGame.Server.RequiredVersion = Interop.Version; }
			RawClient.Reply incoming = rival.Send("7", "shipId", rival.ShipId);
			// Request 7 answers the rival with code 4 and the cid of the open challenge from the
			// player.
			Assert.Equal(4, incoming.Code);
			// Accepting with "1" answers 3, the same code the challenger sees in the
			// incoming-challenge test.
			Assert.Equal(3, rival.Send("13", "cid", incoming.Data["cid"], "accept", "1").Code);
			Assert.True(test.WaitFor(() => Application.loadedLevelName == "battle_template"));
			Assert.True(Battle.IsChallenge);
			Assert.Equal(Battle.BattleType.Legacy, Battle.Type);
			Assert.Equal(rival.User, Battle.HostilePlayerData.Username);
		}
	}

	[Fact]
	public void AGuideShowsOnceWhileGuidesAreOn()
	{
		using (TestGame test = new TestGame())
		{
			// With guides off, moving between the pages raises no guide.
			test.Do("click ShipsToggle", "click PlayToggle");
			Assert.Null(TestGame.Active("Guides3"));
			test.Do("click SettingsToggle", "click guidesToggle", "click ShipsToggle");
			Assert.NotNull(TestGame.Active("Guides3"));
			// Once closed, the guide stays away even when its page opens again.
			test.Do("click Guides3/closeButton", "click PlayToggle", "click ShipsToggle");
			Assert.Null(TestGame.Active("Guides3"));
		}
	}

	[Fact]
	public void GameInformationPagesAndTheTurningShipModels()
	{
		using (TestGame test = new TestGame())
		{
			Transform model = MenuUI.Instance.Play.Play3d.GetComponentInChildren<Battle_Ship>().transform;
			Quaternion rotation = model.rotation;
			test.Do("wait 1");
			// One second of game time turns the model on the Play page.
			Assert.NotEqual(rotation, model.rotation);
			test.Do("click ShipsToggle");
			MenuUI_Ships3d ships3d = MenuUI.Instance.ShipSlots.Ships3d;
			Assert.NotNull(ships3d.Ships[0].GetComponentInChildren<Battle_Ship>());
			// Passing true also searches inactive children, so the empty slot has no ship model at
			// all, not just a hidden one.
			Assert.Null(ships3d.Ships[1].GetComponentInChildren<Battle_Ship>(true));
			UILabel[] information = MenuUI.Instance.Sidebar.InfoPage.information;
			test.Do("click InfoToggle");
			Assert.True(information[0].gameObject.activeInHierarchy);
			// Each category toggle shows its own information label and hides the others.
			test.Do("click categoryToggles1");
			Assert.True(information[1].gameObject.activeInHierarchy);
			Assert.False(information[0].gameObject.activeInHierarchy);
		}
	}
}
