/*
 * A missile that follows a three-point arc from its spawn point to where the target stood at
 * Start, rising over the midpoint. age sets how far along the arc it is and advances by a factor
 * that ramps from 0 to 1 over the first second. Hitting Defense or Ship triggers ends it with an
 * effect, and gas clouds may turn it toward a random nearby point.
 */
using UnityEngine;

public class Battle_Missile : MonoBehaviour
{
	public Transform parentDefense;
	public Transform parentShip;
	

	[HideInInspector]
	public GameObject Target;
	public float TimeToHit=2;
	private float age;
	private Vector3 initialTargetLocation;
	public Vector3 initialForward;
	private Vector3 initialPosition;
	private float accelerationToSpeed;
	
	public GameObject hitEffect;
	public GameObject penetrateEffect;
	
	private Vector3 adjustedTarget;
	private bool hasCollided = false;
	
	void Start()
	{
		// buffer these out so we're not following the target
		initialTargetLocation = Target.transform.position;
		initialPosition = transform.position;
		initialForward = transform.forward;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// speedMod is the path fraction from age/TimeToHit, read before age advances. Once age
		// passes TimeToHit, the hit effect spawns and the missile is removed.
		float speedMod = age / TimeToHit;
		age += Time.deltaTime * accelerationToSpeed;
		
		if(accelerationToSpeed < 1)
		{
			accelerationToSpeed += Time.deltaTime;
		}
		
		Vector3 toTarget = initialTargetLocation - initialPosition;
		float targetDistance = (initialTargetLocation - initialPosition).magnitude;
		// Example: a target 1000 units away gives desiredHeight 100, so the middle control point
		// sits 100 units above the midpoint.
		float desiredHeight = targetDistance * 0.1f;

		Vector3[] path = new Vector3[3];
		path[0] = initialPosition;
		path[1] = initialPosition + Vector3.up * desiredHeight + toTarget * .50f;
		path[2] = hasCollided ? adjustedTarget : initialTargetLocation;
		
		iTween.PutOnPath(gameObject,path,speedMod);
		
		// Looking at a point 0.1 further along the path keeps the nose lined up with the curve.
		transform.LookAt(iTween.PointOnPath(path,speedMod+0.1f));
		
		if(age > TimeToHit)
		{
			GameObject eff = Instantiate(hitEffect) as GameObject;
			eff.transform.position = transform.position;
			Destroy(gameObject);
		}
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if(other.transform == parentDefense || other.transform.parent == parentShip || other.transform == parentShip) return;
		
		if(other.gameObject.layer == LayerMask.NameToLayer("Defense"))
		{
			GameObject eff = Instantiate(hitEffect) as GameObject;
			eff.transform.position = transform.position;
			if(eff.GetComponent<AudioSource>() != null && Player.Local.SoundEffects)
				eff.GetComponent<AudioSource>().Play();
			Destroy(gameObject);
		}
		else if(other.gameObject.layer == LayerMask.NameToLayer("ObstacleGasCloud"))
		{
			// Gas Clouds can can make them miss their target
			if(!hasCollided && Random.Range(0,10) < 6)
			{
				// Adjust the target hit location by a random amount
				adjustedTarget = initialTargetLocation + (Random.onUnitSphere * 300);
					
				hasCollided = true;
				// The integer Random.Range(1,3) returns 1 or 2, so age is set 1–2 units short of
				// TimeToHit. With the default TimeToHit of 2, progress jumps to halfway or to the
				// start of the redirected arc.
				age = TimeToHit-Random.Range(1,3);
			}
		}
		else if(other.gameObject.layer == LayerMask.NameToLayer("Ship"))
		{
			// The integer Random.Range(3,7) gives a roll punch of 3–6 degrees.
			iTween.PunchRotation(other.gameObject,iTween.Hash("amount",new Vector3(0,0,Random.Range(3,7)),"time",2.0f));
			
			GameObject eff = Instantiate(penetrateEffect) as GameObject;
			eff.transform.position = transform.position;
			if(eff.GetComponent<AudioSource>() != null && Player.Local.SoundEffects)
				eff.GetComponent<AudioSource>().Play();
			Destroy(gameObject);
		}
	}
}
