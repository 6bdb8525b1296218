// The rules and error paths the menu jobs rest on: the popup queue, refusals, billing, challenges and matchmaking.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests drive a TestGame, which is the game client against the test server, through its
/// "click", "type" and "wait" commands. Where a second player is needed, a RawClient sends the
/// server's numbered requests directly. Replies arrive asynchronously, so each check polls with
/// WaitFor or MenuTests.Until instead of asserting at once.
/// </summary>
public class MenuRuleTests
{
	[Fact]
	public void OnePopupAtATimeTheLoggedInElsewherePopupWaitsItsTurn()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// The rename popup is opened first and holds the screen, so every popup raised after
			// it has to queue behind it.
			test.Do("click SettingsToggle", "click Settings/rename");
			// two games won while the popup is open (the rival withdraws); their results wait behind it, unseen and uncredited
			for (int i = 0; i < 2; i++)
			{
				rival.Send("14", "shipId", rival.ShipId);
				// The local player enters matchmaking through Interop directly, not through the
				// menus, because the rename popup stays open; it pairs with the game the rival
				// queued on the line above.
				Request match = Interop.Instance.SendRequest(new Dictionary<string, object> { { "f", "14" }, { "shipId", Player.Local.Ships[0].Id.ToString() } }, Interop.OperationCodes.Runtime);
				Assert.True(MenuTests.Until(test, () => match.Response != null));
				// The rival sends 10 only after the local player's matchmaking reply has arrived,
				// so each of the two loops leaves one finished game.
				rival.Send("10", "sid", rival.ShipId);
			}
			// The baseline for the credit checks below, taken before any result is consumed: 100
			// per won game, so salvage + 100 and then salvage + 200.
			float salvage = Player.Local.Salvage;
			MenuUI_OldGame oldGame = MenuUI.Instance.BottomBar.oldBattle;
			// Consuming the results queues the OldGame popup behind the rename popup instead of
			// showing it.
			MenuUI.Instance.BottomBar.ConsumeGameResults();
			Assert.True(MenuTests.Until(test, () => MenuUI_Popup.PopupQueue.Count > 0));
			test.Do("wait 1");
			// A second of game time passes with no credit: the salvage for a result is only added
			// when its popup is shown.
			Assert.Equal(salvage, Player.Local.Salvage);
			// Logging in as the same player from a raw client raises the logged-in-elsewhere
			// popup; a count above 1 shows it joined the queue rather than replacing anything.
			using (MenuTests.As(test.User))
				Assert.True(MenuTests.Until(test, () => MenuUI_Popup.PopupQueue.Count > 1));
			Assert.Null(TestGame.Active("OldGame"));
			Assert.Null(TestGame.Active("LoggedInElsewhere"));
			test.Do("click RenamePlayer/cancel");
			// With the rename popup closed, the first result shows; the label counts shown results
			// out of queued ones, 1 of 2, and the first 100 is credited as it appears.
			Assert.Equal("Ok 1/2", oldGame.okButtonLabel.text);
			Assert.Equal(salvage + 100, Player.Local.Salvage);
			test.Do("click OldGame/okButton");
			Assert.Equal("Ok 2/2", oldGame.okButtonLabel.text);
			Assert.Equal(salvage + 200, Player.Local.Salvage);
			// The logged-in-elsewhere popup still waits, because queue order puts both results
			// before it.
			Assert.Null(TestGame.Active("LoggedInElsewhere"));
			test.Do("click OldGame/okButton");
			Assert.NotNull(TestGame.Active("LoggedInElsewhere"));
			// test.Do returns the host's output, and this popup's OK button ends the game.
			Assert.Contains("The game quit.", test.Do("click LoggedInElsewhere/OkButton"));
		}
	}

	[Fact]
	public void ANameInUseIsRefusedWithoutCharge()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			float salvage = Player.Local.Salvage;
			test.Do("click SettingsToggle", "click Settings/rename", "type RenamePlayer/rename " + rival.User, "click RenamePlayer/ok");
			Assert.True(test.WaitFor(() => MenuUI.Instance.GenericPrompt.Detail.text == "Sorry, that name is unavailable. You have not been charged."));
			Assert.Equal(test.User, Player.Local.Username);
			Assert.Equal(salvage, Player.Local.Salvage);
		}
	}

	[Fact]
	public void WithTooFewEonarsUpgradesAndRenamesAreRefused()
	{
		using (TestGame test = new TestGame())
		{
			// The game is stopped while the balance is set to 0 from a raw client; the restart
			// then logs in again and loads the new value.
			test.Do("quit");
			using (RawClient me = MenuTests.As(test.User))
				me.Send("4", "target", "player", "id", me.Id, "name", "Salvage", "value", "0");
			MenuTests.Restart(test);
			int shield = Player.Local.Ships[0].Shield;
			// The shield upgrade, which costs Eonars, opens GetEonars instead of upgrading, so the
			// shield value is unchanged.
			test.Do("click ShipsToggle", "click Slots0", "click shieldUpgrade");
			Assert.NotNull(TestGame.Active("GetEonars"));
			Assert.Equal(shield, Player.Local.Ships[0].Shield);
			test.Do("click GetEonars/CancelButton", "click salvageButton");	// the bottom bar's Eonars button: the same popup
			Assert.Equal("0.0", TestGame.Active("GetEonars").GetComponent<MenuUI_PurchaseSalvage>().balance.text);
			test.Do("click GetEonars/CancelButton", "click SettingsToggle", "click Settings/rename");
			MenuUI_RenamePlayer rename = TestGame.Active("RenamePlayer").GetComponent<MenuUI_RenamePlayer>();
			// The rename popup disables its OK button up front rather than sending a request that
			// would fail.
			Assert.False(rename.ok.isEnabled);
			Assert.Equal("Not enough Eonars", rename.okText.text);
		}
	}

	[Fact]
	public void PremiumHullsGoThroughBillingWhichAnswersUnpaid()
	{
		using (TestGame test = new TestGame())
		{
			// Buys slot 1 with Eonars so that a new hull can be chosen for it.
			test.Do(MenuTests.FreeSlot);
			test.Do("click Slots1");
			// Paging ten times through the purchase view reaches the premium hull that this test
			// needs.
			for (int i = 0; i < 10; i++)
				test.Do("click PurchaseView/next");
			test.Do("click PurchaseView/purchaseButton");
			Assert.NotNull(TestGame.Active("eliteBundlePopup"));
			test.Do("click eliteBundlePopup/purchaseButton");
			Assert.NotNull(TestGame.Active("purchaseFailure"));
			// A failed billing purchase stores no ship in the freed slot.
			Assert.Null(Player.Local.Ships[1]);
		}
	}

	[Fact]
	public void AChallengeToAnUnknownNameFails()
	{
		using (TestGame test = new TestGame())
		{
			MenuUI_ChallengePopup popup = MenuUI.Instance.BottomBar.ChallengePopup.GetComponent<MenuUI_ChallengePopup>();
			// Typing the name sends the challenge without any click; prefixing the test's own
			// unique user name gives a name that no player has.
			test.Do("click challenge", "type opponentNameInput nobody" + test.User);
			Assert.True(test.WaitFor(() => popup.minorResult.text == "No player with that name exists."));
			Assert.False(Player.Local.Ships[0].IsChallenging);
			test.Do("click cancelWaitButton");
			// A required version that no client sends makes the server refuse this request.
			TestGame.Server.RequiredVersion = "x";	// a challenge the server refuses leaves the popup usable
			// Waiting until no request is pending ensures the refusal was handled before the
			// finally block restores the version, which later tests depend on.
			try { test.Do("type opponentNameInput nobody" + test.User); Assert.True(MenuTests.Until(test, () => Interop.Instance.PendingRequests == 0)); }
			finally { TestGame.Server.RequiredVersion = Interop.Version; }
			Assert.True(popup.challengeButton.isEnabled && popup.cancelButton.isEnabled);
			Assert.False(Player.Local.Ships[0].IsChallenging);
		}
	}

	[Fact]
	public void AChallengeDeclinedWhileAwayIsNoLongerChallenging()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// The challenge is sent, and then the game restarts at once, so the challenge is still
			// open while the player is away.
			test.Do("click challenge", "type opponentNameInput " + rival.User);
			MenuTests.Restart(test);
			// After the restart the open challenge is read back from the server.
			Assert.True(test.WaitFor(() => Player.Local.Ships[0].IsChallenging));
			// The inner request returns the challenge's cid; request 13 with accept "0" declines
			// it, while "1" accepts it in AChallengeSentAndAcceptedStartsTheBattle.
			rival.Send("13", "cid", rival.Send("7", "shipId", rival.ShipId).Data["cid"], "accept", "0");
			// The sidebar's status query is what carries the decline back to the ship's
			// IsChallenging flag.
			MenuUI.Instance.Sidebar.QueryShipStatus();
			Assert.True(MenuTests.Until(test, () => Interop.Instance.PendingRequests == 0));
			Assert.False(Player.Local.Ships[0].IsChallenging);
		}
	}

	[Theory]
	[InlineData("OkButton", 3)]
	[InlineData("CancelButton", 1)]
	public void AnIncomingChallengeShowsBothShipsAndIsAcceptedOrDeclined(string button, int challengerHears)
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// Request 21 challenges test.User by name; code 0 is the server's acceptance of the
			// challenge.
			Assert.Equal(0, rival.Send("21", "shipId", rival.ShipId, "opponentName", test.User).Code);
			MenuUI_IncomingChallengePopup popup = MenuUI.Instance.BottomBar.IncomingChallengePopup;
			Assert.True(test.WaitFor(() => popup.gameObject.activeInHierarchy));
			Assert.Equal(rival.User, popup.challengerName.text);
			// The popup's ship views show both ships, the challenger's and the player's own.
			Assert.Equal(2, popup.shipViews.GetComponentsInChildren<Battle_Ship>().Length);
			test.Do("wait 1", "click IncomingChallenge/" + button);
			Assert.True(test.WaitFor(() => Interop.Instance.PendingRequests == 0));
			Assert.Equal(challengerHears, rival.Send("7", "shipId", rival.ShipId).Code);
			// Only an accepted challenge loads the battle scene; for a declined one the wait must
			// run out without the scene loading.
			Assert.Equal(button == "OkButton", test.WaitFor(() => Application.loadedLevelName == "battle_template", 2));
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void MatchmakingCancelLeavesAGameAlreadyMadeAlone(bool made)
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			test.Do("click legacyButton", "wait 1");
			Assert.True(MenuUI.Instance.Play.MatchmakingWait.gameObject.activeInHierarchy);
			if (made)
				Assert.Contains("game", rival.Send("14", "shipId", rival.ShipId).Data.Keys);
			test.Do("click MatchmakingWait/cancelButton");
			// A cancel that arrives after the game is made is ignored and the battle loads;
			// otherwise the menus return to the game start page.
			Assert.True(test.WaitFor(() => made ? Application.loadedLevelName == "battle_template" : MenuUI.Instance.Play.gameStartPage.activeInHierarchy));
			Assert.Equal(made, Battle.GameId > 0);
		}
	}

	[Fact]
	public void MatchmakingResumesTheGameInProgress()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// An unfinished legacy game is left from elsewhere, so on return the player's ship is
			// still in battle.
			MenuTests.Matched(test, rival, "14", false);
			// Matchmaking with a game in progress resumes that game rather than queueing again.
			test.Do("click legacyButton");
			Assert.True(test.WaitFor(() => Application.loadedLevelName == "battle_template"));
			Assert.True(Battle.ResumedFlag);
			Assert.Equal(rival.User, Battle.HostilePlayerData.Username);
		}
	}

	[Fact]
	public void MatchmakingsAiButtonStartsAnAiGame()
	{
		using (TestGame test = new TestGame())
		{
			test.Do("click legacyButton", "wait 1", "click AI");
			Assert.True(test.WaitFor(() => Application.loadedLevelName == "battle_template"));
			// An AI game has no server game, which shows as GameId -1.
			Assert.Equal(-1, Battle.GameId);
			Assert.Equal("Ai-Medium", Battle.HostilePlayerData.Username);
		}
	}

	[Fact]
	public void AServerOfAnotherVersionOpensTheVersionPopup()
	{
		using (TestGame test = new TestGame())
		{
			// The ship rename is typed but not yet sent; waiting for no pending request keeps the
			// typing apart from the refused requests that follow.
			test.Do("click ShipsToggle", "click Slots0", "click rename", "type RenameShip/rename Falcon");
			Assert.True(MenuTests.Until(test, () => Interop.Instance.PendingRequests == 0));
			TestGame.Server.RequiredVersion = "x";
			try
			{
				// Both the rename and the message-of-the-day request go to a server that wants
				// another version.
				test.Do("click RenameShip/ok", "click motd");
				Assert.True(MenuTests.Until(test, () => TestGame.Active("Version") != null));
			}
			finally { TestGame.Server.RequiredVersion = Interop.Version; }
			Assert.Equal("Pioneer", Player.Local.Ships[0].Name);	// a refused name is not kept
			// The Version popup's button ends the game, just as the logged-in-elsewhere popup
			// does.
			Assert.Contains("The game quit.", test.Do("wait 0.5", "click Version/button"));
		}
	}
}
