/*
 * Destroys its object after roughly 1.5 seconds of frame time.
 */
using UnityEngine;

public class Battle_Armor : MonoBehaviour {
	private float Lifetime =  1.5f;
	void Update () {
		if(Lifetime > 0) {
			Lifetime -= Time.deltaTime;
		} else {
			Destroy(gameObject);	
		}
	}
}
