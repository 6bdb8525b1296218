/*
 * Each time it is enabled, it plays jumpCharge, waits 4 s, then tweens the parent Battle_Ship to
 * its MovementTarget over 2 s. It then plays jumpExecute and deactivates itself, and OnDisable
 * stops the coroutine.
 */
using UnityEngine;
using System.Collections;

public class Battle_Microjump : MonoBehaviour
{
	public AudioClip jumpCharge;
	public AudioClip jumpExecute;
	private Battle_Ship parentShip;
	
	void OnEnable()
	{
		StartCoroutine("HyperJump");
	}
	void OnDisable()
	{
		StopCoroutine("HyperJump");
	}
	
	
	IEnumerator HyperJump ()
	{
		NGUITools.PlaySound(jumpCharge);
		Battle_Ship parentShip = transform.parent.GetComponent<Battle_Ship>();
		
		yield return new WaitForSeconds(4);
		
		if(parentShip == null) 
		{
			Debug.Log ("No ship");
			yield break;
		}
		
		iTween.MoveTo(parentShip.gameObject,parentShip.MovementTarget.Value,2);
  		NGUITools.PlaySound(jumpExecute);
		this.gameObject.SetActive(false);
	}
}
