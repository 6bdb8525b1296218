using UnityEngine;

// The bubble shown around a ship while its defence takes a hit; its collider (layer "Defense") stops shells, missiles and beams
public class Battle_DefenseSphere : MonoBehaviour
{
	public float GrowTime = 0.4f;
	
	private Vector3 fullScale;
	private float age;
	
	void Awake()
	{
		// Taken in Awake, before OnEnable zeroes the scale; read any later, it would be zero.
		fullScale = transform.localScale;
	}
	
	void OnEnable()
	{
		age = 0;
		transform.localScale = Vector3.zero;
		
		Battle_Ship ship = transform.parent.GetComponent<Battle_Ship>();
		GetComponent<Renderer>().material.SetFloat( "_Defence", (float)ship.NextDefence );
		
		if( GetComponent<AudioSource>() != null && Player.Local != null && Player.Local.SoundEffects )
			GetComponent<AudioSource>().Play();
	}
	
	void Update()
	{
		age += Time.deltaTime;
		// Grows linearly; at the default 0.4 s it is half size after 0.2 s.
		transform.localScale = fullScale * Mathf.Clamp01( age / GrowTime );
	}
}
