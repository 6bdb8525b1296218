/*
 * Runs the movement tutorial page. After 7 seconds it activates the movement area and blinks a
 * touch prompt while the page is active. The first tap or drag on the area changes the label,
 * hides the hand icon and enables this page's collider so a tap on the page can advance the
 * tutorial.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page7 : MonoBehaviour {

	public Battle_MovementArea movementArea;

	public GameObject touchPrompt;
	public GameObject handIcon;
	public UILabel touchLabel;

	void Start() {
		UIEventListener.Get (movementArea.gameObject).onClick += OnMovementAreaClick;
		UIEventListener.Get (movementArea.gameObject).onDrag += OnMovementAreaDrag;
	}

	void OnEnable() {
		StartCoroutine ("Flash");
		touchPrompt.gameObject.SetActive(false);
	}

	void OnDisable() {
		// Skips cleanup during teardown, once Tutorial has been destroyed.
		if (Tutorial.Instance == null) {
			return;
		}

		StopCoroutine ("Flash");
		touchPrompt.gameObject.SetActive(false);
	}

	IEnumerator Flash() {
		yield return new WaitForSeconds(7);
		movementArea.gameObject.SetActive(true);
		
		while (gameObject.activeInHierarchy) {
			touchPrompt.SetActive(true);
			yield return new WaitForSeconds(2);
			touchPrompt.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}


	void OnMovementAreaDrag(GameObject obj, Vector2 vec2) {
		touchLabel.text = "Tap above when ready to proceed";
		handIcon.gameObject.SetActive(false);
		GetComponent<Collider>().enabled = true;
	}

	void OnMovementAreaClick(GameObject obj) {
		touchLabel.text = "Tap above when ready to proceed";
		handIcon.gameObject.SetActive(false);
		GetComponent<Collider>().enabled = true;
	}
}
