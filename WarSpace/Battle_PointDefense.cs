/*
 * Draws a brief beam from this object to where its Target stood at Start, keeping the object at
 * its parent's origin, then destroys itself after a quarter second.
 */
using UnityEngine;

public class Battle_PointDefense : MonoBehaviour
{
	public GameObject	Target;
	public LineRenderer	lineRenderer;

	private Vector3		targetPosition;
	
	private float		Lifetime	= 0.25f;
	
	private void Start()
	{
		targetPosition = Target.transform.position;
	}
	
	private void Update()
	{
		transform.localPosition = Vector3.zero;
	
		if( Lifetime > 0 )
		{
			Lifetime -= Time.deltaTime;
			
			lineRenderer.SetPosition( 0, Vector3.zero );
			lineRenderer.SetPosition( 1, targetPosition - transform.position );
		}
		else
		{
			Destroy( this.gameObject );
		}
	}
}
