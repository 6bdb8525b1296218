/*
 * Hides the defence markers, waits for the animator to stop, then advances the tutorial and
 * returns the camera to the planning phase and inactive.
 */
using System.Collections;
using UnityEngine;

public class TutorialUI_Page9 : MonoBehaviour {

	public Battle_ShipAnimator animator;

	public Battle_Camera battleCamera;

	public GameObject display;

	void OnEnable() {
		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive (false);
		}
		StartCoroutine ("PollForEnd");
	}

	IEnumerator PollForEnd() {
		int seconds = 0;
		yield return new WaitForSeconds (1);
		seconds ++;
		while (animator.Animating) {
			yield return new WaitForSeconds (1);
			seconds ++;
			// Checked once per second; seconds first exceeds 8 at 9, about nine seconds after
			// enabling, which hides the display if the animation is still running.
			if (seconds > 8) {
				display.gameObject.SetActive(false);
			}
		}
		
		Tutorial.Instance.OnPageClick (this.gameObject);
		gameObject.SetActive (false);
		battleCamera.ChangeToPhase (Battle.Phase.Planning);
		battleCamera.Active = false;
	}
}
