/*
 * Lets the player choose which weapon the disruptors target next round. OnEnable loads the local
 * ship's current choice into three toggles, and OnClosed writes the result back to the ship when
 * the popup closes.
 */
using UnityEngine;

public class BattleUI_DisruptorPopup : MonoBehaviour
{
	public UIToggle cannonToggle;
	public UIToggle laserToggle;
	public UIToggle missileToggle;
    public UILabel quantity;
	public UILabel airstrikeTitle;

	public MenuUI_Popup popup;

	// Use this for initialization
	void Start ()
	{
		popup.OnPopupClosing += OnClosed;
        // Allowing none lets the player switch every toggle off, which clears the disrupt on OK.
        cannonToggle.optionCanBeNone = true;
        laserToggle.optionCanBeNone = true;
        missileToggle.optionCanBeNone = true;

        EventDelegate.Add(laserToggle.onChange, OnToggleChange);
        EventDelegate.Add(cannonToggle.onChange, OnToggleChange);
        EventDelegate.Add(missileToggle.onChange, OnToggleChange);
    }

    void OnToggleChange()
    {
        airstrikeTitle.text = "Disruptors: ";
        // Only one weapon name is shown. If several toggles were on, Laser wins over Cannon, and
        // Cannon wins over Missile.
        airstrikeTitle.text += laserToggle.value ? "Laser" : (cannonToggle.value ? "Cannon" : (missileToggle.value ? "Missile" : "None"));
    }
	
	void OnEnable ()
	{
		Battle_Ship local = Battle.Instance.LocalShip;

        quantity.text = local.ShipData.Disruptors.ToString();
        // With no disruptors left, OK is disabled, so the choice can only be cancelled.
        popup.OkButton.isEnabled = local.ShipData.Disruptors > 0;
		if (Battle.Instance.LocalShip.PerformsDisrupt)
		{
			laserToggle.value = Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Laser;
            cannonToggle.value = Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Cannon;
            missileToggle.value = Battle.Instance.LocalShip.NextDisrupt == Battle_Ship.Weapon.Missile;
		}
		else
		{
            cannonToggle.value = false;
            laserToggle.value = false;
            missileToggle.value = false;
        }

        // This call refreshes the title even if setting the toggles raised no change event.
        OnToggleChange();
    }

	void OnDestroy()
	{
		// This unsubscribes so the popup does not keep calling a destroyed component.
		popup.OnPopupClosing -= OnClosed;
	}

	void OnClosed()
	{
		if (popup.Result == MenuUI_Popup.CloseReason.Ok)
		{
			if (cannonToggle.value || laserToggle.value || missileToggle.value)
			{
				Battle.Instance.LocalShip.PerformsDisrupt = true;
                // Here Cannon is checked first, then Laser, and Missile is the fallback.
                Battle.Instance.LocalShip.NextDisrupt = cannonToggle.value ? Battle_Ship.Weapon.Cannon : (laserToggle.value ? Battle_Ship.Weapon.Laser : Battle_Ship.Weapon.Missile);
            }
			else
			{
				Battle.Instance.LocalShip.PerformsDisrupt = false;
			}
		}

		// Cancel clears any pending disrupt. Other close reasons leave the ship unchanged.
		if (popup.Result == MenuUI_Popup.CloseReason.Cancel)
		{
			Battle.Instance.LocalShip.PerformsDisrupt = false;
		}
	}
}
