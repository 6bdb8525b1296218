/*
 * Drives one turret on a Battle_Ship. In each Update, while it has a Target and the parent ship is
 * not withdrawing, it measures the target's bearing from the parent ship's forward axis and its
 * pitch. It checks that bearing against the turret's arc and alternates between a firing window
 * and a reload wait. When allowed, it spawns a laser, missile or cannon shell aimed at one child
 * object of the Target, plus an effect parented to the turret. Callers set Weapon, Target and
 * CombinedTarget, then call ResetTimers to start a volley; setting Target to null stops it.
 */
using UnityEngine;

public class Battle_Turret : MonoBehaviour
{
	public bool Ventral;
	public bool Dorsal;
	public Battle_Ship.Weapon Weapon;
	public GameObject Target;
	
	public float FireSustainTimer = 1;
	private float fireSustainTimer;
	
	public float FireReloadTimer = 1;
	private float fireReloadTimer;
	
	public int TurretAzimuth;
	public int TurretBeamWidth = 180;
	private bool turretCanFireOnTargetPosition = false;
	
	public GameObject MissilePrefab;
	public GameObject CannonPrefab;
	public GameObject LaserShootEffect;
	public GameObject CannonShootEffect;
	public GameObject MissileShootEffect;
	
	private Battle_Ship parentShip;
	public Transform parentDefense;

	private GameObject volleyTarget;
	public int CombinedTarget;

	/// <summary>
	/// Restores the sustain window and draws a random 0 to 1.5 second reload, so turrets reset
	/// together start firing at staggered times.
	/// </summary>
	public void ResetTimers()
	{
		fireSustainTimer = FireSustainTimer;
		fireReloadTimer = UnityEngine.Random.Range(0.0f,1.5f);
	}

	// Use this for initialization
	void Awake () 
	{
		// The turret must be a direct child of the Battle_Ship it fires from, since Update reads
		// parentShip every frame.
		parentShip = transform.parent.gameObject.GetComponent<Battle_Ship>();
	}

	void OnEnable()
	{
		ResetTimers();
	}

	void OnDisable()
	{
		// With Target cleared, Update returns at once until a caller assigns a new one.
		Target = null;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( parentShip.Withdrawing == true || Target == null ) return;
		
		turretCanFireOnTargetPosition = true;
		
		Vector3 tgtPos = Target.transform.position;
		Vector3 delta = tgtPos - parentShip.transform.position;
		
		// Angle gives 0 to 180 degrees; a target on the ship's left (negative dot with right) is
		// mirrored, so 90 degrees to the left becomes an azimuth of 270.
		float azimuth = Vector3.Angle( parentShip.transform.forward, delta.normalized );
		float yaw = Vector3.Dot(delta.normalized, parentShip.transform.right);
		if( yaw < 0 ) azimuth = 360f - azimuth;
		
		// Find the pitch that points to tgt
		float range = delta.magnitude;
		float deltaY = delta.y;
		// Elevation angle, e.g. a target 10 units higher at range 20 gives asin(0.5), which is 30
		// degrees.
		float pitch = Mathf.Asin(deltaY / range);
		pitch = pitch * 180f / Mathf.PI;		// Convert to Degrees
		
		turretCanFireOnTargetPosition = GetFiringSolutionFor( 
			TurretAzimuth,
			TurretBeamWidth,
			azimuth
		);
		
		if( turretCanFireOnTargetPosition == true )
		{
			// While reloaded, firing is allowed and the sustain window counts down. Each weapon
			// branch below also sets fireReloadTimer when it fires, so a shot normally sends the
			// next frame into the reload branch.
			if( fireReloadTimer <= 0 )
			{
				fireSustainTimer -= Time.deltaTime;
				
				if( fireSustainTimer <= 0 )
				{
					fireReloadTimer = FireReloadTimer + UnityEngine.Random.Range(0.0f,FireReloadTimer * 0.25f);
				}
			}
			else
			{
				// During reload the turret holds fire; when the reload ends, a new sustain window
				// and volley target are chosen.
				turretCanFireOnTargetPosition = false;
				fireReloadTimer -= Time.deltaTime;
				if( fireReloadTimer <= 0 )
				{
					fireSustainTimer = FireSustainTimer + UnityEngine.Random.Range(0.0f,FireSustainTimer * 0.25f);
					
					// Choose a new test target
					if( Weapon == Battle_Ship.Weapon.Disruptor )
					{
						// Disruptor volleys all aim at the child index CombinedTarget chosen by
						// the caller.
						volleyTarget = Target.transform.GetChild( CombinedTarget ).gameObject;
					}
					else
					{
						// Mininaveris work around
						while( volleyTarget == null || volleyTarget.transform.parent != Target.transform || volleyTarget.GetComponent<Battle_Microjump>() != null )
						{
							// Picks again whenever the old volley target is gone, belongs to an
							// earlier Target, or carries a Battle_Microjump.
							volleyTarget = Target.transform.GetChild( UnityEngine.Random.Range(0,Target.transform.childCount) ).gameObject;
						}
					}
				}
			}
		}
		
		// Dorsal-only turrets need the target more than 10 degrees above and ventral-only turrets
		// more than 10 below; turrets with both flags or neither have no pitch limit.
		if( Dorsal == true && Ventral == false && pitch <= 10 )
		{
			turretCanFireOnTargetPosition = false;
		}
		if( Dorsal == false && Ventral == true && pitch >= -10 )
		{
			turretCanFireOnTargetPosition = false;
		}
		
		// For EACH wepon type, fire if relodaded
		if( Weapon == Battle_Ship.Weapon.Disruptor )
		{
			if( turretCanFireOnTargetPosition == true )
			{
				GameObject effect = (GameObject)GameObject.Instantiate( 
					LaserShootEffect, 
					transform.position, 
					transform.rotation );
				
				effect.transform.parent = this.transform;
				effect.transform.localScale = Vector3.one;
				
				Battle_Laser beam = effect.GetComponent<Battle_Laser>();
				beam.Target = volleyTarget;
				beam.Lifetime = 4 * FireSustainTimer;
				beam.parentDefense = parentDefense;
				beam.parentShip = parentShip.transform;
				
				// The laser reloads for eight times the base plus jitter, e.g. 8 to 10 seconds
				// when FireReloadTimer is 1.
				fireReloadTimer = 8 * (FireReloadTimer + UnityEngine.Random.Range(0.0f,FireReloadTimer * 0.25f));

				if( beam.GetComponent<AudioSource>() != null && Player.Local != null && Player.Local.SoundEffects == true  ) beam.GetComponent<AudioSource>().Play();
			}

		}
		else if( Weapon == Battle_Ship.Weapon.Missile )
		{
			if( turretCanFireOnTargetPosition == true )
			{
				// With FireReloadTimer 1, the missile reload is 3 to 3.75 seconds.
				fireReloadTimer = 3 * (FireReloadTimer + UnityEngine.Random.Range(0.0f,FireReloadTimer * 0.25f));

				GameObject missile = (GameObject)GameObject.Instantiate( 
					MissilePrefab, 
					transform.position, 
					transform.rotation );

				missile.GetComponent<Battle_Missile>().Target = volleyTarget;
				missile.GetComponent<Battle_Missile>().parentDefense = parentDefense;
				missile.GetComponent<Battle_Missile>().parentShip = parentShip.transform;

				missile = (GameObject)GameObject.Instantiate( 
					MissileShootEffect, 
					transform.position, 
					transform.rotation );
				missile.transform.parent = this.transform;
				missile.transform.localScale = Vector3.one;
				
				if( missile.GetComponent<AudioSource>() != null  && Player.Local != null && Player.Local.SoundEffects == true ) missile.GetComponent<AudioSource>().Play();
			}
		}
		else if( Weapon == Battle_Ship.Weapon.Cannon )
		{
			if( turretCanFireOnTargetPosition == true )
			{
				// Only the base is halved, not the jitter: with FireReloadTimer 1 this gives 0.5
				// to 0.75 seconds.
				fireReloadTimer = 0.5f * FireReloadTimer + UnityEngine.Random.Range(0.0f,FireReloadTimer * 0.25f);

				GameObject missile = (GameObject)GameObject.Instantiate( 
					CannonPrefab, 
					transform.position, 
					transform.rotation );
				
				missile.GetComponent<Battle_CannonShell>().Target = volleyTarget;
				missile.GetComponent<Battle_CannonShell>().parentDefense = parentDefense;
				missile.GetComponent<Battle_CannonShell>().parentShip = parentShip.transform;

				missile = (GameObject)GameObject.Instantiate( 
					CannonShootEffect, 
					transform.position, 
					transform.rotation );
				
				missile.transform.parent = this.transform;
				missile.transform.localScale = Vector3.one;
				
				if( missile.GetComponent<AudioSource>() != null  && Player.Local != null && Player.Local.SoundEffects == true ) missile.GetComponent<AudioSource>().Play();
			}
		}
	}
	
	
	/// <summary>
	/// Solves |delta + vr·t| = muzzleV·t as a quadratic in t, using the 2c form of one root; it
	/// returns -1 when the discriminant is not positive.
	/// </summary>
	private float AimAhead(Vector3 delta, Vector3 vr, float muzzleV)
	{
		float a = Vector3.Dot(vr, vr) - muzzleV * muzzleV;
		float b = 2 * Vector3.Dot(vr, delta);
		float c = Vector3.Dot(delta, delta);
		
		float det = b * b - 4 * a * c;
		if (det > 0){
			return 2 * c / (Mathf.Sqrt(det) - b);
		}
		else
		{
			return -1;
		}
	}
	
	
	/// <summary>
	/// The arc is centred on azimuth and its edges wrap past 0 and 360, with the edges themselves
	/// excluded. With azimuth 0 and width 180, the edges are 270 and 90: yaw 30 or 300 passes and
	/// yaw 180 fails.
	/// </summary>
	public bool GetFiringSolutionFor( 
			float azimuth,
			float beamWidth,
			float yaw
	)
	{
		float left,right;
		bool isWithinLeft,isWithinRight;

		left = azimuth - beamWidth * 0.5f;
		right = azimuth + beamWidth * 0.5f;

		// Adjust for 360
		if( left < 0 ) left += 360;
		if( right > 360) right -= 360;

		// Check the left beam
		float a = yaw - left;
		isWithinLeft = ( a > 0 && a < beamWidth );

		// Check the right beam
		float b = right - yaw;
		isWithinRight = ( b > 0 && b < beamWidth);

		return ( isWithinLeft || isWithinRight );
	}

}
