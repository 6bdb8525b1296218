/*
 * After 6 seconds enabled, blinks flashLabel, 2 seconds on and 0.5 off, while the page stays
 * active; the coroutine is started by name so OnDisable can stop it.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page1 : MonoBehaviour {

	public UILabel flashLabel;



	void OnEnable() {
		StartCoroutine ("Flash");
	}

	void OnDisable() {
		StopCoroutine ("Flash");
	}

	IEnumerator Flash() {
		yield return new WaitForSeconds(6);

		while (gameObject.activeInHierarchy) {
			flashLabel.gameObject.SetActive(true);
			yield return new WaitForSeconds(2);
			flashLabel.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}
}
