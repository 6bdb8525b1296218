/*
 * When running in the editor with no local player, Init fills Player.Local through
 * Utilities.LoadState and sets Battle's static setup to a fixed local ship and an AI opponent
 * whose stats are rolled relative to that ship. Awake calls Init, and later calls do nothing once
 * Player.Local is non-null.
 */
using UnityEngine;

public class Battle_Offline : MonoBehaviour
{
	void Awake()
	{
		Init();
	}
	
	public static void Init()
	{
		if( Application.isEditor && Player.Local == null )
		{
			Player.Local = Utilities.LoadState( "local" );
			
			Battle.GameId = -1;
			
			Battle.ResumedFlag = false;
			
			Battle.LocalShipData					= new Ship();
			Battle.LocalShipData.HullIntegrity		= 20;
			
			Battle.LocalShipData.Laser				= 10;
			Battle.LocalShipData.Cannon				= 10;
			Battle.LocalShipData.Missile			= 10;
			Battle.LocalShipData.Scans				= 3;
			Battle.LocalShipData.Engine				= 10;
			Battle.LocalShipData.Thrusters			= 10;
			
			Battle.HostilePlayerData				= new Player();
			Battle.HostileShipData					= new Ship();
			
			var offsetDistance = -Random.Range( Battle.MinStartingSeparation, Battle.MaxStartingSeparation );
			
			// The negative distance times Cos(PI) = -1 puts the local ship at positive z, between
			// the minimum and maximum separation, with x near zero because Sin(PI) is almost 0;
			// integer Random.Range(70, 80) gives a height of 70 to 79.
			Battle.initialLocalPosition	= new Vector3( Mathf.Sin( Mathf.PI ) * offsetDistance, Random.Range( 70, 80 ), Mathf.Cos( Mathf.PI ) * offsetDistance );
			
			Battle.initialRotation = Random.Range( 0, 360 );
			
			
			var	playerHullIntegrity				= Battle.LocalShipData.HullIntegrity;
			// Ten percent of hull, truncated: hull 20 gives 2, and the reference hull below
			// becomes 20 + (int)(1.5 * 2) = 23.
			var	hullIntegrityWeightPoint		= (int)( playerHullIntegrity * .1f );
			var	weaponSum						= Battle.LocalShipData.Laser + Battle.LocalShipData.Cannon + Battle.LocalShipData.Missile;
			// Shield if it strictly exceeds both others, else Armour if it strictly exceeds both
			// others, else PD.
			var	defensiveCap					= Battle.LocalShipData.Shield > Battle.LocalShipData.Armour && Battle.LocalShipData.Shield > Battle.LocalShipData.PD ? Battle.LocalShipData.Shield : ( Battle.LocalShipData.Armour > Battle.LocalShipData.PD && Battle.LocalShipData.Armour > Battle.LocalShipData.Shield ? Battle.LocalShipData.Armour : Battle.LocalShipData.PD );
			
			Battle.Difficulty						= Battle.AiDifficulty.Hard;
			
			Battle.HostileShipData.HullIndex		= Random.Range( 10, 15 );
			
			playerHullIntegrity						+= (int)( 1.5f * hullIntegrityWeightPoint );
			
			// With weapon sum 30, each hostile weapon is drawn from 9 to 18 and truncated.
			Battle.HostileShipData.Laser			= (int)Random.Range( weaponSum * .30f, weaponSum * .60f );
			Battle.HostileShipData.Cannon			= (int)Random.Range( weaponSum * .30f, weaponSum * .60f );
			Battle.HostileShipData.Missile			= (int)Random.Range( weaponSum * .30f, weaponSum * .60f );
			
			Battle.HostileShipData.Shield			= defensiveCap + (int)Random.Range( defensiveCap * .05f, defensiveCap * .30f );
			Battle.HostileShipData.Armour			= defensiveCap + (int)Random.Range( defensiveCap * .05f, defensiveCap * .30f );
			Battle.HostileShipData.PD				= defensiveCap + (int)Random.Range( defensiveCap * .05f, defensiveCap * .30f );
			
			// The integer range 0..2 always picks exactly one weapon to weaken to 1 plus 10-25% of
			// its roll, e.g. Laser 15 at 0.2 becomes 1 + 3 = 4.
			var weakWeaponIndex = Random.Range( 0, 3 );
			
			if		( weakWeaponIndex == 0 ) Battle.HostileShipData.Laser		= 1 + (int)( Battle.HostileShipData.Laser * Random.Range( .10f, .25f ) );
			else if	( weakWeaponIndex == 1 ) Battle.HostileShipData.Cannon		= 1 + (int)( Battle.HostileShipData.Cannon * Random.Range( .10f, .25f ) );
			else if	( weakWeaponIndex == 2 ) Battle.HostileShipData.Missile		= 1 + (int)( Battle.HostileShipData.Missile * Random.Range( .10f, .25f ) );
			
			Battle.Map								= Random.Range( 0, 8 );
			Battle.HostileShipData.Name				= "HumanHunter";
			// With reference hull 23 and weight point 2, this draws an integer from 19 to 26,
			// because the integer upper bound is exclusive.
			Battle.HostileShipData.HullIntegrity	= Random.Range( playerHullIntegrity - 2 * hullIntegrityWeightPoint, playerHullIntegrity + 2 * hullIntegrityWeightPoint );
			Battle.HostilePlayerData.ShipName		= "HumanHunter";
			Battle.HostilePlayerData.Username		= "Ai-" + Battle.Difficulty.ToString();
		}
	}
}
