/*
 * Flies the strike along a four-point path from behind and above the source, over the target, then
 * beyond it, over AnimationTime seconds. Between 30% and 50% of the flight it fires its weapon on
 * a reload timer: missiles, cannon shells with a muzzle effect, or a laser beam. After the path
 * ends it flies 1000 units forward in half a second, then destroys itself.
 */
using UnityEngine;

public class Battle_AirstrikeController : MonoBehaviour {
	public GameObject Target;
	public Battle_Ship.Weapon WeaponUsed;
	private Vector3 initialPosition;
	private Vector3 finalPosition;
	private Vector3 startPosition;
	
	public Battle_Ship Source;
	public GameObject MissilePrefab;
	private float age = 0;
	private float AnimationTime = 6;
	private bool animate = true;
	
	private float fireReloadTimer = 0;
	private float FireReloadTimer = 0.25f;
	public GameObject CannonPrefab;
	public GameObject CannonShootEffect;
	public GameObject LaserShootEffect;
	
	public GameObject laserObject;
	private bool firing;
	
	void Start () {
		// grad runs from source to target. The start is 250 up and 300 behind the source; the
		// first waypoint is 15% toward the target. The end is 300 up, 200 past the target and 200
		// to one side, using a 90° yaw.
		Vector3 grad = Target.transform.position - Source.transform.position;
		startPosition = Source.transform.position + Vector3.up * 250 - grad.normalized * 300;
		initialPosition = Source.transform.position + Vector3.up * 250 + grad * 0.15f;
		finalPosition = Target.transform.position + Vector3.up * 300 + grad.normalized * 200 + (Quaternion.Euler(0, 90, 0) * grad.normalized * 200);
		transform.position = initialPosition;
	}
	
	void OnEnable() {
		if(GetComponent<AudioSource>() != null && Player.Local.SoundEffects) {
			GetComponent<AudioSource>().Play();
		}
	}
	
	void Update() {
		if(animate) {
			// pos is sampled before age grows, so age 2.4 of 6 gives 0.4, which is inside the
			// firing window.
			float pos = age / AnimationTime;
			age += Time.deltaTime;
			
			Vector3[] positions = new Vector3[4];
			positions[0] = startPosition;
			positions[1] = initialPosition;
			positions[2] = Target.transform.position + Vector3.up * 100;
			positions[3] = finalPosition;

			if(firing) {
				if(WeaponUsed == Battle_Ship.Weapon.Missile) {
					// The timer starts at 0, so a missile launches as soon as firing begins, then
					// every 0.75 s.
					if(fireReloadTimer <= 0) {
						fireReloadTimer = 0.75f;
						
						GameObject missile = (GameObject)Instantiate(MissilePrefab, transform.position, transform.rotation);
						missile.GetComponent<Battle_Missile>().Target = Target;
						missile.GetComponent<Battle_Missile>().parentDefense = Source.DefenseSphere.transform;
						missile.GetComponent<Battle_Missile>().parentShip = Source.transform;
						if(missile.GetComponent<AudioSource>() != null && Player.Local.SoundEffects) {
							missile.GetComponent<AudioSource>().Play();
						}
					} 
				} else if(WeaponUsed == Battle_Ship.Weapon.Cannon) {
					if(fireReloadTimer <= 0) {
						// The cannon gap is 0.25 s plus up to a quarter of that, so 0.25 to 0.3125
						// s.
						fireReloadTimer = FireReloadTimer + Random.Range(0f, FireReloadTimer * 0.25f);
		                GameObject cannonShell = (GameObject)Instantiate(CannonPrefab, transform.position, transform.rotation);
						cannonShell.GetComponent<Battle_CannonShell>().Target = Target;
						cannonShell.GetComponent<Battle_CannonShell>().parentDefense = Source.DefenseSphere.transform;
						cannonShell.GetComponent<Battle_CannonShell>().parentShip = Source.transform;
						
						cannonShell = (GameObject)Instantiate(CannonShootEffect, transform.position, transform.rotation);
						cannonShell.transform.parent = transform;
						cannonShell.transform.localScale = Vector3.one;
						
						if(cannonShell.GetComponent<AudioSource>() != null && Player.Local.SoundEffects) {
							cannonShell.GetComponent<AudioSource>().Play();
						}
					}
				} else if(WeaponUsed == Battle_Ship.Weapon.Laser) {
					if(fireReloadTimer <= 0) {
						// laserObject keeps only the newest beam, and that beam is what gets
						// destroyed once pos passes 0.5.
						laserObject = (GameObject)Instantiate(LaserShootEffect, transform.position, transform.rotation);
						laserObject.transform.parent = transform;
						laserObject.transform.localScale = Vector3.one;
						Battle_Laser laser = laserObject.GetComponent<Battle_Laser>();
						laser.Target = Target;
						laser.Lifetime = 1.5f;
						laser.parentDefense = Source.DefenseSphere.transform;
						laser.parentShip = Source.transform;
						
						laserObject.SetActive(true);
						
						fireReloadTimer = 1.5f;
						if(laserObject.GetComponent<AudioSource>() != null && Player.Local.SoundEffects) {
							laserObject.GetComponent<AudioSource>().Play();
						}
					}
				}
			}
			
			// The reload timer only counts down between 0.3 and 0.5, so shots happen only in that
			// window.
			if(pos > 0.5f) {
				firing = false;
				if(laserObject != null) {
					Destroy(laserObject);
				}
			}
			else if(pos > 0.3f) {
				firing = true;
				fireReloadTimer -= Time.deltaTime;
			}
			iTween.PutOnPath(gameObject, positions, pos);
			// Looking 0.1 ahead along the path turns the nose toward the direction of travel.
			transform.LookAt(iTween.PointOnPath(positions, pos + 0.1f));
			if(age > AnimationTime) {
				// Clearing animate makes the exit tween start once; OnMoveComplete then destroys
				// the object.
				animate = false;
				iTween.MoveTo(gameObject, iTween.Hash("position", transform.position + transform.forward * 1000, "time", 0.5f, "easetype", iTween.EaseType.linear, 
				                                      "oncompletetarget", gameObject, "oncomplete", "OnMoveComplete"));
			}
		}
	}
	
	void OnMoveComplete() {
		Destroy(gameObject);	
	}
}
