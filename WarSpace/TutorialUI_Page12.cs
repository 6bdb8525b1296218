/*
 * Runs combat rounds one after another until the hostile ship is destroyed. Enabling the page
 * starts a round at once, and CheckState watches the local ship animator to return to planning
 * after each round, or to advance the tutorial once the hostile hull reaches zero. ChangeToCombat
 * and ChangeToPlanning swap the camera phase and show either the combat display or the planning
 * controls, and the play button starts the next round.
 */
using UnityEngine;
using System.Collections;

public class TutorialUI_Page12 : MonoBehaviour {

	public UIButton playButton;

	public Battle_MovementArea movementArea;

	public BattleUI_InProgress2 inProgress;

	public GameObject[] anchors;

	public Battle_Camera battleCamera;

	void Start () {
		UIEventListener.Get (playButton.gameObject).onClick += OnPlayClick;
	}

	void OnPlayClick(GameObject obj) {
		ChangeToCombat ();
	}

	void ChangeToCombat() {
		// The hostile attack is chosen from the local defence: Shield brings Laser, Armour brings
		// Cannon, and any other defence brings Missile.
		Battle_ShipAnimator localAnimator = Tutorial.Instance.LocalShip.GetComponent<Battle_ShipAnimator> ();
		Battle_ShipAnimator hostileAnimator = Tutorial.Instance.HostileShip.GetComponent<Battle_ShipAnimator> ();

		//animate result
		if (Tutorial.Instance.LocalShip.NextDefence == Battle_Ship.Defence.Shield) {
			Tutorial.Instance.HostileShip.NextAttack = Battle_Ship.Weapon.Laser;
		}
		else if (Tutorial.Instance.LocalShip.NextDefence == Battle_Ship.Defence.Armour) {
			Tutorial.Instance.HostileShip.NextAttack = Battle_Ship.Weapon.Cannon;
		}
		else {
			Tutorial.Instance.HostileShip.NextAttack = Battle_Ship.Weapon.Missile;
		}
		// Setting both animators to Animating starts the round; CheckState later sees the change
		// back to false.
		localAnimator.Animating = true;
		hostileAnimator.Animating = true; 

		inProgress.gameObject.SetActive(true);
		// The Tutorial's camera reference is activated here, while this page's own camera
		// reference is switched to the combat phase.
		Tutorial.Instance.battleCamera.Active = true;
		battleCamera.ChangeToPhase (Battle.Phase.Combat);
		playButton.gameObject.SetActive(false);
		movementArea.gameObject.SetActive(false);

		inProgress.gameObject.SetActive(true);

		foreach(GameObject go in anchors) {
			go.SetActive(false);
		}

		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive(false);
		}
	}

	void ChangeToPlanning() {
		Tutorial.Instance.battleCamera.Active = false;
		// Refreshes the damage and defence figures before the player plans the next round.
		Tutorial.Instance.RefreshUI();
		battleCamera.ChangeToPhase (Battle.Phase.Planning);

		playButton.gameObject.SetActive(true);
		movementArea.gameObject.SetActive(true);

		inProgress.gameObject.SetActive(false);

		foreach(GameObject go in anchors) {
			go.SetActive(true);
		}

		foreach (Battle_DefenceThird a in Tutorial.Instance.LocalShip.DefenseThirds) {
			a.gameObject.SetActive(true);
		}
	}

	void OnEnable () {
		// ChangeToCombat runs before the coroutine starts, so CheckState first reads Animating as
		// true and the first change it detects is the round ending.
		ChangeToCombat ();
		StartCoroutine ("CheckState");
	}

	IEnumerator CheckState() {
		Battle_ShipAnimator localAnimator = Tutorial.Instance.LocalShip.GetComponent<Battle_ShipAnimator> ();

		bool lastState = localAnimator.Animating;

		while (gameObject.activeInHierarchy) {
			yield return new WaitForSeconds(1);

			if (lastState != localAnimator.Animating) {
				lastState = localAnimator.Animating;
				// After a change it waits one more second and reads the state again. If Animating
				// is true, combat restarts after 3 seconds. If the hostile hull is at or below
				// zero, the destruction plays for 11 seconds and the tutorial advances. Otherwise
				// planning returns after 3 seconds.
				yield return new WaitForSeconds(1);
				if (localAnimator.Animating == true) {
					yield return new WaitForSeconds(3);
					ChangeToCombat ();
				}
				else if (Tutorial.Instance.HostileShip.HullIntegrity <= 0) {
					battleCamera.Active = false;
					Tutorial.Instance.inProgress.gameObject.SetActive(false);
					Tutorial.Instance.HostileShip.BeginDestroyShipAnimation ();
					yield return new WaitForSeconds (11);
					Tutorial.Instance.OnPageClick (this.gameObject);
				}
				else {
					yield return new WaitForSeconds (3);
					ChangeToPlanning ();
				}
			}
		}
	}
}
