// Jobs 15-21: battles against the AI and through the server, abilities, withdrawal, read-outs, bot mode, the tutorial.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	static BattleUI UI { get { return BattleUI.Instance; } }
	static Battle_Ship Local { get { return Battle.Instance.LocalShip; } }
	static Battle_Ship Hostile { get { return Battle.Instance.HostileShip; } }

	// Game time until the planning screen takes orders, or the game has ended
	static bool Planning(TestGame test)
	{
		// && binds tighter than ||, so a game end counts at once, while planning also needs the
		// Play button enabled. The limit is 120 seconds of game time; false means it ran out.
		bool ok = test.WaitFor(() => Battle.Instance != null && (Battle.Instance.CurrentPhase == Battle.Phase.GameEnd
			|| UI.Planning.gameObject.activeInHierarchy && UI.Planning.Play.isEnabled), 120);
		// Runs after the wait, even on a timeout, so callers always find the planning screen
		// settled.
		test.Do("wait 2");	// the camera settles, the hostile tag and the ruler come up
		return ok;
	}

	// A ship blob as PROTOCOL.md §7 lays it out: position and heading, movement target (none), weapon, defence (armour),
	// shield, point defence and armour front and rear (all spent), hull, then the flags with the optional disruptor byte.
	static string Blob(float hull, Battle_Ship.Weapon attack = Battle_Ship.Weapon.Laser, bool scan = false, Battle_Ship.Weapon? disrupt = null)
	{
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		// Seven shorts, read back by position: adding or dropping one shifts every later field of
		// the blob.
		foreach (short s in new short[] { 0, 75, -600, 0, 0, 75, -600 }) w.Write(s);
		w.Write((byte)attack);
		w.Write((byte)Battle_Ship.Defence.Armour);
		// Six floats, all zero.
		for (int i = 0; i < 6; i++) w.Write(0f);
		w.Write(hull);
		w.Write(false); w.Write(false); w.Write(false); w.Write(scan); w.Write(disrupt != null);
		if (disrupt != null) w.Write((byte)disrupt.Value);
		w.Write(false); w.Write(false); w.Write(false);
		return Convert.ToBase64String(m.ToArray());
	}

	// The rival waits in matchmaking f (14 legacy, 30 Star League), the game finds it (the rival is pid1, the game pid2),
	// both place their ships for round 0 and the game comes to the planning of round 1
	static RawClient Meet(TestGame test, string blob, RawClient rival = null, string f = "14")
	{
		rival = rival ?? new RawClient();
		// The rival has to be queued before the game clicks, so the game's request finds it and
		// the rival becomes pid1.
		Assert.True(rival.Send(f, "shipId", rival.ShipId).Ok);
		test.Do(f == "14" ? "click legacyButton" : "click starLeagueButton");
		Assert.True(test.WaitFor(() => Battle.Instance != null, 10));
		// Round 0 is placement; once the rival has sent it, the game goes on to round 1's
		// planning.
		rival.Send("6", "gid", Battle.GameId, "round", 0, "data", blob);
		Assert.True(Planning(test));
		Assert.Equal(1, Battle.Round);
		return rival;
	}

	// The rival's orders for a round and its end state (active unless given) after the combat; returns the game's orders as the rival gets them
	static Battle_Ship.StateData Play(RawClient rival, int round, string blob, int state = 0)
	{
		// The f=6 reply carries the game's orders for the round. It is read before the end state
		// is sent, because the combat only finishes after f=2.
		var sync = rival.Send("6", "gid", Battle.GameId, "round", round, "data", blob).Data;
		rival.Send("2", "gid", Battle.GameId, "round", round, "data", blob, "state", state);
		return Battle_Ship.Deserialize(Convert.FromBase64String((string)sync["ship2"]), null);
	}

	[Fact]
	public void AnAiBattleGoesRoundByRoundAgainstTheBotToTheGameEndAndPaysItsReward()
	{
		using (TestGame test = new TestGame())
		{
			float salvage = Player.Local.Salvage;
			Battle.Type = Battle.BattleType.StarLeague;	// as after a Star League game
			test.Do("click legacyButton", "wait 1", "click aiBar/AI");
			Assert.True(test.WaitFor(() => Battle.Instance != null, 10));
			// -1 marks a local AI game with no server game id.
			Assert.Equal(-1, Battle.GameId);
			Assert.Equal(Battle.BattleType.Legacy, Battle.Type);
			Assert.NotNull(Battle.Instance.GetComponent<Bot>());
			for (int round = 1; Planning(test) && Battle.Instance.CurrentPhase != Battle.Phase.GameEnd; round++)
			{
				Assert.Equal("Round " + round, UI.Planning.roundIndicator.text);
				Assert.True(Hostile.RoundReady);	// the Bot has given the hostile ship its orders
				test.Do("click Laser", "click Shield", "click Planning/Play");
			}
			Assert.True(Local.HullIntegrity <= 0 || Hostile.HullIntegrity <= 0);
			Assert.True(test.WaitFor(() => UI.GameEnd.gameObject.activeInHierarchy, 20));
			// If both hulls are at 0 or below, the result is "Draw".
			string outcome = Hostile.HullIntegrity > 0 ? "Defeat" : Local.HullIntegrity > 0 ? "Victory" : "Draw";
			Assert.Equal(outcome, UI.GameEnd.gameOutcome.text);
			float reward = UI.GameEnd.salvageReward;
			Assert.True(reward > 0);
			test.Do("click nextButton", "wait 3", "click nextButton", "wait 1");
			Assert.Equal("menus", Application.loadedLevelName);
			// The reward is credited by the time the menus load, not when the game end screen
			// shows it.
			Assert.Equal(salvage + reward, Player.Local.Salvage);
			Assert.Equal(Player.Local.Salvage.ToString("0"), MenuUI.Instance.BottomBar.salvageLabel.text);
		}
	}

	[Fact]
	public void AnOnlineBattleIsResumedAfterLeavingAndEndsWithTheServersResult()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = Meet(test, Blob(6)))
		{
			int gid = Battle.GameId;
			float salvage = Player.Local.Salvage;
			// round 1 is played; the rival's ship ends it as the game's combat left it
			test.Do("click Missile", "click Shield", "click Planning/Play", "wait 3");
			rival.Send("6", "gid", gid, "round", 1, "data", Blob(6, Battle_Ship.Weapon.Cannon));
			Assert.True(test.WaitFor(() => Battle.Instance.CurrentPhase == Battle.Phase.CombatAwaitOpponent, 60));
			float local = Local.HullIntegrity, hostile = Hostile.HullIntegrity;
			// Both ships start at 6, so each one took damage.
			Assert.True(local < 6 && hostile < 6);
			// The rival reports its hull as the game's combat left it, so both sides agree on
			// round 1.
			rival.Send("2", "gid", gid, "round", 1, "data", Blob(hostile), "state", 0);
			Assert.True(Planning(test));
			// leave for the menus in round 2's planning, and again once its orders have gone to the server: matchmaking
			// brings the game back each time with round 1's damage
			foreach (var phase in new[] { Battle.Phase.Planning, Battle.Phase.PlanningAwaitOpponent })
			{
				// On the second pass, orders go out first, so the withdrawal happens while the
				// game waits for the rival.
				if (phase == Battle.Phase.PlanningAwaitOpponent) test.Do("click Laser", "click Shield", "click Planning/Play", "wait 3");
				Assert.Equal(phase, Battle.Instance.CurrentPhase);
				test.Do("click withdrawButton", "wait 1", "click Withdraw/menus", "click Withdraw/OkButton", "wait 1");
				Assert.Equal("menus", Application.loadedLevelName);
				test.Do("click legacyButton");
				Assert.True(test.WaitFor(() => Battle.Instance != null && Battle.Instance.CurrentPhase == phase, 10));
				Assert.True(Battle.ResumedFlag);
				Assert.Equal(gid, Battle.GameId);
				Assert.Equal(2, Battle.Round);
				// The floats must match exactly: the resumed game has to restore round 1's damage,
				// not recompute it.
				Assert.Equal(local, Local.HullIntegrity);
				Assert.Equal(hostile, Hostile.HullIntegrity);
			}
			// the rival's orders meet the game's (kept by the server); after the combat the game waits for the rival's end state
			var sync = rival.Send("6", "gid", gid, "round", 2, "data", Blob(hostile)).Data;
			Assert.Equal(Battle_Ship.Defence.Shield, Battle_Ship.Deserialize(Convert.FromBase64String((string)sync["ship2"]), null).NextDefence);
			Assert.True(test.WaitFor(() => Battle.Instance.CurrentPhase == Battle.Phase.CombatAwaitOpponent, 60));
			// State 1 is the rival's ship destroyed, which makes the game's outcome a victory.
			rival.Send("2", "gid", gid, "round", 2, "data", Blob(hostile), "state", 1);	// destroyed
			Assert.True(test.WaitFor(() => UI.GameEnd.gameObject.activeInHierarchy, 90));
			Assert.Equal("Victory", UI.GameEnd.gameOutcome.text);
			Assert.Equal("Enemy Destroyed!", UI.GameEnd.gameOutcomeMinor.text);
			Assert.Equal(100, UI.GameEnd.salvageReward);	// the server's result (f=19)
			test.Do("click nextButton", "wait 3", "click nextButton", "wait 3", "click nextButton", "wait 1");
			Assert.Equal("menus", Application.loadedLevelName);
			Assert.Equal(salvage + 100, Player.Local.Salvage);
		}
	}

	[Fact]
	public void AStarLeagueBattleEndsOnItsOwnGameEndScreenWithTheServersRankRatingAndReward()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = Meet(test, Blob(6), null, "30"))
		{
			Assert.Equal(Battle.BattleType.StarLeague, Battle.Type);
			float salvage = Player.Local.Salvage;
			test.Do("click Laser", "click Shield", "click Planning/Play", "wait 3");
			Play(rival, 1, Blob(6), 1);	// the rival's ship is destroyed
			BattleUI_GameEnd2 end = UI.GameEnd2;
			Assert.True(test.WaitFor(() => end.gameObject.activeInHierarchy, 90));
			test.Do("wait 20");	// the rating, the rank and the reward come up one after the other
			// The "2" suffix on the result keys is the game's side, because the game is pid2.
			var result = rival.Send("1", "gid", Battle.GameId, "round", 1).Data;	// the server's result; the game is pid2
			int rank = int.Parse((string)result["jl_ur2"]);
			Assert.Equal("Victory", end.gameOutcome.text);
			Assert.Equal(float.Parse((string)result["jl_rating2"]).ToString("0.0"), end.ratingValue.text);
			Assert.Equal(rank + Utilities.Ordinal(rank), end.rankValue.text);
			Assert.Equal("+" + result["jl_reward2"], end.eonarsDelta.text);
			test.Do("click nextButton", "wait 1");
			Assert.Equal("menus", Application.loadedLevelName);
			Assert.Equal(salvage + 100, Player.Local.Salvage);
		}
	}

	[Fact]
	public void AStarLeagueBattleLeftAtOnceFromItsGameEndScreenIsStillCounted()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = Meet(test, Blob(6), null, "30"))
		{
			int played = Player.Local.BattlesPlayed;
			test.Do("click Laser", "click Shield", "click Planning/Play", "wait 3");
			Play(rival, 1, Blob(6), 1);
			Assert.True(test.WaitFor(() => UI.GameEnd2.gameObject.activeInHierarchy, 90));
			// Clicking next after only 0.1 s, before the rating, rank and reward have shown, still
			// has to count the battle.
			test.Do("wait 0.1", "click nextButton", "wait 1");
			Assert.Equal("menus", Application.loadedLevelName);
			Assert.Equal(played + 1, Player.Local.BattlesPlayed);
		}
	}

	[Fact]
	public void AStarLeagueGameAgainstTheServersAiIsResumedAndItsBotPlaysTheAiThroughTheServerToTheEnd()
	{
		using (TestGame test = new TestGame())
		{
			// while the player is away, its ship gets a game against the server's AI persona (f=33); the player comes back
			test.Do("quit");
			// Logs in as the same user as the game, so the AI game belongs to the game's ship.
			using (RawClient me = MenuTests.As(test.User))
				Assert.Contains("game", me.Send("33", "shipId", me.ShipId).Data.Keys);
			MenuTests.Restart(test);
			test.Do("click starLeagueButton");
			Assert.True(test.WaitFor(() => Battle.Instance != null, 10));
			Assert.True(Battle.ResumedFlag);
			Assert.Equal(Battle.BattleType.StarLeagueAi, Battle.Type);
			Assert.NotNull(Battle.Instance.GetComponent<Bot>());
			// no rival: the Bot's orders for the hostile side go to the server as the AI persona's (pid2)
			while (Planning(test) && Battle.Instance.CurrentPhase != Battle.Phase.GameEnd)
				test.Do("click Laser", "click Shield", "click Planning/Play");
			Assert.True(Local.HullIntegrity <= 0 || Hostile.HullIntegrity <= 0);
			Assert.True(test.WaitFor(() => UI.GameEnd2.gameObject.activeInHierarchy, 20));	// after the server's result (f=19)
			test.Do("wait 1");	// the screen starts
			string outcome = Hostile.HullIntegrity > 0 ? "Defeat" : Local.HullIntegrity > 0 ? "Victory" : "Draw";
			Assert.Equal(outcome, UI.GameEnd2.gameOutcome.text);
			// The server's reward depends on the outcome: 100 for a victory, 25 for a defeat, 50
			// for a draw.
			Assert.Equal(outcome == "Victory" ? 100 : outcome == "Defeat" ? 25 : 50, UI.GameEnd2.salvageReward);	// jl_reward1
		}
	}

	[Theory]
	[InlineData(true, "Withdrew from Battle")]
	[InlineData(false, "Withdrew due to time-out")]
	public void WithdrawingByTheButtonOrForcedEndsTheBattleInDefeatWithoutReward(bool button, string why)
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = Meet(test, Blob(6)))
		{
			if (button) test.Do("click withdrawButton", "wait 1", "click Withdraw/OkButton");
			else UI.ForceWithdraw();	// as ClickBot does when a battle goes on too long
			Assert.True(test.WaitFor(() => UI.GameEnd.gameObject.activeInHierarchy, 60));
			Assert.True(Local.Withdrawing);
			Assert.Equal("Defeat", UI.GameEnd.gameOutcome.text);
			Assert.Equal(why, UI.GameEnd.gameOutcomeMinor.text);
			Assert.Equal(0, UI.GameEnd.salvageReward);
			// the rival learns that the game's ship (pid2) withdrew
			Assert.Equal("2", rival.Send("0", "gid", Battle.GameId, "round", 1).Data["ship2EndState"]);
		}
	}

	[Fact]
	public void AbilitiesReachTheirEffectsOnBothSidesOfARound()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = new RawClient())
		{
			// a heavy ship with every ability; the rival's lasers are strong enough to hurt it
			Ship ship = Player.Local.Ships[0];
			ship.Laser = ship.Cannon = ship.Missile = 8;
			ship.HullIntegrity = 20;
			ship.Shield = 4;
			ship.Scans = ship.Airstrikes = 1;
			// f=4 sets the rival's own ship stats: Laser to 20 and HullIntegrity to 100.
			foreach (string stat in new[] { "Laser", "HullIntegrity" })
				rival.Send("4", "target", "ship", "id", rival.ShipId, "name", stat, "value", stat == "Laser" ? "20" : "100");
			// against the AI, our disruptor on the lasers it wants (its only weapon) makes it fire another the next round
			test.Do("click legacyButton", "wait 1", "click hardAi", "click aiBar/AI");
			Assert.True(Planning(test));
			Hostile.ShipData.Cannon = Hostile.ShipData.Missile = 0;
			bool early = false;	// the round ends once both ships have played it out (the hostile waits for our disruptor)
			// Set when planning comes back while the hostile ship is still animating, which would
			// mean the round ended before both ships played it out.
			Battle.Instance.PhaseChanged += pass => early |= Battle.Instance.CurrentPhase == Battle.Phase.Planning && Hostile.GetComponent<Battle_ShipAnimator>().Animating;
			test.Do("click Abilities/disruptor", "wait 1", "click DisruptorPopup/laserToggle", "click DisruptorPopup/OkButton", "wait 1", "click Planning/Play");
			Assert.True(Planning(test));
			Assert.False(early);
			Assert.NotEqual(Battle_Ship.Weapon.Laser, Hostile.NextAttack);
			test.Do("click withdrawButton", "wait 1", "click Withdraw/OkButton", "wait 1");
			int[] regenerations = { ship.DReg - 1, ship.Rbots - 1 };
			Meet(test, Blob(100), rival);
			test.Do("click Abilities/scan", "wait 1", "click ScanPopup/okButton", "wait 1",
				"click Abilities/airstrike", "wait 1", "click AirstrikePopup/cannonToggle", "click AirstrikePopup/OkButton", "wait 1",
				"click Abilities/disruptor", "wait 1", "click DisruptorPopup/missileToggle", "click DisruptorPopup/OkButton", "wait 1",
				"click Abilities/microJump", "click MovementArea 0 1500", "click Laser", "click Shield");
			// deep scan: the hostile tag shows the hostile's real weapons and the distance
			Assert.True(Local.PerformsScan);
			Assert.Equal("16", UI.Abilities.enemyShipTag.laserDamageEstimate.text);
			Assert.Equal((Local.transform.position - Hostile.transform.position).magnitude.ToString("0") + "m", UI.Abilities.enemyShipTag.distanceLabel.text);
			Vector3 jump = Local.MovementTarget.Value;
			// Farther than a normal move allows, so only a micro-jump can reach this target.
			Assert.True((jump - Local.transform.position).magnitude > Utilities.EffectiveMovementRadius(ship));
			test.Do("click Planning/Play", "wait 3");
			Assert.Equal(new[] { 0, 0, 2, 2 }, new[] { ship.Scans, ship.Airstrikes, ship.Disruptors, ship.MJumps });	// used up
			// the rival hits with lasers, disrupts our lasers and scans us; our orders reach it with the disruptor aimed at its missiles
			Battle_Ship.StateData orders = Play(rival, 1, Blob(100, Battle_Ship.Weapon.Laser, true, Battle_Ship.Weapon.Laser));
			Assert.True(orders.PerformsDisrupt && orders.NextDisrupt == Battle_Ship.Weapon.Missile && orders.PerformsAirstrike && orders.PerformsMicroJump);
			Assert.True(Planning(test));
			Battle_ShipAnimator struck = Hostile.GetComponent<Battle_ShipAnimator>();
			// 24 × 0.25 = 6, or 6 × 1.15 = 6.9 on map 2.
			Assert.Equal(24 * 0.25f * (Battle.Map == 2 ? 1.15f : 1), struck.AirstrikeDamageValue, 3);	// the airstrike hit on top of the lasers
			// Tolerance to 3 places, since the hull is a float that went through two hits.
			Assert.Equal(100 - struck.ShipDamageValue - struck.AirstrikeDamageValue, Hostile.HullIntegrity, 3);
			// The 2-unit tolerance covers the blob rounding positions to whole units.
			Assert.True((Local.transform.position - jump).magnitude < 2);	// micro-jumped there (the blob keeps whole units)
			// their disruptor took our lasers for this round; their scan was noticed
			Assert.False(UI.Planning.Laser.gameObject.activeSelf);
			Assert.Equal(Battle_Ship.Weapon.Cannon, Local.NextAttack);
			Assert.Contains(UI.combatLog.ShipMessages, m => m.Text.Contains("deep scanned us"));
			// defence regeneration and repair bots restored part of the shields and hull the lasers took
			Assert.Equal(regenerations, new[] { ship.DReg, ship.Rbots });
			Assert.Contains(UI.combatLog.ShipMessages, m => m.Text.Contains("restored 2% power to our shields"));
			// Repair is 2% of hull plus bonus; for example, a hull of 20 with no bonus gives
			// "0.4".
			Assert.Contains(UI.combatLog.ShipMessages, m => m.Text.Contains("repaired " + ((ship.HullIntegrity + ship.HullBonus) * 0.02f).ToString("0.0")));
			Assert.False(UI.Abilities.disruptor.isEnabled || UI.Abilities.microJump.isEnabled || Local.CanAirstrike);	// recharging, spent
		}
	}

	[Fact]
	public void TheReadOutsShowTheRealValuesOfTwoRounds()
	{
		using (TestGame test = new TestGame())
		using (RawClient rival = Meet(test, Blob(4)))
		{
			BattleUI_Planning planning = UI.Planning;
			BattleUI_InProgress2 progress = UI.battleInProgress;
			string distance = (Local.transform.position - Hostile.transform.position).magnitude.ToString("0") + "m";
			Assert.Equal("Pioneer, 13t Corvette", planning.enemyShipTag.shipHeader.text);
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Grid Small Steps"));	// the ruler's grids: over 1000 m apart
			Assert.Equal("4.0/6", planning.enemyHealthIndicator.healthLabel.text);	// the hull in the rival's blob, of its ship's 5.65
			// 4 / 5.65 = 0.708, which shows as "71%".
			Assert.Equal("71%", planning.enemyHealthIndicator.healthPercentLabel.text);
			// Sized 3 so each array is indexed by round number (1 and 2); index 0 is unused.
			float[] dealt = new float[3], taken = new float[3];
			for (int round = 1; round <= 2; round++)
			{
				float local = Local.HullIntegrity, hostile = Hostile.HullIntegrity;
				test.Do("click Laser", "click Shield", "click Planning/Play", "wait 3");
				// The rival's blob gives back the hull the game computed, so the next round starts
				// from the same value on both sides.
				Play(rival, round, Blob(hostile, Battle_Ship.Weapon.Cannon));
				// the in-progress view: nothing of the round before, the range, then our lasers' damage as the round computed it
				Assert.True(test.WaitFor(() => progress.gameObject.activeInHierarchy, 30));
				Assert.False(progress.localType.gameObject.activeInHierarchy || progress.outcomeType.gameObject.activeInHierarchy);
				Assert.True(test.WaitFor(() => progress.outcomeContainer.activeInHierarchy && progress.localAction.text == "You attack with:", 30));
				Assert.Equal(distance, progress.rangeLabel.text);
				float damage = Hostile.GetComponent<Battle_ShipAnimator>().ShipDamageValue;
				Assert.Equal("Damage: " + damage.ToString("0.0"), progress.outcomeType.text);
				Assert.Equal(hostile - damage, Hostile.HullIntegrity, 3);
				Assert.True(Planning(test));
				// Measured once planning is back, after any changes made after the combat.
				dealt[round] = hostile - Hostile.HullIntegrity;
				taken[round] = local - Local.HullIntegrity;
				Assert.True(dealt[round] > 0 && taken[round] > 0);
				Assert.Equal(Hostile.HullIntegrity.ToString("0.0") + "/6", planning.enemyHealthIndicator.healthLabel.text);
				// The friendly percentage uses 5 plus the hull bonus as its base.
				Assert.Equal((Local.HullIntegrity / (5 + Local.ShipData.HullBonus)).ToString("0%"), planning.friendlyHealthIndicator.healthPercentLabel.text);
			}
			test.Do("click combatLogToggle");
			string log = UI.combatLog.label.text;
			for (int round = 1; round <= 2; round++)
				Assert.Contains("-- Round " + round + " --\n[AAFFAA]Tactical[FFFFFF]: [FF9999]Their Cannon damaged us for " + taken[round].ToString("0.0")
					+ "\n[AAFFAA]Tactical[FFFFFF]: Our Laser damaged enemy for " + dealt[round].ToString("0.0"), log);
		}
	}

	[Fact]
	public void InBotModeTheClickBotPlaysAnAiBattleToItsEndAndLeaves()
	{
		using (TestGame test = new TestGame())
		{
			// A static flag; it is reset in finally so a failure cannot leave later tests in bot
			// mode.
			MenuUI.BotMode = true;
			try
			{
				int played = Player.Local.BattlesPlayed;
				test.Do("click legacyButton", "wait 1", "click aiBar/AI");
				Assert.True(test.WaitFor(() => Battle.Instance != null, 10));
				Assert.True(Battle.Instance.bot.gameObject.activeInHierarchy);
				// no clicks of ours from here: the ClickBot gives the orders its Bot chooses, round after round
				Assert.True(test.WaitFor(() => Battle.Round > 2 || Battle.Instance.CurrentPhase == Battle.Phase.GameEnd, 300));
				Assert.True(test.WaitFor(() => Application.loadedLevelName == "menus", 900));
				Assert.Equal(played + 1, Player.Local.BattlesPlayed);	// the game end was shown
			}
			finally { MenuUI.BotMode = false; }
		}
	}

	[Fact]
	public void TheTutorialGoesFromTheMenusThroughItsPagesAndScriptedRoundBackToTheMenus()
	{
		using (TestGame test = new TestGame())
		{
			// The waits let the tutorial's scripted animations finish before the next page takes
			// clicks.
			test.Do("click startTutorialButton", "wait 1", "click Page1", "click Page2", "click Page3", "click Page4", "wait 16",
				"click Page5/laser", "click Page5", "wait 2", "click Page6/shield", "click Page6", "wait 8", "click MovementArea 0 200", "click Page7");
			Tutorial tutorial = Tutorial.Instance;
			Assert.Equal(Battle_Ship.Weapon.Laser, tutorial.LocalShip.NextAttack);
			Assert.Equal(Battle_Ship.Defence.Shield, tutorial.LocalShip.NextDefence);
			Assert.NotNull(tutorial.LocalShip.MovementTarget);
			test.Do("click Page8/playButton");
			// the first round plays out by itself; the hostile attacks against the chosen defence
			Assert.True(test.WaitFor(() => TestGame.Active("Page9b") != null, 60));
			Assert.Equal(Battle_Ship.Weapon.Laser, tutorial.HostileShip.NextAttack);
			test.Do("click Page9b", "click Page10", "click Page11/playButton");
			Assert.True(test.WaitFor(() => tutorial.HostileShip.HullIntegrity <= 0, 60));
			Assert.True(test.WaitFor(() => Application.loadedLevelName == "menus", 60));
			Assert.True(Tutorial.Instance == null && MenuUI.Instance.Play.gameObject.activeInHierarchy);
		}
	}
}
