/*
 * Drives the defence upgrade panel for the locally selected ship, covering shields, armour and
 * point defenses. Start binds the info buttons to the shared small popup. It also binds each
 * upgrade button to a purchase that prices the next level through Config.DefenceUpgradeCost, and
 * subscribes RefreshUI to MenuUI's Eonars change event. RefreshUI redraws labels, bars, prices and
 * button states, and runs on enable, on each Eonars change and after each successful purchase.
 */
using UnityEngine;

public class MenuUI_ShipUpgrades_Defences : MonoBehaviour
{
	public UIButton armourUpgrade;
	public UIButton pdUpgrade;
	public UIButton shieldUpgrade;
	
	public UILabel  armourStrength;
	public UILabel  pdStrength;
	public UILabel  shieldStrength;
	
	public UILabel  armourUpgradeCost;	// The text label for Armor
	public UILabel  pdUpgradeCost;	// The text label for PD
	public UILabel  shieldUpgradeCost;	// The text label for Shield
	
	public UISlider armourProgress; // The progress bar for Armor
	public UISlider pdProgress;	// The progress bar for PD
	public UISlider shieldProgress;	// The progress bar for Shield
	
	public GameObject shieldInfoButton;
	public GameObject armourInfoButton;
	public GameObject pdInfoButton;
	
	/// <summary>
	/// Opened instead of buying when salvage is below the current price.
	/// </summary>
	public MenuUI_PurchaseSalvage PurchasePopup;
	
	void Start()
	{
		UIEventListener.Get(shieldInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Shields";
			MenuUI.Instance.SmallGeneric.description.text = "Defensive System.\nAbsorbs incoming Laser damage\n[AAFFAA]Increases weight by 1/3rd tonne.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(armourInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Armour";
			MenuUI.Instance.SmallGeneric.description.text = "Defensive System.\nDeflects incoming Cannon rounds\n[AAFFAA]Increases weight by 1/3rd tonne.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(pdInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Point Defenses";
			MenuUI.Instance.SmallGeneric.description.text = "Defensive System.\nIntercepts incoming Missiles\n[AAFFAA]Increases weight by 1/3rd tonne.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		
        UIEventListener.Get(shieldUpgrade.gameObject).onClick += (go) =>
        {
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
            // The price depends on the current Shield level and is read twice, both times before
            // the increment, so the amount checked and the amount deducted are equal. Moving
            // ship.Shield++ above the deduction would charge the next level's price.
            if (Player.Local.Salvage >= Config.DefenceUpgradeCost(ship.Shield))
            {
                Player.Local.Salvage -= Config.DefenceUpgradeCost(ship.Shield);
                ship.Shield++;
				// The attribute notification comes first and RefreshUI comes last, so the panel
				// shows the new level and its next price.
				MenuUI.Instance.NotifyShipAttributeChange();
				Utilities.SyncParameter(ship, "Shield", ship.Shield);
				MenuUI.Instance.NotifyEonarChange(false);
                RefreshUI();
            }
            else
            {
                PurchasePopup.gameObject.SetActive(true);
            }
        };
        UIEventListener.Get(armourUpgrade.gameObject).onClick += (go) =>
        {
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
            if (Player.Local.Salvage >= Config.DefenceUpgradeCost(ship.Armour))
            {
                Player.Local.Salvage -= Config.DefenceUpgradeCost(ship.Armour);
                ship.Armour++;
				MenuUI.Instance.NotifyShipAttributeChange();
				Utilities.SyncParameter(ship, "Armour", ship.Armour);
				MenuUI.Instance.NotifyEonarChange(false);
                RefreshUI();
			}
            else
            {
                PurchasePopup.gameObject.SetActive(true);
            }
        };
        UIEventListener.Get(pdUpgrade.gameObject).onClick += (go) =>
        {
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
            if (Player.Local.Salvage >= Config.DefenceUpgradeCost(ship.PD))
            {
                Player.Local.Salvage -= Config.DefenceUpgradeCost(ship.PD);
                ship.PD++;
				MenuUI.Instance.NotifyShipAttributeChange();
				Utilities.SyncParameter(ship, "PD", ship.PD);
				MenuUI.Instance.NotifyEonarChange(false);
                RefreshUI();
            }
            else
            {
                PurchasePopup.gameObject.SetActive(true);
            }
		};
		
		// Paired with the removal in OnDestroy so MenuUI stops calling RefreshUI once this
		// component is gone.
		MenuUI.Instance.OnEonarsChange += RefreshUI;
	}

	void OnDestroy()
	{
		MenuUI.Instance.OnEonarsChange -= RefreshUI;
	}
	
    void OnEnable()
    {
		RefreshUI();
    }
    
    /// <summary>
    /// Redraws the panel from the selected ship and returns early if that entry is null. Upgrade
    /// buttons are enabled only while ship.Weight is under Utilities.MaximumWeight, one shared test
    /// for all three. The click handlers check salvage alone, so in this code weight is enforced
    /// through the button state.
    /// </summary>
    public void RefreshUI()
    {
		Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
		
		if (ship == null)
			return;
		
		float shStr = ship.Shield;
		float arStr = ship.Armour;
		float pdStr = ship.PD;
		
		// Bars show each defence's share of the combined level rather than progress toward a cap;
		// Shield 2, Armour 1 and PD 1 give 0.5, 0.25 and 0.25.
		float total = shStr + arStr + pdStr + 0.0f;
		shieldProgress.value = shStr / total;
		armourProgress.value = arStr / total;
		pdProgress.value = pdStr / total;
		
		string bon = string.Empty;
		// A bonus suffix appears only when the bonus is positive. Shield and armour bonuses show
		// one decimal, while the point defense bonus uses default float formatting.
		if (ship.ShieldBonus > 0.0f) {
			bon = " ([AAFFAA]+" + ship.ShieldBonus.ToString("0.0") + "[FFFFFF])";
		}
		shieldStrength.text = "Shields: " + ship.Shield + bon;
		
		bon = string.Empty;
		if (ship.ArmourBonus > 0.0f) {
			bon = " ([AAFFAA]+" + ship.ArmourBonus.ToString("0.0") + "[FFFFFF])";
		}
		armourStrength.text = "Armour: " + ship.Armour + bon;
		
		bon = string.Empty;
		if (ship.PointDefenseBonus > 0.0f) {
			bon = " ([AAFFAA]+" + ship.PointDefenseBonus + "[FFFFFF])";
		}
		pdStrength.text = "Point Defenses: " + ship.PD + bon;
		
		// Prices under 10 show one decimal and larger ones are rounded to a whole number, so 7.5
		// shows as 7.5 and 12.4 as 12.
		float val = Config.DefenceUpgradeCost(ship.Shield);
		if(val < 10.0f)
			shieldUpgradeCost.text = val.ToString("0.0");
		else
			shieldUpgradeCost.text = val.ToString("0");
		
		val = Config.DefenceUpgradeCost(ship.Armour);
		if(val < 10.0f)
			armourUpgradeCost.text = val.ToString("0.0");
		else
			armourUpgradeCost.text = val.ToString("0");
		
		val = Config.DefenceUpgradeCost(ship.PD);
		if(val < 10.0f)
			pdUpgradeCost.text = val.ToString("0.0");
		else
			pdUpgradeCost.text = val.ToString("0");
		
        //Upgrade of Shield Section
        if (ship.Weight < Utilities.MaximumWeight)
            shieldUpgrade.isEnabled = true;
        else
            shieldUpgrade.isEnabled = false;
        //Upgrade of Armor Section
        if (ship.Weight < Utilities.MaximumWeight)
            armourUpgrade.isEnabled = true;
        else
            armourUpgrade.isEnabled = false;
        //Upgrade of Point Defense Section
        if (ship.Weight < Utilities.MaximumWeight)
            pdUpgrade.isEnabled = true;
        else
            pdUpgrade.isEnabled = false;
    }
}
