/*
 * Holds a battle ship's live combat state (two-slot defence values, hull, queued actions, movement
 * target) and converts it to and from the StateData struct and a compact binary form. Assigning
 * ShipData resets the live values from the ship's base stats plus bonuses and derives which
 * weight-gated abilities apply. The ship listens to Battle's phase changes to clear its round
 * readiness and movement target. It raises HitByWeapon when another ship's projectile enters its
 * trigger, and it plays a timed death sequence of minor explosions that ends in a major explosion
 * and a mesh break-up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Battle_Ship : MonoBehaviour
{
	public List<Battle_DefenceThird>	DefenseThirds			= null;
	
	public Weapon						NextAttack;
	public Defence						NextDefence;
	
	/// <summary>
	/// Each defence keeps two values, indexed 0 and 1; ShipData sets both to the same full value,
	/// and DefensePercent divides either one by that full value.
	/// </summary>
	public float[]						ShieldStrength			= new float[2];
	public float[]						ArmourStrength			= new float[2];
	public float[]						PointDefenseStrength	= new float[2];
	public float						HullIntegrity;
	/// <summary>
	/// Null means no pending move; State and Serialize write the current position in its place.
	/// </summary>
	public Vector3?						MovementTarget;
	
	public bool							CanAirstrike;
	public bool							PerformsAirstrike;
	public Weapon						NextAirstrike;

	public bool							PerformsDisrupt;
	public Weapon						NextDisrupt;

	public bool							PerformsMicroJump;
	public bool							PerformsScan;
	public bool							DefenseRegen;
	public bool							HealthRegen;

	public Battle_DefenseSphere			DefenseSphere			= null;
	public Battle_Microjump				MicroJump				= null;
	public bool							Withdrawing				= false;
	
	public Player						PlayerData				= null;
	
	public Battle_HyperspaceJump		hyperspaceJump;
	
	public GameObject					shipFire;
	
	public ParticleSystem[]				MainEngines;
	public ParticleSystem 				ThrusterFrontLeft;
	public ParticleSystem 				ThrusterFrontRight;
	public ParticleSystem 				ThrusterRearLeft;
	public ParticleSystem 				ThrusterRearRight;
	
	private Ship 						shipData				= null;
	
	public enum Weapon
	{
		Laser,
		Cannon,
		Missile,
		Disruptor
	}
	
	public enum Defence
	{
		Shield,
		Armour,
		PointDefense
	}
	
	/// <summary>
	/// Value copy of the ship's mutable battle fields, produced by State and Deserialize and
	/// applied by SetState.
	/// </summary>
	public struct StateData
	{
		public Vector3	Position;
		public int		Rotation;
		
		public Weapon	NextAttack;
		public Defence	NextDefence;
		
		public float[]	ShieldStrength;
		public float[]	ArmourStrength;
		public float[]	PointDefenseStrength;
		public float	HullIntegrity;
		
		public Vector3	MovementTarget;
		
		public bool		Withdrawing;
		
		public bool		CanAirstrike;
		public bool		PerformsAirstrike;
		public Weapon	NextAirstrike;
		
		public bool		PerformsScan;
		
		public bool		PerformsDisrupt;
		public Weapon	NextDisrupt;
		public bool		PerformsMicroJump;
		
		public bool		DefenseRegenOn;
		public bool		HealthRegenOn;
	}
	
	public StateData State
	{
		get
		{
			var state						= new StateData();
			
			// Fresh arrays keep the snapshot independent of the ship's own arrays, which would
			// otherwise be shared by reference.
			state.ShieldStrength			= new float[2];
			state.ArmourStrength			= new float[2];
			state.PointDefenseStrength		= new float[2];
			
			state.Position					= transform.position;
			// Only yaw is kept, truncated to whole degrees; SetState rebuilds the rotation with
			// zero pitch and roll.
			state.Rotation					= (int)transform.rotation.eulerAngles.y;
			state.NextAttack				= this.NextAttack;
			state.NextDefence				= this.NextDefence;
			state.ShieldStrength[0]			= ShieldStrength[ 0 ];
			state.ShieldStrength[1]			= ShieldStrength[ 1 ];
			state.ArmourStrength[0]			= ArmourStrength[ 0 ];
			state.ArmourStrength[1]			= ArmourStrength[ 1 ];
			state.PointDefenseStrength[0]	= PointDefenseStrength[ 0 ];
			state.PointDefenseStrength[1]	= PointDefenseStrength[ 1 ];
			state.HullIntegrity				= HullIntegrity;
			state.MovementTarget			= MovementTarget == null ? transform.position : MovementTarget.Value;
			state.Withdrawing				= Withdrawing;
			
			state.CanAirstrike				= CanAirstrike;
			state.PerformsAirstrike			= PerformsAirstrike;
			state.NextAirstrike				= NextAirstrike;
			
			state.PerformsScan				= PerformsScan;
			
			state.PerformsDisrupt			= PerformsDisrupt;
			state.NextDisrupt				= NextDisrupt;
			state.PerformsMicroJump			= PerformsMicroJump;
			
			state.HealthRegenOn				= HealthRegen;
			state.DefenseRegenOn			= DefenseRegen;
			
			return state;
		}
	}
	
	public void SetState( StateData data )
	{
		transform.position		= data.Position;
		transform.rotation		= Quaternion.Euler( 0, data.Rotation, 0 );
		
		NextAttack				= data.NextAttack;
		NextDefence				= data.NextDefence;
		ShieldStrength[ 0 ]		= data.ShieldStrength[0];
		ShieldStrength[ 1 ]		= data.ShieldStrength[1];
		ArmourStrength[ 0 ]		= data.ArmourStrength[0];
		ArmourStrength[ 1 ]		= data.ArmourStrength[1];
		PointDefenseStrength[ 0 ]	= data.PointDefenseStrength[0];
		PointDefenseStrength[ 1 ]	= data.PointDefenseStrength[1];
		HullIntegrity			= data.HullIntegrity;
		// The struct cannot hold null, so a target within 5 units of the snapshot's position reads
		// as no target, e.g. position (0,70,100) with target (3,70,100) is 3 apart and gives null.
		MovementTarget			= ( data.Position - data.MovementTarget ).magnitude > 5 ? data.MovementTarget : (Vector3?)null;
		Withdrawing				= data.Withdrawing;
		
		CanAirstrike			= data.CanAirstrike;
		PerformsAirstrike		= data.PerformsAirstrike;
		NextAirstrike			= data.NextAirstrike;
	
		PerformsScan			= data.PerformsScan;
		
		PerformsDisrupt			= data.PerformsDisrupt;
		NextDisrupt				= data.NextDisrupt;
		PerformsMicroJump		= data.PerformsMicroJump;
		
		HealthRegen				= data.HealthRegenOn;
		DefenseRegen			= data.DefenseRegenOn;
	}
	
	public Ship ShipData
	{
		get
		{
			return shipData;
		}
		set
		{
			// Assigning replaces the arrays, so code holding the previous arrays no longer sees
			// live values.
			this.ShieldStrength			= new float[ 2 ];
			this.ArmourStrength			= new float[ 2 ];
			this.PointDefenseStrength	= new float[ 2 ];
			
			shipData = value;
			
			// The value must not be null, because its fields are read directly.
			HullIntegrity = value.HullIntegrity + value.HullBonus;
			
			// Both slots start at base plus bonus, the same denominator DefensePercent uses, so
			// each starts at a fraction of 1.
			ShieldStrength[ 0 ] = value.Shield + value.ShieldBonus;
			ShieldStrength[ 1 ] = value.Shield + value.ShieldBonus;
			
			ArmourStrength[ 0 ] = value.Armour + value.ArmourBonus;
			ArmourStrength[ 1 ] = value.Armour + value.ArmourBonus;
			
			PointDefenseStrength[ 0 ] = value.PD + value.PointDefenseBonus;
			PointDefenseStrength[ 1 ] = value.PD + value.PointDefenseBonus;
			
			// Each ability is enabled when the ship's weight reaches its Config threshold.
			CanAirstrike	= shipData.Weight >= Config.AirstrikeWeight;
			DefenseRegen	= shipData.Weight >= Config.DefenseRestoreWeight;
			HealthRegen		= shipData.Weight >= Config.RepairBotsWeight;
		}
	}
	
	void Awake()
	{
		// A default Ship keeps ShipData non-null until a real one is assigned.
		shipData					= new Ship();
		shipData.Name				= "Unnamed Ship";
		
		this.GetComponent<Renderer>().material.SetFloat( "_Active", 1 );
		
		// Outside a battle the script disables itself and skips subscribing, so OnPhaseChanged
		// never runs for it.
		if( Battle.Instance == null )
		{
			this.enabled = false;
			return;
		}
		if( Battle.Instance != null )
		{
			Battle.Instance.PhaseChanged += OnPhaseChanged;
		}
	}
	
	void OnDestroy()
	{
		if( Battle.Instance != null )
		{
			// Unsubscribing stops the Battle instance from calling into a destroyed ship.
			Battle.Instance.PhaseChanged -= OnPhaseChanged;
		}
	}

	/// <summary>
	/// Raised from OnTriggerEnter with the weapon type of a projectile fired by another ship.
	/// </summary>
	public event System.Action<Weapon>	HitByWeapon;
	
	private void OnPhaseChanged( int pass )
	{
		// Acts only when pass is 0 and the phase is Planning: the ship is no longer ready and its
		// previous move is cleared.
		if( pass == 0 && Battle.Instance.CurrentPhase == Battle.Phase.Planning )
		{
			RoundReady		= false;
			MovementTarget	= null;
		}
	}
	
	/// <summary>
	/// Writes the fields in a fixed order that Deserialize reads back one for one. Position, yaw
	/// and target are cast to 16-bit integers, which truncates toward zero (12.7 becomes 12), so
	/// only whole values within the short range survive.
	/// </summary>
	public byte[] Serialize()
	{
		using( var stream = new MemoryStream() )
		using( var writer = new BinaryWriter( stream ) )
		{
			writer.Write( (short)transform.position.x );
			writer.Write( (short)transform.position.y );
			writer.Write( (short)transform.position.z );
			// Euler yaw lies in 0..360, well inside the short range.
			writer.Write( (short)transform.rotation.eulerAngles.y );
			
			writer.Write( (short)( MovementTarget == null ? transform.position.x : MovementTarget.Value.x ) );
			writer.Write( (short)( MovementTarget == null ? transform.position.y : MovementTarget.Value.y ) );
			writer.Write( (short)( MovementTarget == null ? transform.position.z : MovementTarget.Value.z ) );
			
			writer.Write( (byte)NextAttack );
			writer.Write( (byte)NextDefence );
			// The order is shield, point defence, then armour; Deserialize reads in the same
			// order.
			writer.Write( ShieldStrength[0] );
			writer.Write( ShieldStrength[1] );
			writer.Write( PointDefenseStrength[0] );
			writer.Write( PointDefenseStrength[1] );
			writer.Write( ArmourStrength[0] );
			writer.Write( ArmourStrength[1] );
			writer.Write( HullIntegrity );
			
			writer.Write( Withdrawing );
			
			writer.Write( CanAirstrike );
			writer.Write( PerformsAirstrike );
			
			// The weapon byte follows only when the flag is true, so a reader must check the flag
			// first; the disrupt weapon works the same way.
			if( PerformsAirstrike )
				writer.Write( (byte)NextAirstrike );
			
			writer.Write( PerformsScan );
			
			writer.Write( PerformsDisrupt );
			
			if( PerformsDisrupt )
				writer.Write( (byte)NextDisrupt );
			
			writer.Write( PerformsMicroJump );
			
			writer.Write( DefenseRegen );
			writer.Write( HealthRegen );

			return stream.ToArray();
		}
	}
	
	/// <summary>
	/// Rebuilds a snapshot from the layout that Serialize writes and, when setTo is given, applies
	/// it through SetState; the snapshot is returned either way.
	/// </summary>
	public static StateData Deserialize( byte[] data, Battle_Ship setTo )
	{
		var	snapshot			= new StateData();
		
		snapshot.ShieldStrength			= new float[2];
		snapshot.PointDefenseStrength	= new float[2];
		snapshot.ArmourStrength			= new float[2];
		
		using( var stream	= new MemoryStream( data ) )
		using( var reader	= new BinaryReader( stream ) )
		{
			snapshot.Position.x				= reader.ReadInt16();
			snapshot.Position.y				= reader.ReadInt16();
			snapshot.Position.z				= reader.ReadInt16();
			snapshot.Rotation				= reader.ReadInt16();
			
			snapshot.MovementTarget.x = reader.ReadInt16();
			snapshot.MovementTarget.y = reader.ReadInt16();
			snapshot.MovementTarget.z = reader.ReadInt16();
			
			snapshot.NextAttack				= (Weapon)reader.ReadByte();
			snapshot.NextDefence			= (Defence)reader.ReadByte();
			snapshot.ShieldStrength[ 0 ]	= reader.ReadSingle();
			snapshot.ShieldStrength[ 1 ]	= reader.ReadSingle();
			snapshot.PointDefenseStrength[ 0 ]	= reader.ReadSingle();
			snapshot.PointDefenseStrength[ 1 ]	= reader.ReadSingle();
			snapshot.ArmourStrength[ 0 ]	= reader.ReadSingle();
			snapshot.ArmourStrength[ 1 ]	= reader.ReadSingle();
			snapshot.HullIntegrity			= reader.ReadSingle();
			
			snapshot.Withdrawing			= reader.ReadBoolean();
			
			snapshot.CanAirstrike			= reader.ReadBoolean();
			snapshot.PerformsAirstrike		= reader.ReadBoolean();
			
			if( snapshot.PerformsAirstrike )
				snapshot.NextAirstrike		= (Weapon)reader.ReadByte();
	
			snapshot.PerformsScan			= reader.ReadBoolean();
	
			// If the data ends before these trailing fields, the read throws and the catch sets
			// both flags to false, even when the disrupt flag itself was read.
			try
			{
				snapshot.PerformsDisrupt			= reader.ReadBoolean();
				if( snapshot.PerformsDisrupt )
					snapshot.NextDisrupt			= (Weapon)reader.ReadByte();
				
				snapshot.PerformsMicroJump			= reader.ReadBoolean();
			}
			catch( System.Exception )
			{
				snapshot.PerformsDisrupt			= false;
				snapshot.PerformsMicroJump			= false;
			}
			
			// If the earlier block ran out of data, the stream is already at its end, so this
			// block also falls back to false.
			try
			{
				snapshot.DefenseRegenOn			= reader.ReadBoolean();
				snapshot.HealthRegenOn			= reader.ReadBoolean();
			}
			catch( System.Exception )
			{
				snapshot.DefenseRegenOn			= false;
				snapshot.HealthRegenOn			= false;
			}
		}
		
		if( setTo != null )
			setTo.SetState( snapshot );
		
		return snapshot;
	}
	
	public void BeginDestroyShipAnimation()
	{
		// Starting a coroutine on an inactive object fails in Unity, so the call is skipped in
		// that case.
		if( this.gameObject.activeInHierarchy )
			StartCoroutine( "DeathSequence" );
	}
	
	/// <summary>
	/// For five seconds of real time, spawns random minor explosions around the ship, shakes it and
	/// toggles its lights; then, after a short pause, spawns the major explosion and breaks the
	/// mesh apart with the Exploder singleton. The loop limit uses real time while the waits use
	/// scaled time.
	/// </summary>
	IEnumerator DeathSequence()
	{
		float		startTime		= Time.realtimeSinceStartup;
		bool		lightsActive	= false;
		
		tag							= "Exploder";
		
		iTween.RotateBy( this.gameObject, iTween.Hash( "amount", Random.onUnitSphere * Random.Range( .05f, .1f ), "time", 10f, "easetype", iTween.EaseType.easeInOutCubic ) );
		
		// The flag starts false, so the lights go off first and then alternate on each pass.
		GetComponent<Renderer>().material.SetFloat( "_Active", lightsActive ? 1 : 0 );
		
		GameObject	explosion;
		
		while( Time.realtimeSinceStartup - startTime < 5 )
		{
			// A point on the box collider, scaled by 0.75, used as an offset from the ship's
			// position.
			Vector3	position	= Utilities.RandomPointOnBoxCollider( this.GetComponent<Collider>() as BoxCollider ) * .75f;
			
			if( Battle.Instance != null )
				explosion = Instantiate( Battle.Instance.MinorExplosions[ Random.Range( 0, Battle.Instance.MinorExplosions.Length ) ] ) as GameObject;
			else
				explosion = Instantiate( Tutorial.Instance.MinorExplosions[Random.Range( 0, Tutorial.Instance.MinorExplosions.Length )] ) as GameObject;
			
			explosion.transform.localPosition	= Vector3.zero;
			explosion.transform.position	= transform.position + position;

			// Sound plays only when the local player has sound effects on; Player.Local must be
			// set.
			if( explosion.GetComponent<AudioSource>() != null && Player.Local.SoundEffects )
			{
				explosion.GetComponent<AudioSource>().Play();
			}
			
			iTween.PunchRotation( this.gameObject, iTween.Hash( "amount", new Vector3( 0, 0, Random.Range( 4, 8 ) ), "time", Random.Range( 2f, 3f ) ) );
			
			yield return new WaitForSeconds( Random.Range( .25f, 1.50f ) );
			
			GetComponent<Renderer>().material.SetFloat( "_Active", lightsActive ? 1 : 0 );
			
			lightsActive = !lightsActive;
		}
		
		yield return new WaitForSeconds( Random.Range( .5f, 1 ) );
		
		GetComponent<Renderer>().material.SetFloat( "_Active", lightsActive ? 1 : 0 );
		
		if( Battle.Instance != null )
			explosion = Instantiate( Battle.Instance.MajorExplosion ) as GameObject;
		else
			explosion = Instantiate( Tutorial.Instance.MajorExplosion ) as GameObject;
		
		explosion.transform.position = transform.position;
		
		if( explosion.GetComponent<AudioSource>() != null && Player.Local.SoundEffects )
		{
			explosion.GetComponent<AudioSource>().Play();
		}
		
		// The explosion is centred on the ship's mesh centroid with a radius of 500.
		Exploder.Utils.ExploderSingleton.ExploderInstance.transform.position = Exploder.ExploderUtils.GetCentroid( this.gameObject );
		Exploder.Utils.ExploderSingleton.ExploderInstance.Radius = 500;
		Exploder.Utils.ExploderSingleton.ExploderInstance.Explode();

		GetComponent<Renderer>().material.SetFloat( "_Active", 0 );

		yield return new WaitForSeconds( Random.Range( 2.5f, 3 ) );
	}

	/// <summary>
	/// Checks cannon shell, then laser, then missile, and uses only the first component found. A
	/// projectile whose parentShip is this ship's transform is ignored, so a ship is never hit by
	/// its own fire.
	/// </summary>
	void OnTriggerEnter( Collider other )
	{
		Battle_CannonShell	slug = other.gameObject.GetComponent<Battle_CannonShell>();
		Battle_Laser		beam = other.gameObject.GetComponent<Battle_Laser>();
		Battle_Missile		missile = other.gameObject.GetComponent<Battle_Missile>();
		
		if( slug != null )
		{
			if( slug.parentShip == this.transform )
			{
				return;
			}
			
			if( HitByWeapon != null )
			{
				HitByWeapon( Weapon.Cannon );
			}
		}
		else if( beam != null )
		{
			if( beam.parentShip == this.transform )
			{
				return;
			}
			
			if( HitByWeapon != null )
			{
				HitByWeapon( Weapon.Laser );
			}
		}
		else if( missile != null )
		{
			if( missile.parentShip == this.transform )
			{
				return;
			}
			
			if( HitByWeapon != null )
			{
				HitByWeapon( Weapon.Missile );
			}
		}
	}

	/// <summary>
	/// Cleared when a Planning phase begins, through OnPhaseChanged.
	/// </summary>
	public bool RoundReady = false;
	
	/// <summary>
	/// Returns the fraction left in slot index (0 or 1): ShieldStrength[1] = 30 with Shield 40 and
	/// bonus 10 gives 0.6. A full value of zero gives NaN or infinity through float division, and
	/// any other index throws.
	/// </summary>
	public float DefensePercent( Defence defense, int index )
	{
		switch( defense )
		{
		case Defence.Shield: return ShieldStrength[index] / (ShipData.Shield + ShipData.ShieldBonus);
		case Defence.Armour: return ArmourStrength[index] / (ShipData.Armour + ShipData.ArmourBonus);
		case Defence.PointDefense: return PointDefenseStrength[index] / (ShipData.PD + ShipData.PointDefenseBonus);
		default: return 1f;
		}
	}
}
