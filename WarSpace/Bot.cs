using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Chooses weapon, defence and movement for a bot-controlled ship each round, with behaviour set by
/// BotSkill.
/// </summary>
public class Bot : MonoBehaviour 
{
	
	/// <summary>
	/// Skill of the bot
	/// </summary>
	public enum Skill 
	{
		Easy, Medium, Hard
	}
	
	/// <summary>
	/// The skill.
	/// </summary>
	public Skill BotSkill;

	// The next weapon the bot expects the opponent to use
	private Battle_Ship.Weapon weaponGuess;

	/// <summary>
	/// The weapon the bot thinks will do the most damage. Plays against the weaponGuess
	/// </summary>
	public Battle_Ship.Weapon WeaponUse = Battle_Ship.Weapon.Laser;
	
	/// <summary>
	/// The defense choice of the bot.
	/// </summary>
	public Battle_Ship.Defence DefenseUse = Battle_Ship.Defence.Shield;
	
	/// <summary>
	/// The position the bot selects to move to
	/// </summary>
	public Vector3 MovementTarget;

	// Return the ordered weapons of a ship. Fewest attacks first.
	private List<Battle_Ship.Weapon> OrderedWeaponsFor (Ship shipData) {
		List<Battle_Ship.Weapon> weaponOrder = new List<Battle_Ship.Weapon>();
		
		Dictionary<Battle_Ship.Weapon, int> preSortedWeps = new Dictionary<Battle_Ship.Weapon, int>();
		preSortedWeps.Add( Battle_Ship.Weapon.Laser, shipData.Laser);
		preSortedWeps.Add( Battle_Ship.Weapon.Cannon, shipData.Cannon);
		preSortedWeps.Add( Battle_Ship.Weapon.Missile, shipData.Missile);
		// Sorted ascending by count, so index 0 is the weapon with the fewest attacks and index 2
		// the most.
		var sortedWeps = preSortedWeps.OrderBy(x => x.Value).ToList();
		
		foreach( var wep in sortedWeps)
		{
			weaponOrder.Add( wep.Key );
		}
		
		return weaponOrder;
	}
	
	// Return the ordered defenses of a ship. Weakest first
	private List<Battle_Ship.Defence> OrderedDefensesFor (Ship shipData) {
		List<Battle_Ship.Defence> defenceOrder = new List<Battle_Ship.Defence>();
		
		Dictionary<Battle_Ship.Defence, int> preSortedDefense = new Dictionary<Battle_Ship.Defence, int>();
		preSortedDefense.Add( Battle_Ship.Defence.Shield, shipData.Shield);
		preSortedDefense.Add( Battle_Ship.Defence.Armour, shipData.Armour);
		preSortedDefense.Add( Battle_Ship.Defence.PointDefense, shipData.PD);
		// Ascending by value, so index 0 is the weakest defence.
		var sortedDefense = preSortedDefense.OrderBy(x => x.Value).ToList();
		
		foreach( var def in sortedDefense)
		{
			defenceOrder.Add( def.Key );
		}
		
		return defenceOrder;
	}
	
	private void Start()
	{
		// The seed is the current second, so only 60 distinct seeds (0 to 59) are possible.
		UnityEngine.Random.seed = DateTime.Now.Second;
	}
	
	// This function governs everything the bot needs to make a decision about in combat
	public void SetForNewRound(Battle_Ship controlled, Battle_Ship opponent) {
		
		// select weapons
		WeaponUse = WeaponChoice( controlled, opponent);
		// The guess reuses WeaponChoice with the roles swapped, so the bot's skill and randomness
		// also shape its prediction of the opponent.
		weaponGuess = WeaponChoice( opponent, controlled);

		// select defense
		DefenseUse = DefenseChoice( opponent, controlled);
		
		// setting values to bot's controlled battleship
		bool microjump = false;
		MovementTarget = GetMovementTarget( controlled, opponent, ref microjump);
		// The flag from GetMovementTarget is written onto the controlled ship, not kept on the
		// bot.
		controlled.PerformsMicroJump = microjump;
	}
	
	/// <summary>
	/// Weapons the choice.
	/// </summary>
	/// <returns>
	/// The choice.
	/// </returns>
	/// <param name='attacker'>
	/// Player attacker.
	/// </param>
	/// <param name='defender'>
	/// Player defender.
	/// </param>
	public Battle_Ship.Weapon WeaponChoice( Battle_Ship attacker, Battle_Ship defender) {
		
		int damageTracker = 0;
		
		// selection for easy bot
		if (BotSkill == Skill.Easy) {
			// The integer Range excludes its upper bound, so this picks index 0, 1 or 2 with equal
			// chance.
			return OrderedWeaponsFor(attacker.ShipData)[UnityEngine.Random.Range( 0, 3)];
		}
		
		// selection for medium bot
		else if (BotSkill == Skill.Medium) {
			// Range(1,3) gives 1 or 2, so the weapon with the fewest attacks is never picked.
			return OrderedWeaponsFor(attacker.ShipData)[UnityEngine.Random.Range( 1, 3)];
		}
		
		// selection for hard bot
		else {
			
			// calulate damage for every attack
			float lazorDam = Battle.AttackDamage(Battle_Ship.Weapon.Laser, attacker, defender, ref damageTracker);
			float cannonDam = Battle.AttackDamage(Battle_Ship.Weapon.Cannon, attacker, defender, ref damageTracker);
			float missileDam = Battle.AttackDamage(Battle_Ship.Weapon.Missile, attacker, defender, ref damageTracker);
			// Each estimate is scaled by a random factor between 0.6 and 1.4, so the hard bot does
			// not always pick the same weapon.
			lazorDam *= UnityEngine.Random.Range( 0.6f, 1.4f);
			cannonDam *= UnityEngine.Random.Range( 0.6f, 1.4f);
			missileDam *= UnityEngine.Random.Range( 0.6f, 1.4f);
			
			// pick the attack with the most damage
			if( lazorDam > cannonDam + missileDam)
				return Battle_Ship.Weapon.Laser;
			else if( cannonDam > lazorDam + missileDam)
				return Battle_Ship.Weapon.Cannon;
			else if( missileDam > lazorDam + cannonDam) 
				return Battle_Ship.Weapon.Missile;
			else  {
				// Comparisons are strict, so when the top values are equal the choice falls
				// through to Missile.
				if( lazorDam > cannonDam && lazorDam > missileDam)
					return Battle_Ship.Weapon.Laser; 
				else if( cannonDam > lazorDam && cannonDam > missileDam)
					return Battle_Ship.Weapon.Cannon;
				else return Battle_Ship.Weapon.Missile;
			}
		}
	}
	
	public Battle_Ship.Defence DefenseChoice( Battle_Ship attacker, Battle_Ship defender) {
		
		// for first round vs player, we randomize choices
		if (Battle.Round == 1 && !attacker.PerformsScan)
			return (Battle_Ship.Defence)(DateTime.Now.Second % 3);
		
		// selection for easy bot
		else if( BotSkill == Skill.Easy) {
			return OrderedDefensesFor(defender.ShipData)[UnityEngine.Random.Range(0,3)];
		}
		
		// selection for medium bot
		else if( BotSkill == Skill.Medium) {
			
			// get  the first or second best attack
			List<Battle_Ship.Weapon> orderOfAttackers = OrderedWeaponsFor(attacker.ShipData);
			// Range(1,3) gives index 1 or 2, never index 0.
			Battle_Ship.Weapon attackGuess = orderOfAttackers[UnityEngine.Random.Range(1,3)]; // skip the weakest attack
			// correspond defenses with choices
			if( attackGuess == Battle_Ship.Weapon.Laser)
				return Battle_Ship.Defence.Shield;
			else if( attackGuess == Battle_Ship.Weapon.Cannon)
				return Battle_Ship.Defence.Armour;
			else return Battle_Ship.Defence.PointDefense;
		}
		
		// selection for hard bot
		else {
			
			// a small disposition exists to following the player's attack
			Battle_Ship.Weapon attackGuess = WeaponChoice( attacker, defender) ;
			int disposition = 4; // out of 20
			if( defender.PerformsScan)
				disposition = 7;
			// Range(0,20) gives 0 to 19, so this follows NextAttack 4 times in 20 (20%), or 7 in
			// 20 (35%) when the defender scans.
			if( UnityEngine.Random.Range(0,20) < disposition)
				attackGuess = attacker.NextAttack ;
			
			// correspond defenses with attack predictions
			if( attackGuess == Battle_Ship.Weapon.Laser)
				return Battle_Ship.Defence.Shield;
			else if( attackGuess == Battle_Ship.Weapon.Cannon)
				return Battle_Ship.Defence.Armour;
			else
				return Battle_Ship.Defence.PointDefense;
		}
	}
	
	Vector3 GetRandomMoveablePosition(Battle_Ship mover, bool microJump)
	{
		// Up to 8 random tries. If none is valid, the ship stays where it is.
		for(int attempts = 0; attempts < 8; attempts++)
		{
			Vector3 forwardPosition = mover.transform.forward;
			float range = microJump ? 2000 : Utilities.EffectiveMovementRadius(mover.ShipData);
			float rotation = microJump ? 360 : Utilities.EffectiveRotation(mover.ShipData);
			// A microjump travels between the effective movement radius and 2000; a regular move
			// travels between 100 and the radius.
			forwardPosition *= UnityEngine.Random.Range( microJump ? Utilities.EffectiveMovementRadius(mover.ShipData) : 100, range); 
	
			// Only 65% of the drawn angle is used. A microjump can therefore turn up to 234
			// degrees either way.
			rotation = UnityEngine.Random.Range( 0, rotation) * 0.65f;
			if(UnityEngine.Random.Range(0,10) < 5)
				rotation = -rotation;
			
			forwardPosition = Quaternion.Euler(new Vector3(0, rotation, 0)) * forwardPosition;
			forwardPosition += mover.transform.position;
			
			if( Utilities.IsMovementValid(mover, forwardPosition, microJump)) 
				return forwardPosition;
		}
		
		return mover.transform.position;
	}

	public Vector3 GetMovementTarget( Battle_Ship mover, Battle_Ship target, ref bool microjump)
	{
		// Only forces false for light ships; otherwise the caller's value is kept.
		if(mover.ShipData.Weight < Config.MicroJumpWeight)
			microjump = false;
		
		if( BotSkill == Skill.Easy) 
		{	
			return GetRandomMoveablePosition(mover, false);
		}
		else 
		{	
			// position weapon choices
			Battle_Ship.Weapon attackChoice =  WeaponUse;
			Battle_Ship.Weapon guessChoice =  weaponGuess;
			
			// position coords
			Vector3 bestMove = (mover.MovementTarget != null) ? (Vector3)mover.MovementTarget : mover.transform.position;			
			// GetLocationScore reads MovementTarget.Value, so a value must be set before the first
			// score.
			mover.MovementTarget = bestMove;
			
			Vector3 microjumpBestMove = bestMove;
			Vector3 regularBestMove = bestMove;
			
			// scores for positions
			float microjumpBestMoveScore = GetLocationScore( mover, target, attackChoice, guessChoice);
			// Lowered by 1 so that a random regular move scoring close to the current spot can
			// still replace it.
			float regularBestMoveScore = GetLocationScore( mover, target, attackChoice, guessChoice) - 1;
							
			// calcs for 15 attempts at a random position
			for( int i = 0; i < 15; i++)
			{
				// for regular movement
				Vector3 position = GetRandomMoveablePosition(mover, false);
				// Candidates are scored by writing them into MovementTarget. After the loop it
				// holds the last microjump candidate.
				mover.MovementTarget = position;
				float scoreRegular = GetLocationScore( mover, target, attackChoice, guessChoice);
				if( scoreRegular > regularBestMoveScore) {
					regularBestMoveScore = scoreRegular;
					regularBestMove = position;
				} 
				
				// for microjump movement
				position = GetRandomMoveablePosition(mover, true);
				mover.MovementTarget = position;
				float scoreMicrojump = GetLocationScore(mover, target, attackChoice, guessChoice);
				if( scoreMicrojump > microjumpBestMoveScore)
				{
					microjumpBestMoveScore = scoreMicrojump;
					microjumpBestMove = position;
				}
			}
			// selection
			float diff = microjumpBestMoveScore - regularBestMoveScore;
			
			if(mover.ShipData.Weight >= Config.MicroJumpWeight && !mover.PerformsMicroJump && BattleUI.Instance.Abilities.microJump.isEnabled) {
				// For example, a microjump score of 100 against a regular score of 60 gives a diff
				// of 40, which beats 35, so the ship jumps.
				if (diff > Mathf.Abs(microjumpBestMoveScore) * 0.35f && Battle.Round < 4 && mover.HullIntegrity / mover.ShipData.HullIntegrity > 0.25f)
				{
					microjump = true;
					return microjumpBestMove;
				}
				else
				{			
					microjump = false;
					return regularBestMove;
				}
			}
			else 
			  {
				microjump = false;
				return regularBestMove;
			 }
		}
	}
	
	// return a score for a position for a ship
	private float GetLocationScore( Battle_Ship mover, Battle_Ship target, Battle_Ship.Weapon weaponChoice, Battle_Ship.Weapon enemyWeaponChoice) {
		
		int damageTracker = 0;
		// Own damage is weighted 1.25 against the incoming damage.
		float potentialEffectiveDamage  = Battle.AttackDamage(weaponChoice, mover, target, ref damageTracker) * 1.25f;
		float potentialEffectiveDefence = Battle.AttackDamage(enemyWeaponChoice, target, mover, ref damageTracker);
		
		Vector3 diff = target.transform.position - mover.MovementTarget.Value;
		
		// Find the angle between destination vector and bot forward vector, in degrees
		float posAngle = Vector3.Angle( mover.transform.forward, diff.normalized);
		// Get cross product to determine if an angle of > 180* is needed
		Vector3 cross = Vector3.Cross( Vector3.up, mover.transform.forward);
		if(Vector3.Dot(cross, diff.normalized) < 0)
			posAngle = 360 - posAngle;
		
		// The side the bot is on
		int botFace = 0;
		// Target directions from 90 to 270 degrees use strength slot 1; all other directions use
		// slot 0.
		if( posAngle >= 90 && posAngle <= 270)
			botFace = 1;
		
		// modification to reflect opponents use
		if( enemyWeaponChoice == Battle_Ship.Weapon.Laser) {
			// Own damage is halved when the facing layer is below half of base plus bonus, and
			// doubled otherwise.
			if ( mover.ShieldStrength[botFace] / (mover.ShipData.Shield + mover.ShipData.ShieldBonus) < 0.5f)
				potentialEffectiveDamage *= 0.5f;
			else 
				potentialEffectiveDamage *= 2f;
		}
		else if( enemyWeaponChoice == Battle_Ship.Weapon.Cannon) {
			if ( mover.ArmourStrength[botFace] / (mover.ShipData.Armour + mover.ShipData.ArmourBonus) < 0.5f)
				potentialEffectiveDamage *= 0.5f;
			else 
				potentialEffectiveDamage *= 2f;
		}
		else if( enemyWeaponChoice == Battle_Ship.Weapon.Missile) {
			if ( mover.PointDefenseStrength[botFace] / (mover.ShipData.PD + mover.ShipData.PointDefenseBonus) < 0.5f)
				potentialEffectiveDamage *= 0.5f;
			else 
				potentialEffectiveDamage *= 2f;
		}
		
		// Higher scores are better; the incoming damage is subtracted from the weighted outgoing
		// damage.
		potentialEffectiveDamage -= potentialEffectiveDefence;
		return potentialEffectiveDamage;
	}
}
