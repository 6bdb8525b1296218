/*
 * Runs a ship's exit jump. It plays jumpCharge and waits for it to end, then tweens the parent
 * 10000 units forward at speed 1000 and plays jumpExecute. The parent is destroyed 2 s into that
 * 10 s move.
 */
using UnityEngine;
using System.Collections;

public class Battle_HyperspaceJump : MonoBehaviour
{
	public AudioClip jumpCharge;
	public AudioClip jumpExecute;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine("HyperJump");
	}
	
	IEnumerator HyperJump()
	{		
		GetComponent<AudioSource>().clip = jumpCharge;
		if(Player.Local.SoundEffects)
			GetComponent<AudioSource>().Play();
		
		// This polls isPlaying every frame, so if sound effects are off the clip never starts and
		// the loop ends at once.
		while(GetComponent<AudioSource>().isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
		
		iTween.MoveTo(transform.parent.gameObject,
		              iTween.Hash("position",transform.parent.position + transform.parent.forward * 10000,
		             "speed",1000,
		             "oncomplete","OnHyperspaceComplete",
		             "oncompletetarget",gameObject));
		
		GetComponent<AudioSource>().clip = jumpExecute;
		if(Player.Local.SoundEffects)
			GetComponent<AudioSource>().Play();
		
		yield return new WaitForSeconds(2);
		Destroy(transform.parent.gameObject);
	}
}
