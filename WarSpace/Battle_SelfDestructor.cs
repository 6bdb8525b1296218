/*
 * Destroys its game object Age seconds after Start; a zero or negative Age leaves it alive.
 */
using UnityEngine;
using System.Collections;

public class Battle_SelfDestructor : MonoBehaviour
{
	public float Age;
	
	void Start()
	{
		if( Age > 0 )
		{
			StartCoroutine( "DestroyInTime" );
		}
	}
	
	IEnumerator DestroyInTime()
	{
		yield return new WaitForSeconds( Age );
		if( this.gameObject != null )
		{
			Destroy( this.gameObject );
		}
	}
}
