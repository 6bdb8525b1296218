/*
 * Backs the airstrike popup. On enable it shows the combined airstrike count, enables Ok only when
 * charges exist and the ship can airstrike, and loads the weapon toggles from any airstrike
 * already chosen. Toggle changes update the title, and OnClosing writes the choice to the local
 * ship's PerformsAirstrike and NextAirstrike.
 */
using UnityEngine;

public class BattleUI_AirstrikePopup : MonoBehaviour {
	public UIToggle cannonToggle;
	public UIToggle laserToggle;
	public UIToggle missileToggle;
	
	public UILabel quantity;
	public UILabel airstrikeTitle;
	public UILabel damageBoost;
	
	public MenuUI_Popup popup;
	
	private void Start () {
		popup.OnPopupClosing += OnClosing;
		// Letting all three toggles be off is what OnClosing treats as no airstrike.
		cannonToggle.optionCanBeNone = true;
		laserToggle.optionCanBeNone = true;
		missileToggle.optionCanBeNone = true;
		EventDelegate.Add(laserToggle.onChange, OnToggleChange);
		EventDelegate.Add(cannonToggle.onChange, OnToggleChange);
		EventDelegate.Add(missileToggle.onChange, OnToggleChange);
	}
	
	private void OnToggleChange () {
		airstrikeTitle.text = "Airstrike: ";
		// Names the first active toggle in the order laser, cannon, missile, or None if all are
		// off.
		airstrikeTitle.text += (laserToggle.value) ? "Laser" : (cannonToggle.value) ? "Cannon" : (missileToggle.value) ? "Missile" : "None";
	}
	
	private void OnEnable () {
		var ship = Battle.Instance.LocalShip;
		quantity.text = (Player.Local.Airstrikes + ship.ShipData.Airstrikes).ToString();
		popup.OkButton.isEnabled = (Player.Local.Airstrikes > 0 || ship.ShipData.Airstrikes > 0) && Battle.Instance.LocalShip.CanAirstrike;
		
		if (Battle.Instance.LocalShip.PerformsAirstrike) {
			laserToggle.value = (Battle.Instance.LocalShip.NextAirstrike == Battle_Ship.Weapon.Laser);
			cannonToggle.value = (Battle.Instance.LocalShip.NextAirstrike == Battle_Ship.Weapon.Cannon);
			missileToggle.value = (Battle.Instance.LocalShip.NextAirstrike == Battle_Ship.Weapon.Missile);
		} else {
			cannonToggle.value = false;
			laserToggle.value = false;
			missileToggle.value = false;
		}
		// Called directly so the title matches the toggle values just set.
		OnToggleChange();
		
		// The damage is a quarter of the summed weapon stats: 12+8+6=26 gives 6.5, shown with one
		// decimal, while a sum of 40 gives 10, shown with none.
		var dmgVal = (Battle.LocalShipData.Laser + Battle.LocalShipData.Missile + Battle.LocalShipData.Cannon) * 0.25f;
		damageBoost.text = "Damage: ";
		damageBoost.text += (dmgVal < 10) ? dmgVal.ToString("0.0") : dmgVal.ToString("0");
	}
	
	private void OnDestroy () {
		popup.OnPopupClosing -= OnClosing;
	}
	
	private void OnClosing () {
		// On Ok, any active toggle queues an airstrike, with cannon taking precedence over laser,
		// then missile, and no active toggle clears it. Cancel also clears it, and other close
		// reasons leave the ship unchanged.
		if (popup.Result == MenuUI_Popup.CloseReason.Ok && Battle.Instance.LocalShip.CanAirstrike) {
			if (cannonToggle.value || laserToggle.value || missileToggle.value) {
				Battle.Instance.LocalShip.PerformsAirstrike = true;
				Battle.Instance.LocalShip.NextAirstrike = (cannonToggle.value) ? Battle_Ship.Weapon.Cannon : (laserToggle.value) ? Battle_Ship.Weapon.Laser : Battle_Ship.Weapon.Missile;
			} else {
				Battle.Instance.LocalShip.PerformsAirstrike = false;
			}
		} if (popup.Result == MenuUI_Popup.CloseReason.Cancel && Battle.Instance.LocalShip.CanAirstrike) {
			Battle.Instance.LocalShip.PerformsAirstrike = false;
		}
	}
}
