/*
 * On enable, shows the anchor objects and starts two blinks while the page is active: the enemy
 * health bar at once, and flashLabel after 10 seconds, each 2 seconds on and 0.5 off.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page10 : MonoBehaviour {

	public GameObject enemyHealthbar;
	public GameObject[] anchors;

	public UILabel flashLabel;

	void OnEnable() {
		StartCoroutine ("Flash");
		StartCoroutine("Flash2");

		foreach(GameObject go in anchors) {
			go.SetActive(true);
		}
	}

	void OnDisable() {
		StopCoroutine ("Flash");
		StopCoroutine("Flash2");
		// A blink can be stopped during its off phase, so the health bar is forced back on when
		// the page goes away.
		enemyHealthbar.SetActive(true);
	}

	IEnumerator Flash2() {
		
		while (gameObject.activeInHierarchy) {
			enemyHealthbar.SetActive(true);
			yield return new WaitForSeconds(2);
			enemyHealthbar.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}

	IEnumerator Flash() {
		yield return new WaitForSeconds(10);
		
		while (gameObject.activeInHierarchy) {
			flashLabel.gameObject.SetActive(true);
			yield return new WaitForSeconds(2);
			flashLabel.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}

}
