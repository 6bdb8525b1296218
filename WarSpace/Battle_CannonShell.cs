/*
 * A shell flies straight to the spot its target held at Start, so a moving target can outrun it.
 * On reaching that spot, an active defence sphere stops it and otherwise it penetrates. Triggers
 * met on the way can end it sooner. Hit runs once, spawns the effect and destroys the shell.
 */
using UnityEngine;

public class Battle_CannonShell : MonoBehaviour
{
	public Transform parentDefense;
	public Transform parentShip;
	
	[HideInInspector]
	public GameObject Target;
	public float Speed = 1500;
	
	public GameObject hitEffect;
	public GameObject penetrateEffect;
	
	private Vector3 targetLocation;
	private bool hasHit = false;
	
	void Start()
	{
		// buffer this out so we're not following the target
		targetLocation = Target.transform.position;
		transform.LookAt( targetLocation );
	}
	
	void Update()
	{
		Vector3 toTarget = targetLocation - transform.position;
		float step = Speed * Time.deltaTime;
		
		// Snaps onto the spot instead of overshooting. At Speed 1500 and a 0.02 s frame the step
		// is 30, so with 20 units left the shell lands this frame.
		if( toTarget.magnitude > step )
		{
			transform.position += toTarget.normalized * step;
			return;
		}
		
		transform.position = targetLocation;
		
		// Arrived: the target's defence sphere stops the shell, otherwise it goes through
		Battle_Ship ship = Target == null ? null : Target.GetComponent<Battle_Ship>();
		// The Battle_Ship may sit on the target's parent rather than on the target itself.
		if( ship == null && Target != null && Target.transform.parent != null )
			ship = Target.transform.parent.GetComponent<Battle_Ship>();
		
		if( ship != null && !ship.DefenseSphere.gameObject.activeInHierarchy )
			Penetrate( ship.gameObject );
		else
			Hit( hitEffect );
	}
	
	void OnTriggerEnter( Collider other )
	{
		// Colliders of the firing ship and of its own defence are ignored.
		if( other.transform == parentDefense || other.transform.parent == parentShip || other.transform == parentShip ) return;
		
		if( other.gameObject.layer == LayerMask.NameToLayer( "Defense" ) || other.gameObject.layer == LayerMask.NameToLayer( "ObstacleAsteroid" ) )
			Hit( hitEffect );
		else if( other.gameObject.layer == LayerMask.NameToLayer( "Ship" ) )
			Penetrate( other.gameObject );
	}
	
	void Penetrate( GameObject ship )
	{
		iTween.PunchRotation( ship, iTween.Hash( "amount", new Vector3( 0, 0, Random.Range( 2, 5 ) ), "time", 1.5f ) );
		Hit( penetrateEffect );
	}
	
	void Hit( GameObject effect )
	{
		// Destroy takes effect only at frame end, so an arrival and a trigger in the same frame
		// would otherwise spawn two effects.
		if( hasHit ) return;
		hasHit = true;
		
		GameObject eff = Instantiate( effect ) as GameObject;
		eff.transform.position = transform.position;
		if( eff.GetComponent<AudioSource>() != null && Player.Local.SoundEffects )
			eff.GetComponent<AudioSource>().Play();
		Destroy( gameObject );
	}
}
