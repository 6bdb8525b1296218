/*
 * A projectile that flies straight at Target each frame at Speed, turns to face its travel
 * direction, and destroys itself if the target disappears. When it enters a Ship-layer trigger
 * that is not its own ship, it spawns penetrateEffect aimed along its approach and then removes
 * itself.
 */
using UnityEngine;

public class Battle_Disruptor : MonoBehaviour
{
	public Transform parentShip;
	public GameObject Target;
	public float Speed;
	public GameObject penetrateEffect;
	
	// Use this for initialization
	void Start ()
	{
		if(Player.Local != null && Player.Local.SoundEffects)
			GetComponent<AudioSource>().Play();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Target == null)
		{
			Destroy(gameObject);
			return;
		}
		
		Vector3 targetDir = (Target.transform.position - transform.position ).normalized;
		transform.position += targetDir * Speed * Time.deltaTime;
		transform.rotation = Quaternion.LookRotation( targetDir );
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Colliders of parentShip and its direct children are ignored so the shot cannot hit the
		// ship that launched it.
		if(other.transform.parent == parentShip || other.transform == parentShip) return;
		
		if(other.gameObject.layer == LayerMask.NameToLayer("Ship"))
		{
			// Turning the collider off stops any further trigger calls before the object is
			// destroyed.
			GetComponent<Collider>().enabled = false;
			GameObject eff = Instantiate(penetrateEffect) as GameObject;
			eff.transform.position = transform.position;
			
			Vector3 targetDir = (Target.transform.position - transform.position ).normalized;
			eff.transform.rotation = Quaternion.LookRotation( targetDir );			
			
			if(eff.GetComponent<AudioSource>() != null && Player.Local != null && Player.Local.SoundEffects)
				eff.GetComponent<AudioSource>().Play();
			
			Destroy(gameObject);
		}
	}
}
