using UnityEngine;
using System.Collections;

/// <summary>
/// Plays one battle round for the ship on the same object: movement, the exchange of fire,
/// airstrikes and disruption, with pauses sized to the damage shown in the in-progress UI.
/// </summary>
public class Battle_ShipAnimator : MonoBehaviour
{
	
	private Battle_Ship ShipAnimated;
	
	public float ShipDamageValue;
	public float ShipDamagePercent;
	public float AirstrikeDamageValue;
	public float AirstrikeDamagePercent;
	public BattleUI_InProgress2 inProgress;
	
	private bool animating = false;
	/// <summary>
	/// Setting true starts AnimateBattleRound only on a false-to-true change. Setting false does
	/// not stop a running round; the coroutine sets it false itself when finished.
	/// </summary>
	public bool Animating
	{
		get { return animating; }
		set
		{
			if( value != animating )
			{
				if( value == true && animating == false )
				{
					animating = value;
					StartCoroutine( "AnimateBattleRound" );
				}
				animating = value;
			}
		}
	}
	
	public Battle_Ship me;
	public Battle_Ship them;
	public Battle_Ship localShip;
	public Battle_Ship hostileShip;
	
	public GameObject DisruptorPrefab;
	public GameObject TurretsSparkingPrefab;
	
	// Use this for initialization
	void Awake()
	{
		ShipAnimated = GetComponent<Battle_Ship>();
	}
	
	private IEnumerator AnimateBattleRound()
	{
		animating = true;
		inProgress.gameObject.SetActive( true );
		
		// Wait for half a second to start with
		yield return new WaitForSeconds( 0.5f );
		
		// Determine if this ship needs to move
		Vector3 oldPosition = me.transform.position;
		Vector3 finalPosition = ShipAnimated.MovementTarget.HasValue == true ? ShipAnimated.MovementTarget.Value : me.transform.position;
		Quaternion finalRotation = me.transform.rotation;
		
		// If there's a significant movement of the ship, animate it
		if( (oldPosition - finalPosition).magnitude > 1 )
		{
			finalRotation = Quaternion.LookRotation(Vector3.Normalize(finalPosition - me.transform.position));

			Vector3 toTarget = finalPosition - me.transform.position;
	        // angle runs 0 to 360 clockwise from the bow; the dot with right moves left-side
	        // targets past 180, e.g. a target 90° to the left gives 270.
	        float angle = Vector3.Angle(me.transform.forward, toTarget);
			if( Vector3.Dot(me.transform.right, Vector3.Normalize(toTarget)) < 0 ) angle = 360 - angle;
			
			// Between 160 and 200 the target lies roughly astern, and no turn or thrusters are
			// started.
			if( angle < 160 || angle > 200 )
			{
				iTween.RotateTo(
					gameObject,
					iTween.Hash(
						"rotation"          ,finalRotation.eulerAngles,
						"easetype"          ,iTween.EaseType.easeInOutSine,
						"time"              , 3.0f
						)
					);
				
				// Play the thrusters
				if( Player.Local != null )
				{
					// Targets on the right fire front-left and rear-right to turn; the
					// counter-burn below fires the opposite pair.
					if( angle < 180 )
					{
						me.ThrusterFrontLeft.Play();
						if( Player.Local.SoundEffects == true ) me.ThrusterFrontLeft.GetComponent<AudioSource>().Play();
						me.ThrusterRearRight.Play();
						if( Player.Local.SoundEffects == true ) me.ThrusterRearRight.GetComponent<AudioSource>().Play();
					}
					else
					{
						me.ThrusterFrontRight.Play();
						if( Player.Local.SoundEffects == true ) me.ThrusterFrontRight.GetComponent<AudioSource>().Play();
						me.ThrusterRearLeft.Play();
						if( Player.Local.SoundEffects == true ) me.ThrusterRearLeft.GetComponent<AudioSource>().Play();
					}
				}
			}

			yield return new WaitForSeconds( 1.5f );
			
			// Stop the thrusters after a couple seconds of movement
			me.ThrusterFrontLeft.Stop();
			me.ThrusterFrontLeft.GetComponent<AudioSource>().Stop();
			me.ThrusterFrontRight.Stop();
			me.ThrusterFrontRight.GetComponent<AudioSource>().Stop();
			me.ThrusterRearLeft.Stop();
			me.ThrusterRearLeft.GetComponent<AudioSource>().Stop();
			me.ThrusterRearRight.Stop();
			me.ThrusterRearRight.GetComponent<AudioSource>().Stop();

			// Do a little microjump if the ship has one
			if( me.PerformsMicroJump )
			{
				me.MicroJump.gameObject.SetActive( true );
			}
			yield return new WaitForSeconds( 0.5f );

			// Reverse direction over the next second.
			if( angle < 180 )
			{
				me.ThrusterFrontRight.Play();
				if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterFrontRight.GetComponent<AudioSource>().Play();
				me.ThrusterRearLeft.Play();
				if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterRearLeft.GetComponent<AudioSource>().Play();
			}
			else
			{
				me.ThrusterFrontLeft.Play();
				if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterFrontLeft.GetComponent<AudioSource>().Play();
				me.ThrusterRearRight.Play();
				if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterRearRight.GetComponent<AudioSource>().Play();
			}

			yield return new WaitForSeconds( 0.5f );

			me.ThrusterFrontLeft.Stop();
			if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterFrontLeft.GetComponent<AudioSource>().Stop();
			me.ThrusterFrontRight.Stop();
			if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterFrontRight.GetComponent<AudioSource>().Stop();
			me.ThrusterRearLeft.Stop();
			if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterRearLeft.GetComponent<AudioSource>().Stop();
			me.ThrusterRearRight.Stop();
			if( Player.Local != null && Player.Local.SoundEffects == true ) me.ThrusterRearRight.GetComponent<AudioSource>().Stop();

			// A microjumping ship skips the engine burn and MoveTo; the 4-second wait below still
			// runs.
			if( me.PerformsMicroJump == false )
			{
				// Play the main engines
				foreach( ParticleSystem ps in me.MainEngines )
				{
					ps.Play();
					if( Player.Local != null && Player.Local.SoundEffects == true ) ps.GetComponent<AudioSource>().Play();
				}
				
				iTween.MoveTo(
					gameObject,
					iTween.Hash(
						"position"          ,finalPosition,
						"easetype"          ,iTween.EaseType.easeInOutSine,
						"time"              ,4f
						)
					);
			}

			// Wait for the ship to complete movement
			yield return new WaitForSeconds( 4f );
			
			// Stop the main engines
			foreach( ParticleSystem ps in me.MainEngines )
			{
				ps.Stop();
				if( Player.Local != null && Player.Local.SoundEffects == true ) ps.GetComponent<AudioSource>().Stop();
			}
			
		}
		else if( them.MovementTarget.HasValue == true )
		{
			// Wait for the other ship to move before fighting
			if( (them.MovementTarget.Value - them.transform.position).magnitude > 1 )
			{
				yield return new WaitForSeconds( 7f );
			}
		}
		
		// Get the damage factors
		if( me == localShip )
		{
			Battle.ProcessRound( localShip, hostileShip );
			Battle.ProcessRound( hostileShip, localShip );
		}
		
		Battle_Turret[] turrets = me.GetComponentsInChildren<Battle_Turret>(true);
		if( me != localShip )
		{
			// Enemy shoot first
			inProgress.ShipAttack( localShip, ShipDamageValue, ShipDamagePercent );
			
			// Do a delay if the enemy is getting a First Strike bonus
			if( Battle.Instance != null && Battle.firstStrikeBonus == true )
			{
				yield return new WaitForSeconds(3.5f);
			}

			// Wait up to 8 seconds for the shot to hit the ship
			float waitTime = 8 * ShipDamagePercent;
			float animTime = 8 - waitTime;
			
			// Animate
			ShipAnimated.DefenseSphere.gameObject.SetActive( true );
			yield return new WaitForSeconds( animTime );
			ShipAnimated.DefenseSphere.gameObject.SetActive( false );
			
			// Wait
			yield return new WaitForSeconds( waitTime );
			
			GameObject shipTarget = (me == localShip) ? hostileShip.gameObject : localShip.gameObject;
			// Picks a random child of the target that is not a microjump; Disruptor turrets all
			// aim at this one child through CombinedTarget.
			int subComponentIndex = Random.Range(0, shipTarget.transform.childCount);
			
			// Mininaveris work around
			while( shipTarget.transform.GetChild( subComponentIndex ).GetComponent<Battle_Microjump>() != null )
			{
				subComponentIndex = Random.Range(0, shipTarget.transform.childCount);
			}
			
			// Each turret restarts its timers and takes this round's weapon and target; clearing
			// Target afterwards stops the fire.
			foreach( Battle_Turret t in turrets )
			{
				t.ResetTimers();
				t.Weapon = me.NextAttack;
				t.Target = shipTarget;
				if( t.Weapon == Battle_Ship.Weapon.Disruptor )
				{
					t.CombinedTarget = subComponentIndex;
				}
			}
			
			// Wait for the shots to complete
			yield return new WaitForSeconds( 7f );
			
			// Stop the shooting
			foreach( Battle_Turret t in turrets )
			{
				t.ResetTimers();
				t.Target = null;
			}
			
			yield return new WaitForSeconds( 1f );
			
			// Is the ship doing an airstrike?
			if( me.PerformsAirstrike == true )
			{
				// This ship's own airstrike is spawned by the other ship's animator, where this
				// ship is them; here the round only waits 8 s.
				yield return new WaitForSeconds( 8f );
			}
			
			// Is the other ship doing an airstrike?
			if( them.PerformsAirstrike == true )
			{
				// Update the UI
				inProgress.Airstrike( them, AirstrikeDamageValue, AirstrikeDamagePercent );
				
				// Start the airstrike
				GameObject airstrikeObj = (GameObject)GameObject.Instantiate( Battle.Instance.AirstrikePrefab );
				Battle_AirstrikeController airstrike = airstrikeObj.GetComponent<Battle_AirstrikeController>();
				airstrike.Source = them;
				airstrike.Target = me.gameObject;
				airstrike.WeaponUsed = them.NextAirstrike;
				
				// Wait up to 8 seconds for the shot to hit the ship
				waitTime = 8 * AirstrikeDamagePercent;
				animTime = 8 - waitTime;
				
				// Animate
				ShipAnimated.DefenseSphere.gameObject.SetActive( true );
				yield return new WaitForSeconds( animTime );
				ShipAnimated.DefenseSphere.gameObject.SetActive( false );
				
				// Wait
				yield return new WaitForSeconds( waitTime );
			}
			
			// Is the ship doing a disruption?
			if( me.PerformsDisrupt == true )
			{
				// Create the disruption wave
				GameObject disruptorGO = (GameObject)GameObject.Instantiate( DisruptorPrefab );
				Battle_Disruptor disruptor = disruptorGO.GetComponent<Battle_Disruptor>();
				disruptor.parentShip = me.transform;
				disruptor.Target = them.gameObject;
				// The disruption wave starts at this ship at unit scale, aimed at the other ship.
				disruptor.transform.localScale = Vector3.one;
				disruptor.transform.position = me.transform.position;

				inProgress.Disruptor( me );
			}
			
			// Is the other ship doing a disruption?
			if( them.PerformsDisrupt == true )
			{
				// Wait for the effect to complete
				yield return new WaitForSeconds(4f);
			}
		}
		else
		{
			// Human shoot first
			// Do a delay if the enemy is getting a First Strike bonus
			if( Battle.Instance != null && Battle.firstStrikeBonus == true )
			{
				yield return new WaitForSeconds(3.5f);
			}
			
			GameObject shipTarget = (me == localShip) ? hostileShip.gameObject : localShip.gameObject;
			int subComponentIndex = Random.Range(0, shipTarget.transform.childCount);
			
			// Mininaveris work around
			while( shipTarget.transform.GetChild( subComponentIndex ).GetComponent<Battle_Microjump>() != null )
			{
				subComponentIndex = Random.Range(0, shipTarget.transform.childCount);
			}
			
			foreach( Battle_Turret t in turrets )
			{
				t.ResetTimers();
				t.Weapon = me.NextAttack;
				t.Target = shipTarget;
				if( t.Weapon == Battle_Ship.Weapon.Disruptor )
				{
					t.CombinedTarget = subComponentIndex;
				}
			}
			
			yield return new WaitForSeconds( 7f );
			
			// Update the UI while the ship shoots
			inProgress.ShipAttack( hostileShip, ShipDamageValue, ShipDamagePercent );
			
			// Stop the shooting
			foreach( Battle_Turret t in turrets )
			{
				t.ResetTimers();
				t.Target = null;
			}
			
			yield return new WaitForSeconds( 1f );
			
			// Wait up to 8 seconds for the shot to hit the ship
			float waitTime = 8 * ShipDamagePercent;
			float animTime = 8 - waitTime;
			
			// Animate
			ShipAnimated.DefenseSphere.gameObject.SetActive( true );
			yield return new WaitForSeconds( animTime );
			ShipAnimated.DefenseSphere.gameObject.SetActive( false );
			
			// Wait
			yield return new WaitForSeconds( waitTime );
			
			// Is the enemy ship doing an airstrike?
			if( them.PerformsAirstrike == true )
			{
				// Update the UI
				inProgress.Airstrike( them, AirstrikeDamageValue, AirstrikeDamagePercent );
				
				// Start the airstrike
				GameObject airstrikeObj = (GameObject)GameObject.Instantiate( Battle.Instance.AirstrikePrefab );
				Battle_AirstrikeController airstrike = airstrikeObj.GetComponent<Battle_AirstrikeController>();
				airstrike.Source = them;
				airstrike.Target = me.gameObject;
				airstrike.WeaponUsed = them.NextAirstrike;
				
				// Wait up to 8 seconds for the shot to hit the ship
				waitTime = 8 * AirstrikeDamagePercent;
				animTime = 8 - waitTime;
				
				// Animate
				ShipAnimated.DefenseSphere.gameObject.SetActive( true );
				yield return new WaitForSeconds( animTime );
				ShipAnimated.DefenseSphere.gameObject.SetActive( false );
				
				// Wait
				yield return new WaitForSeconds( waitTime );
			}
			
			// Is the ship doing an airstrike?
			if( me.PerformsAirstrike == true )
			{
				yield return new WaitForSeconds( 8f );
			}
			
			// Is the enemy ship doing a disruption?
			if( them.PerformsDisrupt == true )
			{
				// Wait for the effect to complete
				yield return new WaitForSeconds(4f);
			}
			
			// Is the ship doing a disruption?
			if( me.PerformsDisrupt == true )
			{
				// Create the disruption wave
				GameObject disruptorGO = (GameObject)GameObject.Instantiate( DisruptorPrefab );
				Battle_Disruptor disruptor = disruptorGO.GetComponent<Battle_Disruptor>();
				disruptor.parentShip = me.transform;
				disruptor.Target = them.gameObject;
				disruptor.transform.localScale = Vector3.one;
				disruptor.transform.position = me.transform.position;

				inProgress.Disruptor( me );
			}
		}
		
		// Is the enemy doing a disruption?
		if( them.PerformsDisrupt == true )
		{
			// Start the sparking effects to show disruption
			foreach( Battle_Turret t in turrets )
			{
				GameObject sparky = (GameObject)GameObject.Instantiate( TurretsSparkingPrefab );
				sparky.transform.parent = t.transform;
				sparky.transform.localPosition = Vector3.zero;
				sparky.transform.localScale = Vector3.one;
			}
		}
		
		
		// All done
		Animating = false;
	}
}
