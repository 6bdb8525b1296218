/*
 * Runs the start-battle page, where the play button calls OnClick and then Tutorial.OnPageClick,
 * in subscription order. OnClick switches the camera to combat and deactivates this page. The
 * OnDisable that follows picks the hostile attack from the local defence, starts both ship
 * animators, shows the in-progress display and activates the tutorial's camera.
 */
using UnityEngine;

public class TutorialUI_Page8 : MonoBehaviour {

	public Battle_Camera battleCamera;

	public GameObject anchor;
	public UIButton playButton;

	public BattleUI_InProgress2 inProgress;

	public GameObject[] anchors;

	void OnEnable() {
		UIEventListener.Get (playButton.gameObject).onClick += OnClick;
		// OnPageClick receives the play button's object, so it hides the button and advances the
		// page index.
		UIEventListener.Get (playButton.gameObject).onClick += Tutorial.Instance.OnPageClick;
		anchor.SetActive(true);
	}

	void OnClick(GameObject obj) {
		battleCamera.ChangeToPhase(Battle.Phase.Combat);
		this.gameObject.SetActive (false);

		foreach(GameObject go in anchors) {
			go.SetActive(false);
		}
	}

	void OnDisable() {
		if (Tutorial.Instance == null) {
			return;
		}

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
		localAnimator.Animating = true;
		hostileAnimator.Animating = true; 
		
		inProgress.gameObject.SetActive(true);
		Tutorial.Instance.battleCamera.Active = true;
		
		// The handlers are removed while the click is still being dispatched; the delegate already
		// being invoked keeps its handler list, so OnPageClick still runs for this click.
		UIEventListener.Get (playButton.gameObject).onClick -= Tutorial.Instance.OnPageClick;
		UIEventListener.Get (playButton.gameObject).onClick -= OnClick;
	}
}
