/*
 * Plays the optional clip aud while enabled, keeping its source in src so it can be stopped on
 * disable.
 */
using UnityEngine;

public class TutorialUI_Page : MonoBehaviour {

	public AudioClip aud;
	public AudioSource src;

	void OnEnable() {
		if (aud != null) {
			src = NGUITools.PlaySound(aud);
		}
	}

	void OnDisable() {
		if (src != null) {
			src.Stop();
		}
	}

}
