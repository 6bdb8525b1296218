/*
 * On Start, waits one second, then loops through random waits for as long as the object stays
 * active in the hierarchy.
 */
using UnityEngine;
using System.Collections;

public class Battle_Nebula : MonoBehaviour
{
	public int NebulaType;
	
	void Start()
	{
		StartCoroutine( "FlashNebula" );
	}
	
	IEnumerator FlashNebula()
	{
		yield return new WaitForSeconds( 1 );
		
		while( gameObject.activeInHierarchy )
		{
			yield return new WaitForSeconds( Random.Range( .5f, 2f ) );
			yield return new WaitForSeconds( Random.Range( .21f, .315f ) );
		}
	}
}
