/*
 * Drives a scripted tutorial battle. It keeps one static Instance that the page scripts use, shows
 * an ordered list of pages one at a time, and moves to the next page whenever a page is clicked or
 * a page calls OnPageClick itself. Start gives the local and hostile ships fixed stats, wires each
 * ship animator to both ships, and starts a once-a-second poll that counts finished combat rounds.
 * RefreshUI recomputes the weapon damage and defence percentage labels from the ships' current
 * state.
 */
using UnityEngine;
using System.Collections;

public class Tutorial : MonoBehaviour {

	public BattleUI_InProgress2 inProgress;
	public UIButton exitButton; 

	int selectedIndex = 0;

	public TutorialUI_Page[] OrderedPages;

	public Battle_Ship LocalShip;
	public Battle_Ship HostileShip;

	public Battle_Camera battleCamera;

	void Awake() {
		// Set in Awake so the page scripts can reach this object through Instance from their Start
		// methods and click handlers.
		Instance = this;
	}

	void OnDestroy() {
		// Cleared on destroy; the OnDisable handlers of several pages check for null and skip
		// their work once this object has gone.
		Instance = null;
	}

	public static Tutorial Instance { get; private set; }

	void Start() {
		for (int i = 0; i < OrderedPages.Length; i++) {
			// Every page's click advances the tutorial, and only entry 0 starts visible, so
			// OrderedPages must hold at least one page.
			UIEventListener.Get(OrderedPages[i].gameObject).onClick += OnPageClick;
			OrderedPages[i].gameObject.SetActive(false);
		}
		OrderedPages[0].gameObject.SetActive(true);


		HostileShip.MovementTarget = new Vector3(-30, -120, 759);


		Ship localShipInfo = new Ship ();
		localShipInfo.Shield = 5;
		localShipInfo.Armour = 5;
		localShipInfo.PD = 5;
		localShipInfo.Laser = 9;
		localShipInfo.Cannon = 9;
		localShipInfo.Missile = 9;
		localShipInfo.HullIntegrity = 25;
		localShipInfo.Thrusters = 7;
		localShipInfo.Engine = 7;
		LocalShip.ShipData = localShipInfo;

		Ship hostileShipInfo = new Ship ();
		hostileShipInfo.Shield = 2;
		hostileShipInfo.Armour = 2;
		hostileShipInfo.PD = 2;
		hostileShipInfo.Laser = 3;
		hostileShipInfo.Cannon = 3;
		hostileShipInfo.Missile = 3;
		hostileShipInfo.HullIntegrity = 10;
		HostileShip.ShipData = hostileShipInfo;


		// Two of the local ship's defence markers start hidden; the defence choice page
		// reactivates every marker when a defence is clicked.
		Instance.LocalShip.DefenseThirds [0].gameObject.SetActive (false);
		Instance.LocalShip.DefenseThirds [1].gameObject.SetActive (false);

		StartCoroutine ("CheckState");

		RefreshUI();

		Battle_ShipAnimator localAnimator = LocalShip.GetComponent<Battle_ShipAnimator> ();
		Battle_ShipAnimator hostileAnimator = HostileShip.GetComponent<Battle_ShipAnimator> ();

		// Each animator gets its own ship as me and the other ship as them, plus both ships by
		// role.
		hostileAnimator.inProgress = inProgress;
		localAnimator.inProgress = inProgress;

		hostileAnimator.me = HostileShip;
		localAnimator.me = LocalShip;

		hostileAnimator.them = LocalShip;
		localAnimator.them = HostileShip;

		localAnimator.localShip = LocalShip;
		localAnimator.hostileShip = HostileShip;


		hostileAnimator.localShip = LocalShip;
		hostileAnimator.hostileShip = HostileShip;

		// The exit button leaves the tutorial by loading the scene named menus.
		UIEventListener.Get (exitButton.gameObject).onClick += (GameObject o) => {
			Application.LoadLevel("menus");
		};
	}
	
	public void OnPageClick(GameObject obj) {
		// Hides whatever object was passed in, normally the current page, then shows the next page
		// by index; once the index passes the last page nothing more is shown.
		obj.gameObject.SetActive(false);
		selectedIndex ++;
		if (selectedIndex < OrderedPages.Length) {
			OrderedPages[selectedIndex].gameObject.SetActive(true);
		}
	}



	public ToggleExtender laser;
	public ToggleExtender cannon;
	public ToggleExtender missile;


	public ToggleExtender shield;
	public ToggleExtender armour;
	public ToggleExtender pointDefense;


	public UILabel roundLabel;
	public void RefreshUI() {

		// AttackDamage's ref output is not read here, so one throwaway variable serves all three
		// calls; each damage figure is shown with one decimal place.
		int ignoreInt = 0;
		laser.info.text = Battle.AttackDamage (Battle_Ship.Weapon.Laser, LocalShip, HostileShip, ref ignoreInt).ToString ("0.0");
		cannon.info.text = Battle.AttackDamage (Battle_Ship.Weapon.Cannon, LocalShip, HostileShip, ref ignoreInt).ToString ("0.0");
		missile.info.text = Battle.AttackDamage (Battle_Ship.Weapon.Missile, LocalShip, HostileShip, ref ignoreInt).ToString ("0.0");


		// Each percentage divides the sum of the two strength entries by twice the stat. With
		// Shield set to 5 in Start the divisor is 10, so strengths of 4 and 3.5 show 75%. A stat
		// of 0 makes this a float division by zero, which gives an infinite or NaN ratio rather
		// than an exception.
		float shieldStrength = LocalShip.ShieldStrength [0] + LocalShip.ShieldStrength [1];
		shield.info.text = (shieldStrength / (LocalShip.ShipData.Shield * 2)).ToString ("0%");

		float armourStrength = LocalShip.ArmourStrength [0] + LocalShip.ArmourStrength [1];
		armour.info.text = (armourStrength / (LocalShip.ShipData.Armour * 2)).ToString ("0%");

		float pdStrength = LocalShip.PointDefenseStrength [0] + LocalShip.PointDefenseStrength [1];
		pointDefense.info.text = (pdStrength / (LocalShip.ShipData.PD * 2)).ToString ("0%");

		// Every defence marker is pointed at the currently chosen defence and redrawn.
		foreach (Battle_DefenceThird d in LocalShip.DefenseThirds) {
			d.defense = LocalShip.NextDefence;
			d.Refresh ();
		}
	}

	IEnumerator CheckState(){
		// Polls once a second instead of every frame. A round counts when Animating goes from true
		// to false, so starting from Round 0 the first finished animation shows Round 1. A change
		// that flips back within one second is not seen.
		Battle_ShipAnimator localAnimator = Instance.LocalShip.GetComponent<Battle_ShipAnimator> ();

		bool lastState = localAnimator.Animating;

		while (true) {
			yield return new WaitForSeconds(1);

			if (lastState != localAnimator.Animating) {
				lastState = localAnimator.Animating;
				if (localAnimator.Animating == false) {
					Round ++;
					roundLabel.text = "Round " + Round.ToString();

				}
			}
		}
	}

	int Round = 0;

	public GameObject[] MinorExplosions;
	public GameObject MajorExplosion;

	static UIEventListener.VoidDelegate hp;
}
