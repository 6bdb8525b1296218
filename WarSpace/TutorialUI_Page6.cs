/*
 * Runs the defence choice page. Each toggle click shows every defence marker on the local ship set
 * to the clicked defence. When that toggle is on, the click also records the ship's next defence,
 * refreshes the tutorial's figures and swaps the narration for that defence's clip. The first
 * click that leaves any toggle on changes the prompt and enables this page's collider so a tap can
 * advance. The prompt starts blinking 2 seconds after the page is enabled.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page6 : MonoBehaviour {

	public GameObject defenses;
	public GameObject detalObject;
	public UILabel detailLabel;
	public GameObject chooseObject;
	public UILabel chooseLabel;
	
	public UIToggle shield;
	public UIToggle armour;
	public UIToggle pointDefense;
	
	public AudioClip shieldAudio;
	public AudioClip armourAudio;
	public AudioClip pdAudio;

	void Start() {
		UIEventListener.Get (shield.gameObject).onClick += OnShieldClick;
		UIEventListener.Get (armour.gameObject).onClick += OnArmourClick;
		UIEventListener.Get (pointDefense.gameObject).onClick += OnPointDefenseClick;
		// The defence toggles are shown as soon as the component starts rather than after a delay.
		defenses.SetActive(true);
	}
	
	void OnEnable() {
		chooseObject.gameObject.SetActive(false);
		StartCoroutine ("Flash");
	}
	
	void OnDisable() {
		// Returns early during teardown, when Tutorial has already been destroyed and Instance is
		// null.
		if (Tutorial.Instance == null) {
			return;
		}

		chooseObject.gameObject.SetActive(false);
		StopCoroutine ("Flash");
	}
	
	/// <summary>
	/// Set once by the first click that leaves any toggle on; later clicks keep the changed prompt.
	/// </summary>
	bool promptFlashing = false;
	
	void OnShieldClick(GameObject obj) {

		// The markers are set before the toggle value is checked, so they follow the clicked
		// defence even when the click turns the toggle off; this also reactivates the two markers
		// Tutorial.Start hid.
		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive (true);
			a.defense = Battle_Ship.Defence.Shield;
		}

		detalObject.SetActive(true);

		if (shield.value) {
			detailLabel.text = "You've chosen Shields.\n\nShields defend against Laser attacks.";
			Tutorial.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Shield;
			// RefreshUI reassigns every marker from NextDefence and recomputes the defence
			// percentages, so it must come after NextDefence is set.
			Tutorial.Instance.RefreshUI();

			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			// The clip replaces the narration only when the page holds an audio source and is
			// active, and the new source is kept so TutorialUI_Page can stop it.
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(shieldAudio);
			}
		}
		
		if (shield.value || armour.value || pointDefense.value) {
			if (!promptFlashing) {
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}
	
	void OnArmourClick(GameObject obj) {
		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive (true);
			a.defense = Battle_Ship.Defence.Armour;
		}
		
		detalObject.SetActive(true);


		if (armour.value) {
			detailLabel.text = "You've chosen Armour.\n\nArmour defends against Cannon attacks.";
			Tutorial.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Armour;
			Tutorial.Instance.RefreshUI();

			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(armourAudio);
			}
		}
		
		if (shield.value || armour.value || pointDefense.value) {
			if (!promptFlashing) {
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}
	
	void OnPointDefenseClick(GameObject obj) {
		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive (true);
			a.defense = Battle_Ship.Defence.PointDefense;
		}
		
		detalObject.SetActive(true);


		if (pointDefense.value) {
			detailLabel.text = "You've chosen Point Defenses.\n\nPoint Defenses defend against Missile attacks.";
			Tutorial.Instance.LocalShip.NextDefence = Battle_Ship.Defence.PointDefense;
			Tutorial.Instance.RefreshUI();

			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(pdAudio);
			}
		}
		
		if (shield.value || armour.value || pointDefense.value) {
			if (!promptFlashing) {
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}
	
	IEnumerator Flash() {
		yield return new WaitForSeconds(2);
		
		while (gameObject.activeInHierarchy) {
			chooseObject.SetActive(true);
			yield return new WaitForSeconds(2);
			chooseObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}
}
