/*
 * Drives the game with no human input, in two modes picked when the component is enabled. Outside
 * a battle, BotClick keeps clicking a random on-screen collider hit on botMask. Inside a battle,
 * the Bot's skill is set from the local ship's weight and the component listens for phase changes.
 * On each planning round it rolls ability flags and runs Play, which asks Bot for movement, weapon
 * and defence, clicks the matching planning buttons and submits. Update withdraws from any battle
 * running five minutes past gameStart, and the game-end phase returns to the menus.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ClickBot : MonoBehaviour
{
	
	/// <summary>
	/// Only colliders on these layers can receive the simulated click.
	/// </summary>
	public LayerMask botMask;
	/// <summary>
	/// Objects BotClick skips even when picked.
	/// </summary>
	public List<GameObject> ExclusionList;

	/// <summary>
	/// These flags are rolled each planning round in OnPhaseChanged and read by Play.
	/// </summary>
	public bool willAirstrike;
	public bool willScan;
	public bool willDisrupt;

	public Battle_Arena arena;

	/// <summary>
	/// Reset on enable and on each planning round; Update withdraws once five minutes pass after
	/// it.
	/// </summary>
	public DateTime gameStart;

	public Bot battleBot;
	
	/// <summary>
	/// Set when Play arms the disruptor, then read and cleared by the next round's Play to adjust
	/// that round's defence.
	/// </summary>
	private bool performsDisrupt;
	
	private IEnumerator BotClick()
	{
		// The integer Range below gives 10 to 29, so the first click comes 30 to 49 seconds after
		// start.
		yield return new WaitForSeconds(20.0f);
		yield return new WaitForSeconds(UnityEngine.Random.Range(10,30));
		
		while(gameObject.activeInHierarchy)
		{
			yield return new WaitForSeconds(1.5f);
			
			bool extraPause = false;
			// Holds off while the matchmaking wait panel is visible, then pauses one more second.
			while(MenuUI.Instance.Play.MatchmakingWait.gameObject.activeInHierarchy)
			{
				yield return new WaitForSeconds(0.5f);
				extraPause = true;
			}
			
			if(extraPause) yield return new WaitForSeconds(1.0f);
			
			// Picks are random with replacement, so within one pass some colliders may be tried
			// twice and others never; an empty array skips the pass.
			int attempts = 0;
			var allColliders = GameObject.FindObjectsOfType<Collider>();
			while(attempts < allColliders.Length  && allColliders.Length > 0)
			{
				attempts++;
				// pick a collider
				var randomCollider = allColliders[UnityEngine.Random.Range(0, allColliders.Length)];
			
				if(!randomCollider.gameObject.activeInHierarchy || ExclusionList.Contains(randomCollider.gameObject)) continue;
			
				// Colliders on a layer with no NGUI camera can't be clicked and are skipped.
				Camera cameraForCollider = NGUITools.FindCameraForLayer(randomCollider.gameObject.layer);
				if(cameraForCollider == null) continue;
			
				// The picked collider's position is projected to the screen, and a ray is cast
				// straight along +z from z = -1000, so the hit is whichever botMask collider lies
				// at that screen point.
				Vector3 worldToViewport = cameraForCollider.WorldToViewportPoint(randomCollider.transform.position);
				Vector3 viewportToScreen = cameraForCollider.ViewportToScreenPoint(worldToViewport);
			
				Ray r = cameraForCollider.ScreenPointToRay(viewportToScreen);
				r.origin = new Vector3(r.origin.x, r.origin.y, -1000);
				r.direction = new Vector3(0,0,1);
				RaycastHit hitInfo;
				if(Physics.Raycast(r, out hitInfo, 100000, botMask))
				{
					// NGUI handles OnClick, so this acts like a user click; the break limits each
					// pass to one click.
					hitInfo.collider.gameObject.SendMessage("OnClick");
					break;
				}
			}
		}
	}
	
	private void OnEnable()
	{
		if(Battle.Instance != null)
		{
			Battle.Instance.PhaseChanged += OnPhaseChanged;
			gameStart = DateTime.Now;

			// For example, weight 35 gives Medium, and 40 or more gives Hard.
			if(Battle.Instance.LocalShip.ShipData.Weight < 30) battleBot.BotSkill = Bot.Skill.Easy;
			else if(Battle.Instance.LocalShip.ShipData.Weight < 40) battleBot.BotSkill = Bot.Skill.Medium;
			else battleBot.BotSkill = Bot.Skill.Hard;
		}
		else
		{
			// Started by name so OnDisable can stop it by the same string.
			StartCoroutine("BotClick");
		}
		// Keeps coroutines and timers running while the window lacks focus.
		Application.runInBackground = true;
	}

    private void OnPhaseChanged(int pass)
    {
		// Acts only on the second pass of the planning phase, once rounds have started.
		if(Battle.Instance.CurrentPhase == Battle.Phase.Planning && pass == 2 && Battle.Round > 0)
		{
			// strategy
			willAirstrike = UnityEngine.Random.Range( 0,40) < 2 && !(Battle.Instance.LocalShip.ShipData.Weight < Config.AirstrikeWeight);
			// Range(0,40) yields 0 to 39, so airstrike, disruptor and scan are rolled separately
			// at 5%, 20% and 7.5%, each cancelled if the ship is lighter than its Config weight.
			willDisrupt = UnityEngine.Random.Range(0,40) < 8 && !(Battle.Instance.LocalShip.ShipData.Weight < Config.DisruptorWeight);
			willScan = UnityEngine.Random.Range(0,40) < 3 && !(Battle.Instance.LocalShip.ShipData.Weight < Config.DeepScanWeight);
			
			StartCoroutine("Play");
			// The five-minute limit in Update restarts with each round.
			gameStart = DateTime.Now;
		}
		else if(Battle.Instance.CurrentPhase == Battle.Phase.GameEnd && pass == 2)
		{
			StartCoroutine("Quit");
		}
    }

	// check if game is going for too long
	private void Update()
	{
		if(Battle.Instance != null)
		{
			// Resetting gameStart stops ForceWithdraw from firing again on every later frame.
			if(((DateTime.Now - gameStart).TotalMinutes > 5))
			{
				BattleUI.Instance.ForceWithdraw();
				gameStart = DateTime.Now;
			}
		}
	}
	
	// loop to make the Bot play
	private IEnumerator Play()
	{
		// wait for the arrival screens to close
		yield return new WaitForSeconds(4f + UnityEngine.Random.Range(2,8));
		
		// Polls each second until both arrival panels are hidden.
		while(BattleUI.Instance.Arrival.gameObject.activeInHierarchy || BattleUI.Instance.Arrival2.gameObject.activeInHierarchy)
		{
			yield return new WaitForSeconds(1);
		}

		// recalculate random seed
		UnityEngine.Random.seed = DateTime.Now.Second * DateTime.Now.Hour;
	
		// movement position
		battleBot.SetForNewRound(Battle.Instance.LocalShip, Battle.Instance.HostileShip);
		// SetForNewRound has already set PerformsMicroJump on the ship, so only the target is
		// copied here.
		Battle.Instance.LocalShip.MovementTarget = battleBot.MovementTarget;
		
		// abilities
		if(Battle.Instance.LocalShip.PerformsAirstrike)
		{
			// An airstrike flagged last round is cleared and the ability marked spent, so
			// CanAirstrike blocks any second one.
			Battle.Instance.LocalShip.PerformsAirstrike = false;
			Battle.Instance.LocalShip.CanAirstrike = false;
		}
		// scan/airstrike
		if(willAirstrike && Battle.Instance.LocalShip.CanAirstrike && Battle.Round < 2)
		{
			int rand = UnityEngine.Random.Range(0,3);
			if(rand == 0)
				Battle.Instance.LocalShip.NextAirstrike = Battle_Ship.Weapon.Laser;
			else if(rand == 1)
				Battle.Instance.LocalShip.NextAirstrike = Battle_Ship.Weapon.Cannon;
			else
				Battle.Instance.LocalShip.NextAirstrike = Battle_Ship.Weapon.Missile;
			
			Battle.Instance.LocalShip.PerformsAirstrike = true;
		}
		// Play runs only when Round is above 0, so a scan can be set only in round 1.
		if(willScan && Battle.Round < 2)
		{
			Battle.Instance.LocalShip.PerformsScan = true;
		}
		
		// weapon
		Battle_Ship.Weapon weaponToUse = battleBot.WeaponUse;
		
		// Attack
		if(weaponToUse == Battle_Ship.Weapon.Laser 
			&& BattleUI.Instance.Planning.Laser.enabled) 
		{
			BattleUI.Instance.Planning.Laser.gameObject.SendMessage("OnClick");
			Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Laser;
			if(Battle.Instance.HostileShip.PerformsDisrupt 
				&& Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Laser) {
				// Range(1,3) yields 1 or 2, cast straight to a weapon value.
				Battle.Instance.LocalShip.NextAttack = (Battle_Ship.Weapon)UnityEngine.Random.Range(1,3);
			}
		} 
		else if(weaponToUse == Battle_Ship.Weapon.Cannon  
			&& BattleUI.Instance.Planning.Cannon.enabled
			&& Battle.Instance.HostileShip.NextDisrupt != Battle_Ship.Weapon.Cannon) 
		{
			BattleUI.Instance.Planning.Cannon.gameObject.SendMessage("OnClick");
			Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Cannon;
			if(Battle.Instance.HostileShip.PerformsDisrupt 
				&& Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Cannon) {
				while(Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Cannon) {
					Battle.Instance.LocalShip.NextAttack = (Battle_Ship.Weapon)UnityEngine.Random.Range(0,3);
				}
			}
		} 
		else 
		{
			// This branch also catches a disabled laser or a disrupted cannon; with missile
			// disabled or disrupted, NextAttack keeps its earlier value.
			if(BattleUI.Instance.Planning.Missile.enabled && Battle.Instance.HostileShip.NextDisrupt != Battle_Ship.Weapon.Missile) {
				BattleUI.Instance.Planning.Missile.gameObject.SendMessage("OnClick");
				Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Missile;
			}
			if(Battle.Instance.HostileShip.PerformsDisrupt 
				&& Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Missile) {
				// Range(0,2) yields 0 or 1, cast to a weapon value.
				Battle.Instance.LocalShip.NextAttack = (Battle_Ship.Weapon)UnityEngine.Random.Range(0,2);
			}
		}

		yield return new WaitForSeconds(1f);
		
		// DefenseUse comes from Bot.DefenseChoice in SetForNewRound.
		Battle_Ship.Defence defenseToUse = battleBot.DefenseUse;
		// If the bot is using a disruptor, counters to defense choice exist
		if(performsDisrupt)
		{
			// If the bot disrupted a weapon last round and the chosen defence matches it, the
			// choice moves on: Shield to Armour, Armour to PointDefense, PointDefense to Shield.
			if(Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Laser 
				&& defenseToUse == Battle_Ship.Defence.Shield) {
				defenseToUse = Battle_Ship.Defence.Armour;
			}
			else if(Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Cannon 
				&& defenseToUse == Battle_Ship.Defence.Armour) {
				defenseToUse = Battle_Ship.Defence.PointDefense;
			}
			else if(Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Missile 
				&& defenseToUse == Battle_Ship.Defence.PointDefense) {
				defenseToUse = Battle_Ship.Defence.Shield;
			}
			// Cleared here so the swap lasts one round and the disruptor can be armed again below.
			performsDisrupt = false;
			Battle.Instance.LocalShip.PerformsDisrupt = false;
		}
		
		// Defend
		if( defenseToUse == Battle_Ship.Defence.Shield)
		{
			BattleUI.Instance.Planning.Shield.gameObject.SendMessage("OnClick");
			Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Shield;
		}
		else if( defenseToUse == Battle_Ship.Defence.Armour)
		{
			BattleUI.Instance.Planning.Armor.gameObject.SendMessage("OnClick");
			Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Armour;
		}
		else
		{
			BattleUI.Instance.Planning.PointDefence.gameObject.SendMessage("OnClick");
			Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.PointDefense;
		}
		
		// disruptor - must be between round 2 and 4
		if(willDisrupt 
			&& Battle.Round > 1 
			&& !Battle.Instance.LocalShip.PerformsDisrupt 
			&& BattleUI.Instance.Abilities.disruptor.isEnabled
			&& Battle.Instance.LocalShip.ShipData.Weight >= Config.DisruptorWeight
			&& Battle.Round < 5 
			&& Battle.Instance.LocalShip.HullIntegrity / Battle.Instance.LocalShip.ShipData.HullIntegrity > 0.15f)
		{
			// Disrupts the weapon Bot predicts for the hostile ship, only in rounds 2 to 4 and
			// with hull above 15%, e.g. 30 of 100.
			Battle.Instance.LocalShip.NextDisrupt = battleBot.WeaponChoice(Battle.Instance.HostileShip, Battle.Instance.LocalShip);
			Battle.Instance.LocalShip.PerformsDisrupt = true;
			// Remembered so next round's Play can adjust the defence.
			performsDisrupt = true;
		}

		yield return new WaitForSeconds(2f);
		// Submits the plan after a two-second pause.
		BattleUI.Instance.Planning.OnPlayClick(null);
	}
	
	
	private IEnumerator Quit()
	{
		yield return new WaitForSeconds(15.0f);
		// Returns to the menus scene 15 seconds after game end.
		Application.LoadLevel("menus");
	}

	private void OnDisable()
	{
		// Stops the menu loop by the name it was started with, and unsubscribes only when a battle
		// exists, as OnEnable subscribed.
		StopCoroutine("BotClick");
		if(Battle.Instance != null)
			Battle.Instance.PhaseChanged -= OnPhaseChanged;
	}
	
}
