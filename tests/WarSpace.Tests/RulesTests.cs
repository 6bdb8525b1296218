// The battle rules the jobs rest on: damage by range, map, obstacles and first strike; a round's hits on the front or
// rear defences and the airstrike; a ship's state through its blob. On the ships of an editor-mode battle (Battle_Offline).
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Weapon = Battle_Ship.Weapon;
using Flags = Battle.DamageFlags;

/// <summary>
/// Every damage figure below is a base of 8 from 10 weapons, times the range, map and first-strike
/// factors.
/// </summary>
public class RulesTests
{
	// The editor-mode battle's ships on a clear map: the local ship at the origin facing +z, the hostile ship at z,
	// both with 10 of each weapon and 3 of each defence front and rear
	static TestGame Arena(float z, int map = 0, bool firstStrike = true)
	{
		TestGame test = new TestGame("rules", true);
		// Obstacles are removed so that only the tests that add one are obstructed.
		foreach (GameObject obstacle in Battle_Arena.Instance.obstacles) obstacle.SetActive(false);
		Battle_Arena.Instance.obstacles.Clear();
		Battle.Map = map;
		Battle.firstStrikeBonus = firstStrike;
		foreach (Battle_Ship ship in new[] { Battle.Instance.LocalShip, Battle.Instance.HostileShip })
		{
			ship.ShipData = new Ship { Laser = 10, Cannon = 10, Missile = 10, HullIntegrity = 50 };
			ship.ShieldStrength = new[] { 3f, 3f };
			ship.ArmourStrength = new[] { 3f, 3f };
			ship.PointDefenseStrength = new[] { 3f, 3f };
			ship.MovementTarget = null;
			ship.transform.rotation = Quaternion.identity;
			ship.transform.position = ship == Battle.Instance.LocalShip ? Vector3.zero : new Vector3(0, 0, z);
		}
		return test;
	}

	/// <summary>
	/// Worked examples: 8 x 1.25 x 1.15 = 11.5 on Void Expanse, and 8 x 0.8 = 6.4 for cannons 1000
	/// m off.
	/// </summary>
	[Theory]
	[InlineData(Weapon.Laser, 500, 0, false, 10f, Flags.RangeBoosted)]	// lasers close in: +25%
	[InlineData(Weapon.Laser, 1150, 0, false, 9f, Flags.RangeBoosted)]	// 400 m past their optimum: +12.5%
	[InlineData(Weapon.Cannon, 1500, 0, false, 10f, Flags.RangeBoosted)]	// at the optimum: +25%
	[InlineData(Weapon.Cannon, 500, 0, false, 6.4f, Flags.RangeReduced)]	// 1000 m off: x 800/1000
	[InlineData(Weapon.Missile, 100, 0, false, 5f, Flags.RangeReduced)]	// far off: / 1.6 at most
	[InlineData(Weapon.Missile, 2250, 3, false, 11f, Flags.RangeBoosted)]	// Nelvana II: missiles +10%
	[InlineData(Weapon.Cannon, 1500, 5, false, 10f, Flags.RangeBoosted)]	// Delta Quadrant: lasers and missiles only
	[InlineData(Weapon.Cannon, 1500, 7, false, 11.5f, Flags.RangeBoosted)]	// Void Expanse: all weapons +15%
	[InlineData(Weapon.Cannon, 1500, 0, true, 11f, Flags.RangeBoosted)]	// the local ship strikes first: +10%
	public void AttackDamageFollowsRangeMapAndFirstStrike(Weapon weapon, int distance, int map, bool localFirst, float damage, Flags flag)
	{
		using (Arena(distance, map, localFirst))
		{
			int flags = 0;
			// Damage is compared to 4 decimal places.
			Assert.Equal(damage, Battle.AttackDamage(weapon, Battle.Instance.LocalShip, Battle.Instance.HostileShip, ref flags), 4);
			Assert.Equal(flag, (Flags)flags);
			// With the bonus flipped, the hostile ship striking first must deal the same damage,
			// so the rule is the same for both sides.
			Battle.firstStrikeBonus = !localFirst;	// the first strike goes to the other side
			Assert.Equal(damage, Battle.AttackDamage(weapon, Battle.Instance.HostileShip, Battle.Instance.LocalShip, ref flags), 4);
		}
	}

	/// <summary>
	/// The laser boost shrinks linearly past its optimum of 750, 12.5% per 400 m. At 1500 that
	/// gives 8 x 1.015625 = 8.125, and half of it, 4.0625, inside a nebula.
	/// </summary>
	[Theory]
	[InlineData(0, 750, Weapon.Cannon, 5f, Flags.Obstructed)]	// an asteroid field between the ships halves cannons
	[InlineData(0, 750, Weapon.Laser, 8.125f, Flags.Full)]	// but not lasers
	[InlineData(2, 1500, Weapon.Laser, 4.0625f, Flags.Obstructed)]	// lasers fired from inside a nebula
	[InlineData(2, 1500, Weapon.Cannon, 10f, Flags.Full)]	// cannons fired from inside it
	public void AnObstacleObstructsItsOwnWeaponOnly(int kind, int z, Weapon weapon, float damage, Flags obstructed)
	{
		using (Arena(1500))
		{
			GameObject obstacle = (GameObject)UnityEngine.Object.Instantiate(Battle_Arena.Instance.obstaclePrefabs[kind]);
			obstacle.SetActive(true);
			// At z 750 the obstacle lies halfway between the ships. At 1500 it sits on the hostile
			// ship, which fires from inside it.
			obstacle.transform.position = new Vector3(0, 0, z);
			Battle_Arena.Instance.obstacles.Add(obstacle);
			int flags = 0;
			Assert.Equal(damage, Battle.AttackDamage(weapon, Battle.Instance.HostileShip, Battle.Instance.LocalShip, ref flags), 4);
			// The other flags are masked out, so only the obstruction is compared.
			Assert.Equal(obstructed, (Flags)flags & Flags.Obstructed);
		}
	}

	[Theory]
	[InlineData(500, Battle_Ship.Defence.Shield, -1, 0, 7f, 0f, 3f)]	// lasers from ahead: the front shields take 3
	[InlineData(-500, Battle_Ship.Defence.Shield, -1, 0, 7f, 3f, 0f)]	// from behind: the rear shields
	[InlineData(500, Battle_Ship.Defence.Armour, -1, 0, 10f, 3f, 3f)]	// armour does not stop lasers
	[InlineData(500, Battle_Ship.Defence.Armour, (int)Weapon.Cannon, 2, 15.625f, 0f, 3f)]	// a cannon airstrike (a quarter of all weapons, +15% here) meets the armour
	public void ARoundHitsTheFrontOrRearDefenceAndTheAirstrikeFollows(int z, Battle_Ship.Defence defence, int airstrike, int map, float hullLoss, float front, float rear)
	{
		using (Arena(z, map))
		{
			Battle_Ship attacker = Battle.Instance.HostileShip, defender = Battle.Instance.LocalShip;
			attacker.NextAttack = Weapon.Laser;
			attacker.PerformsAirstrike = airstrike >= 0;
			// NextAirstrike still needs a weapon value when there is no airstrike, so -1 maps to
			// 0.
			attacker.NextAirstrike = (Weapon)Math.Max(airstrike, 0);
			defender.NextDefence = defence;
			float hull = defender.HullIntegrity;
			Battle.ProcessRound(attacker, defender);
			Assert.Equal(hullLoss, hull - defender.HullIntegrity, 4);
			float[] left = defence == Battle_Ship.Defence.Shield ? defender.ShieldStrength : defender.ArmourStrength;
			Assert.Equal(new[] { front, rear }, left);
			Battle_ShipAnimator shown = defender.GetComponent<Battle_ShipAnimator>();
			// The animator's shown values must add up to the real hull loss.
			Assert.Equal(hullLoss, shown.ShipDamageValue + (airstrike >= 0 ? shown.AirstrikeDamageValue : 0), 4);
		}
	}

	[Fact]
	public void RepairBotsMendAHullThatLacksLessThanOneRepair()
	{
		using (Arena(1000))
		{
			Battle_Ship ship = Battle.Instance.LocalShip;
			ship.ShipData.Rbots = 1;
			ship.ShipData.RbotsPc = 2;	// a repair restores 2% of the full hull, about 1
			ship.HealthRegen = true;
			float full = ship.ShipData.HullIntegrity + ship.ShipData.HullBonus;
			ship.HullIntegrity = full - 0.5f;
			// The repair runs as planning is enabled, so planning is turned off and on to trigger
			// it.
			BattleUI.Instance.Planning.gameObject.SetActive(false);
			BattleUI.Instance.Planning.gameObject.SetActive(true);	// the next round's planning
			// A repair of about 1 against a shortfall of 0.5 stops at the full hull, not above it.
			Assert.Equal(full, ship.HullIntegrity);
			// The repair bot is used up.
			Assert.Equal(0, ship.ShipData.Rbots);
		}
	}

	[Theory]
	[InlineData(true, true, 54)]
	[InlineData(false, false, 52)]
	public void AShipsStateSurvivesItsBlobWithOrWithoutTheOptionalBytes(bool airstrike, bool disrupt, int length)
	{
		using (Arena(1000))
		{
			Battle_Ship ship = Battle.Instance.LocalShip;
			ship.transform.position = new Vector3(120, 75, -640);
			ship.transform.rotation = Quaternion.Euler(0, 90, 0);
			ship.MovementTarget = new Vector3(300, 75, -200);
			ship.NextAttack = Weapon.Missile;
			ship.NextDefence = Battle_Ship.Defence.PointDefense;
			ship.ShieldStrength = new[] { 1f, 2f };
			ship.PointDefenseStrength = new[] { 3f, 4f };
			ship.ArmourStrength = new[] { 5f, 6f };
			ship.HullIntegrity = 12.5f;
			ship.Withdrawing = ship.CanAirstrike = ship.PerformsScan = ship.PerformsMicroJump = ship.DefenseRegen = true;
			ship.HealthRegen = false;
			ship.PerformsAirstrike = airstrike;
			ship.NextAirstrike = airstrike ? Weapon.Cannon : Weapon.Laser;
			ship.PerformsDisrupt = disrupt;
			ship.NextDisrupt = disrupt ? Weapon.Missile : Weapon.Laser;
			byte[] blob = ship.Serialize();
			Assert.Equal(length, blob.Length);
			// The state is loaded onto the hostile ship, and the fields are then read back from
			// it.
			Battle_Ship copy = Battle.Instance.HostileShip;
			Battle_Ship.StateData got = Battle_Ship.Deserialize(blob, copy);
			Func<Battle_Ship.StateData, object[]> fields = s => new object[] { s.Position.x, s.Position.y, s.Position.z, s.Rotation,
				s.MovementTarget.x, s.MovementTarget.z, s.NextAttack, s.NextDefence, s.HullIntegrity, s.Withdrawing, s.CanAirstrike, s.PerformsAirstrike,
				s.NextAirstrike, s.PerformsScan, s.PerformsDisrupt, s.NextDisrupt, s.PerformsMicroJump, s.DefenseRegenOn, s.HealthRegenOn }
				.Concat(s.ShieldStrength.Cast<object>()).Concat(s.PointDefenseStrength.Cast<object>()).Concat(s.ArmourStrength.Cast<object>()).ToArray();
			Assert.Equal(fields(ship.State), fields(got));
			Assert.Equal(fields(got).Skip(4), fields(copy.State).Skip(4));	// set on the ship (its heading goes through a rotation)
			// an older client's blob ends after the scan: no disruptor, micro-jump or regeneration
			Battle_Ship.StateData old = Battle_Ship.Deserialize(blob.Take(blob.Length - (disrupt ? 5 : 4)).ToArray(), null);
			Assert.True(old.PerformsScan && !old.PerformsDisrupt && !old.PerformsMicroJump && !old.DefenseRegenOn);
		}
	}
}
