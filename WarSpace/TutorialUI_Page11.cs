/*
 * On enable, shows the anchors, movement area and play button and subscribes to the button; a play
 * click hides the movement area and advances the tutorial.
 */
using UnityEngine;

public class TutorialUI_Page11 : MonoBehaviour {

	public UIButton playButton;

	public Battle_MovementArea movementArea;

	public GameObject[] anchors;

	void OnPlayClick(GameObject obj) {
		movementArea.gameObject.SetActive(false);
		Tutorial.Instance.OnPageClick(this.gameObject);
	}

	void OnEnable () {
		foreach(GameObject go in anchors) {
			go.SetActive(true);
		}

		movementArea.gameObject.SetActive(true);
		playButton.gameObject.SetActive (true);
		UIEventListener.Get (playButton.gameObject).onClick += OnPlayClick;
	}

	void OnDisable() {
		// Unsubscribing here keeps repeated enables from stacking handlers on the button.
		UIEventListener.Get (playButton.gameObject).onClick -= OnPlayClick;
	}
}
