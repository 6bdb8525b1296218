/*
 * Runs the weapon choice page. After 15 seconds it reveals the weapon toggles and blinks a prompt.
 * Each toggle click that leaves its toggle on records that weapon as the local ship's next attack,
 * shows its description and swaps the page narration for the weapon's clip. The first click that
 * leaves any toggle on changes the prompt text and enables this page's collider, so taps on the
 * page can register as clicks, which for an ordered page advance the tutorial.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page5 : MonoBehaviour {

	public GameObject weapons;
	public UILabel detailLabel;
	public GameObject chooseObject;
	public UILabel chooseLabel;

	public UIToggle laser;
	public UIToggle cannon;
	public UIToggle missile;

	public AudioClip laserAudio;
	public AudioClip cannonAudio;
	public AudioClip missileAudio;

	void Start() {
		UIEventListener.Get (laser.gameObject).onClick += OnLaserClick;
		UIEventListener.Get (cannon.gameObject).onClick += OnCannonClick;
		UIEventListener.Get (missile.gameObject).onClick += OnMissileClick;
	}

	void OnEnable() {
		chooseObject.SetActive(false);
		StartCoroutine ("Flash");
	}

	void OnDisable() {
		StopCoroutine ("Flash");
		chooseObject.SetActive(false);
	}

	/// <summary>
	/// Set by the first click that leaves any toggle on and not reset here, so the prompt change
	/// and collider enable happen once per component.
	/// </summary>
	bool promptFlashing = false;

	void OnLaserClick(GameObject obj) {
		if (laser.value) {
			detailLabel.text = "You've chosen Lasers.\n\nLasers are powerful short-ranged weapons but are countered by Shields.";
			Tutorial.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Laser;

			// The weapon clip replaces the narration only when the page holds an audio source and
			// is active; storing the new source back in src lets TutorialUI_Page stop it when the
			// page is hidden.
			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(laserAudio);
			}
		}

		if (laser.value || cannon.value || missile.value) {
			if (!promptFlashing) {
				chooseObject.SetActive(false);
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}

	void OnCannonClick(GameObject obj) {
		if (cannon.value) {
			detailLabel.text = "You've chosen Cannons.\n\nCannons are powerful mid-ranged weapons but are countered by Armour.";
			Tutorial.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Cannon;

			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(cannonAudio);
			}
		}

		if (laser.value || cannon.value || missile.value) {
			if (!promptFlashing) {
				chooseObject.SetActive(false);
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}

	void OnMissileClick(GameObject obj) {
		if (missile.value) {
			detailLabel.text = "You've chosen Missiles.\n\nMissiles are powerful long-ranged weapons but are countered by Point Defenses.";
			Tutorial.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Missile;

			TutorialUI_Page page = GetComponent<TutorialUI_Page>();
			if (page.src != null && gameObject.activeInHierarchy) {
				page.src.Stop();
				page.src = NGUITools.PlaySound(missileAudio);
			}
		}

		if (laser.value || cannon.value || missile.value) {
			if (!promptFlashing) {
				chooseObject.SetActive(false);
				chooseLabel.text = "Choose another or tap above when ready to proceed";
				promptFlashing = true;
				GetComponent<Collider>().enabled = true;
			}
		}
	}


	IEnumerator Flash() {
		// The toggles stay hidden for the first 15 seconds; OnEnable and OnDisable both hide the
		// prompt, so a page shown again starts without it.
		yield return new WaitForSeconds(15);

		weapons.SetActive(true);
		
		while (gameObject.activeInHierarchy) {
			chooseObject.SetActive(true);
			yield return new WaitForSeconds(2);
			chooseObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}
	
}
