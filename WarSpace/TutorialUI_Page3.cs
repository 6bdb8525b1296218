/*
 * On enable, switches the battle camera to the planning phase. After 6 seconds it blinks
 * flashLabel, 2 seconds on and 0.5 off, while the page stays active, and OnDisable stops the named
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page3 : MonoBehaviour {

	public Battle_Camera battleCamera;

	public UILabel flashLabel;



	void OnEnable() {
		battleCamera.ChangeToPhase (Battle.Phase.Planning);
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
