/*
 * A beam pinned to its parent's origin. Each frame it raycasts toward Target up to 3500 units,
 * stretches its LineRenderer to the hit point, and counts Lifetime down. A hit on an unshielded
 * Ship marks it as penetrated: the ship shakes once, and a hit effect follows the impact point.
 * When Lifetime runs out, the beam leaves penetrateEffect if it penetrated, then destroys itself.
 * Nebula hits are taken out of HitMask for short random spells, so the beam sometimes passes
 * through.
 */
using UnityEngine;

public class Battle_Laser : MonoBehaviour
{
	public Transform parentDefense;
	public Transform parentShip;
	public GameObject Target;
	public float Lifetime;
	
	private bool didPenetrate = false;
	public GameObject laserHitEffect;
	public GameObject penetrateEffect;
	private GameObject hitEffect;
	public GameObject fireEffect;
	private Vector3 hitPosition;
	
	public LayerMask HitMask;
	
	private float nextToggleTime;
	private bool didHitNebula = false;
	
	void Update ()
	{
		if(Target == null) {
			GetComponent<Renderer>().enabled = false;
			return;
		} else GetComponent<Renderer>().enabled = true;
		
		Refresh();
	}
	
	void OnEnable()
	{
		if(Target == null) {
			GetComponent<Renderer>().enabled = false;
			return;
		} else GetComponent<Renderer>().enabled = true;
			
    	didHitNebula = false;
		Refresh();
		// The fire effect starts at 128x scale in x and y and shrinks back to its own scale over
		// 1.5 s.
		iTween.ScaleFrom(fireEffect,new Vector3(128,128,1),1.5f);
	}
	
	void Refresh()
	{
		transform.localPosition = Vector3.zero;

		// we shouldn't hit our owner
		BoxCollider owningBox = parentShip.GetComponent<Collider>() as BoxCollider;
		float maxDim = owningBox.size.x;
		if( owningBox.size.y > maxDim ) maxDim = owningBox.size.y;
		if( owningBox.size.z > maxDim ) maxDim = owningBox.size.z;
		maxDim *= 0.75f;
		
		// Need to pay attention to nebula because we can pass through it sometimes
		nextToggleTime -= Time.deltaTime;
		// After a nebula hit removed the nebula layer from HitMask, the layer is restored once the
		// random 0.25–1 s timer runs out, and the timer is set again.
		if(nextToggleTime < 0 && didHitNebula)
		{
			HitMask.value = HitMask.value | (1 << LayerMask.NameToLayer("ObstacleNebula"));
			didHitNebula = false;
			nextToggleTime = Random.Range(0.25f,1.0f);
		}
		
		Vector3 targetDir = (Target.transform.position - transform.position ).normalized;
		Ray ray = new Ray( transform.position, targetDir );
		
		(GetComponent<Collider>() as BoxCollider).size = new Vector3(5,5,3500);
		(GetComponent<Collider>() as BoxCollider).center = new Vector3(0,0,1750);
		
		// The owner's collider is switched off around the raycast so the ray, which starts at the
		// ship, does not hit it. It is switched back on right after.
		parentShip.GetComponent<Collider>().enabled = false;
		RaycastHit raycastHit;
		if( Physics.Raycast( ray, out raycastHit, 3500, HitMask ) )
		{
			// Check to see if it's a defense
			if(raycastHit.collider.gameObject.layer == LayerMask.NameToLayer("Defense"))
			{
				if(hitEffect != null)
				{
					hitEffect.GetComponent<ParticleSystem>().Stop();
				}
				
				hitPosition = raycastHit.point;
			} else if(raycastHit.collider.gameObject.layer == LayerMask.NameToLayer("ObstacleNebula"))
			{
				hitPosition = raycastHit.point;
				if(nextToggleTime < 0)
				{
					didHitNebula = true;
					// Clearing the nebula bit lets the next frames' rays pass through the nebula
					// until the timer check above puts the bit back.
					HitMask.value = (HitMask.value) & ~(1 << LayerMask.NameToLayer("ObstacleNebula"));
					nextToggleTime = Random.Range(0.25f,1.0f);
				}
			}
			else if(raycastHit.collider.gameObject.layer == LayerMask.NameToLayer("Ship"))
			{
				Battle_Ship ship = raycastHit.collider.gameObject.GetComponent<Battle_Ship>();
				if(!ship.DefenseSphere.gameObject.activeInHierarchy)
				{
					// didPenetrate is tested first so the punch rotation starts only on the first
					// frame the target's defense sphere is down.
					if(didPenetrate == false) iTween.PunchRotation(ship.gameObject,iTween.Hash("amount",new Vector3(0,0,5),"time",Lifetime*2));
					didPenetrate = true;
				}
			
				hitPosition = raycastHit.point;
			} else {
				// A hit on any other layer in the mask draws the beam to the target's centre
				// instead of the hit point.
				hitPosition = Target.transform.position;
			}
		}
		parentShip.GetComponent<Collider>().enabled = true;
		
		Lifetime -= Time.deltaTime;
		
		Vector3 targetSectionDir = hitPosition - transform.position;
		LineRenderer lineRenderer = GetComponent<Renderer>() as LineRenderer;
		if(lineRenderer != null)
		{
			lineRenderer.SetPosition(0,Vector3.zero);
			// The end point lies on local z because the transform is then rotated to face the hit
			// point.
			lineRenderer.SetPosition(1,new Vector3(0,0,targetSectionDir.magnitude));
		}

		transform.rotation = Quaternion.LookRotation( targetSectionDir.normalized );
		
		if(Lifetime <= 0)
		{
			if(didPenetrate)
			{
				GameObject eff = Instantiate(penetrateEffect);
				eff.transform.position = hitPosition;
				eff.transform.rotation = Quaternion.LookRotation(-targetSectionDir.normalized);
			}
			
			Destroy(gameObject);
		}
		
		// The hit effect is made only once and parented to the beam. From then on it is moved to
		// the impact point every frame below.
		if(didPenetrate && hitEffect == null)
		{
			hitEffect = Instantiate(laserHitEffect) as GameObject;
			hitEffect.transform.parent = transform;
			hitEffect.transform.localPosition = new Vector3(0,0,targetSectionDir.magnitude);
			hitEffect.transform.localRotation = Quaternion.Euler(90,0,0);
		
			if(hitEffect.GetComponent<AudioSource>() != null && Player.Local.SoundEffects)
				hitEffect.GetComponent<AudioSource>().Play();
		} else {
			
		}
		
		if(hitEffect != null)
		{
			hitEffect.transform.position = hitPosition;
			hitEffect.transform.rotation = Quaternion.LookRotation(-targetSectionDir.normalized, Vector3.up);
		}
	}
    
}
