/// <summary>
/// Drives the ship-abilities panel during planning. Each ability control shows only when the local
/// ship's weight reaches its Config threshold and charges remain, and RefreshUI recomputes that
/// visibility, the quantity labels and the tick marks from the local ship and player. A click
/// either opens a popup (airstrike, disruptor, scan), whose close handler reports or applies the
/// outcome, or sets a ship flag directly (defense regen, repair bots, micro-jump). The handlers
/// queue crew messages on the planning panel through BattleUI.Instance and call RefreshUI so the
/// panel follows the new state.
/// </summary>
public class BattleUI_Abilities : UnityEngine.MonoBehaviour {
	public UIButton scan;
	public UIButton airstrike;
	public UIButton microJump;
	public UIButton disruptor;

	public UIToggle defenseRegen;
	public UIToggle repairBots;
	
	public UISprite airstrikeTick;
	public UISprite microjumpTick;
	public UISprite disruptorTick;
	
	public UILabel scanQuantity;
	public UILabel airstrikeQuantity;
	public UILabel disruptorQuantity;
	public UILabel microjumpQuantity;
	public UILabel repairBotsQuantity;
	public UILabel defenseRegenQuantity;
	
	public UILabel noAbilities;
	
	public UnityEngine.GameObject[] hideWhenNoAbilities;
	
	public UIGrid grid;
	
	public BattleUI_AirstrikePopup AirstrikePopup;
	public BattleUI_DisruptorPopup DisruptorPopup;
	public BattleUI_ScanPopup ScanPopup;
	public BattleUI_HostileTag enemyShipTag;
	
	private void Start () {
		UIEventListener.Get(disruptor.gameObject).onClick += OnDisruptorClick;
		UIEventListener.Get(airstrike.gameObject).onClick += OnAirstrikeClick;
		UIEventListener.Get(scan.gameObject).onClick += OnScanClick;
		UIEventListener.Get(defenseRegen.gameObject).onClick += OnDefenseRegenClick;
		UIEventListener.Get(microJump.gameObject).onClick += OnMicroJumpClick;
		UIEventListener.Get(repairBots.gameObject).onClick += OnRepairBotsClick;
		
		// The popups are reached through their MenuUI_Popup component, so each popup object must
		// carry one.
		DisruptorPopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnDisruptorClose;
		AirstrikePopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnAirstrikeClose;
		ScanPopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnScanClosed;
	}
	
	private void OnEnable () {
		// Local data is verified before RefreshUI reads the player's charge counts.
		Utilities.VerifyLocalData();
		RefreshUI();
		
		var ship = Battle.Instance.LocalShip;
		// Toggle states are reloaded from the ship each time the panel is enabled rather than kept
		// from the last showing.
		defenseRegen.value = ship.DefenseRegen;
		repairBots.value = ship.HealthRegen;

		// Below Utilities.FrigateWeight the no-abilities label shows and every object in
		// hideWhenNoAbilities is hidden; at or above it the reverse, so only one side is active.
		noAbilities.gameObject.SetActive(ship.ShipData.Weight < Utilities.FrigateWeight);
		foreach (var go in hideWhenNoAbilities) {
			go.SetActive(ship.ShipData.Weight >= Utilities.FrigateWeight);
		}
	}

	public void RefreshUI () {
		var ship = Battle.Instance.LocalShip;
		
		//scan
		scan.gameObject.SetActive(ship.ShipData.Weight >= Config.DeepScanWeight && !ship.PerformsScan && (Player.Local.Scans > 0 || ship.ShipData.Scans > 0));
		scanQuantity.text = (Player.Local.Scans + ship.ShipData.Scans).ToString();
		
		//airstrike
		airstrike.gameObject.SetActive(ship.ShipData.Weight >= Config.AirstrikeWeight && ship.CanAirstrike && (Player.Local.Airstrikes > 0 || ship.ShipData.Airstrikes > 0));
		// The tick marks an airstrike chosen in the popup, and it also requires CanAirstrike.
		airstrikeTick.gameObject.SetActive(ship.CanAirstrike && ship.PerformsAirstrike);
		airstrikeQuantity.text = (Player.Local.Airstrikes + ship.ShipData.Airstrikes).ToString();
		
		//regenerate
		defenseRegen.gameObject.SetActive(ship.ShipData.Weight >= Config.DefenseRestoreWeight && ship.ShipData.DReg > 0);
		defenseRegenQuantity.text = ship.ShipData.DReg.ToString();
		
		//repairbots
		repairBots.gameObject.SetActive(ship.ShipData.Weight >= Config.RepairBotsWeight && ship.ShipData.Rbots > 0);
		repairBotsQuantity.text = ship.ShipData.Rbots.ToString();
		
		//disruptor
		disruptor.gameObject.SetActive(ship.ShipData.Weight >= Config.DisruptorWeight && ship.ShipData.Disruptors > 0);
		disruptorTick.gameObject.SetActive(ship.PerformsDisrupt);
		// While the button is disabled the label reads CHRG instead of the count; micro-jump below
		// does the same.
		disruptorQuantity.text = (disruptor.isEnabled) ? ship.ShipData.Disruptors.ToString() : "CHRG";
		
		//microjump
		microJump.gameObject.SetActive(ship.ShipData.Weight >= Config.MicroJumpWeight && ship.ShipData.MJumps > 0);
		microjumpTick.gameObject.SetActive(ship.PerformsMicroJump);
		microjumpQuantity.text = (microJump.isEnabled) ? ship.ShipData.MJumps.ToString() : "CHRG";
		
		// Asks the grid to lay its children out again so the layout follows the controls shown or
		// hidden above.
		grid.repositionNow = true;
	}
	
	private void OnAirstrikeClick (UnityEngine.GameObject obj) {
		AirstrikePopup.gameObject.SetActive(true);
	}
	
	private void OnDisruptorClick (UnityEngine.GameObject obj) {
		DisruptorPopup.gameObject.SetActive(true);
	}
	
	private void OnScanClick (UnityEngine.GameObject obj) {
		ScanPopup.gameObject.SetActive(true);	
	}
	
	private void OnDefenseRegenClick (UnityEngine.GameObject obj) {
		var ship = Battle.Instance.LocalShip;
		if (defenseRegen.value) {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Outer defenses will be boosted after combat, Sir.");
		} else {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Outer defenses regeneration disabled.");
		}
		
		// The player flag stores the inverse of the toggle, so an on toggle writes false to
		// DisableAutoRegen, while the ship flag takes the toggle value itself.
		Player.Local.UsefulBools[(int)Player.UsefulBooleans.DisableAutoRegen] = !defenseRegen.value;
		ship.DefenseRegen = defenseRegen.value;
		RefreshUI();
	}
	
	private void OnRepairBotsClick (UnityEngine.GameObject obj) {
		var ship = Battle.Instance.LocalShip;
		if (repairBots.value) {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Repair bots are standing by Sir.");
		} else {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Repair bots cancelled.");
		}
		
		// Same inverse pattern as defense regen, using DisableAutoRepair.
		Player.Local.UsefulBools[(int)Player.UsefulBooleans.DisableAutoRepair] = !repairBots.value;
		ship.HealthRegen = repairBots.value;
		RefreshUI();
	}
	
	private void OnMicroJumpClick (UnityEngine.GameObject obj) {
		var ship = Battle.Instance.LocalShip;
		// Unlike the toggles, this flips the ship flag itself, and it refreshes the movement area
		// as well as this panel.
		ship.PerformsMicroJump = !ship.PerformsMicroJump;
		if (ship.PerformsMicroJump) {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Micro-jump system charging, awaiting your coordinates.");
		} else {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Micro-jump is standing down.");
		}
		BattleUI.Instance.movementArea.RefreshUI();
		RefreshUI();
	}
	
	private void OnDisruptorClose () {
		var ship = Battle.Instance.LocalShip;
		if (ship.PerformsDisrupt) {
			// Changes no state; it only reports PerformsDisrupt and NextDisrupt as they stand
			// after the popup closes.
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Disruptor charged, targetting their " + ship.NextDisrupt.ToString());
		} else {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Disruptor standing down.");
		}
		RefreshUI();
	}
	
	private void OnAirstrikeClose () {
		var ship = Battle.Instance.LocalShip;
		// When neither PerformsAirstrike nor CanAirstrike holds, no message is queued.
		if (ship.PerformsAirstrike) {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Friendly " + ship.NextAirstrike.ToString() + " airstrike called in!");
		} else if (ship.CanAirstrike) {
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Friendly " + ship.NextAirstrike.ToString() + " airstrike cancelled, Captain.");
		}
		RefreshUI();
	}
	
	private void OnScanClosed () {
		var ship = Battle.Instance.LocalShip;
		// A scan is queued only on Ok and only if none is queued already, so closing with Ok again
		// spends nothing more.
		if (ScanPopup.GetComponent<MenuUI_Popup>().Result == MenuUI_Popup.CloseReason.Ok && !ship.PerformsScan) {
			Battle.Instance.LocalShip.PerformsScan = true;
			
			// The player's pool is spent before the ship's. With 0 player and 2 ship scans, the
			// ship count drops to 1 and is synced as "Scans" on the ship data.
			if (Player.Local.Scans > 0) {
				Player.Local.Scans--;
				if (Player.Local.Scans < 0) Player.Local.Scans = 0;
				Utilities.SyncParameter(Player.Local, "Scans", Player.Local.Scans.ToString());
			} else 	if (ship.ShipData.Scans > 0) {
				ship.ShipData.Scans--;
				if (ship.ShipData.Scans < 0) ship.ShipData.Scans = 0;
				Utilities.SyncParameter(ship.ShipData, "Scans", ship.ShipData.Scans.ToString());
			}
			enemyShipTag.RefreshUI();
			BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Scan reports coming in, Sir.");
		}
		RefreshUI();
	}
}
