/*
 * Drives the ability-upgrade panel for the locally selected ship: eight rows (six abilities plus
 * two percentage upgrades), each with a count, a progress bar, a price and a buy button. Start
 * binds each row's buy button to a purchase handler, binds the info buttons to the shared small
 * popup, and subscribes to MenuUI's Eonars change event. AssertAvailability redraws every row from
 * the selected ship. It runs on enable, on each Eonars change and at the end of every purchase
 * handler. A purchase either opens the get-Eonars popup, or spends salvage, raises one ship
 * counter by one, syncs it and notifies MenuUI.
 */
using UnityEngine;

public class MenuUI_ShipUpgrades_Abilities : MonoBehaviour
{
	// Number of Eonars required for each ability
	const int DeepScanCost = 15;
	const int AirstrikeCost = 20;
	const int DefenseRegenCost = 10;
	const int DefenseRegenPcCost = 10;
	const int MicrojumpCost = 20;
	const int DisruptorCost = 20;
	const int RepairBotsCost = 10;
	const int RepairBotsPcCost = 25;
	
	/// <summary>
	/// Caps for each counter: a row's bar is the counter divided by its cap, clamped to 0..1, and
	/// its buy button stays enabled only while the counter is below the cap. For example, Scans 4
	/// against 10 gives a bar of 0.4; at 10 the bar is full and the button is disabled.
	/// </summary>
	const float DeepScanMax = 10.0f;
	const float AirstrikeMax = 10.0f;
	const float DefenseRegenMax = 100.0f;
	const float DefenseRegenPcMax = 30.0f;
	const float MicrojumpMax = 10.0f;
	const float DisruptorMax = 10.0f;
	const float RepairBotsMax = 100.0f;
	const float RepairBotsPcMax = 10.0f;
	
	/// <summary>
	/// Each container is one UI row. The helpers below look up its children by name, so every row
	/// needs children called Label - Name, Label - Upgrade Cost, Button - Upgrade and Sprite -
	/// Icon, plus a UIProgressBar on the container itself.
	/// </summary>
	public GameObject deepScansContainer;
	public GameObject airstrikesContainer;
	public GameObject defenseRegenContainer;
	public GameObject microJumpsContainer;
	public GameObject disruptorsContainer;
	public GameObject repairBotsContainer;

	/// <summary>
	/// The two percentage rows share unlock weights with their parent rows: regen percent uses
	/// DefenseRestoreWeight and repair bots percent uses RepairBotsWeight.
	/// </summary>
	public GameObject defenseRegenPercentContainer;
	public GameObject repairBotsPercentContainer;
	
	/// <summary>
	/// Info buttons open MenuUI's single shared SmallGeneric popup, and each handler overwrites its
	/// title and description before showing it.
	/// </summary>
	public GameObject deepScanInfoButton;
	public GameObject airstrikeInfoButton;
	public GameObject defenseRegenInfoButton;
	public GameObject microJumpsInfoButton;
	public GameObject disruptorsInfoButton;
	public GameObject repairBotsInfoButton;
	
	/// <summary>
	/// Wires every handler once. The buy buttons are found through upgradeButton, so a row missing
	/// its button child throws here and leaves the later handlers unbound.
	/// </summary>
	void Start()
	{
		EventDelegate.Add(upgradeButton(deepScansContainer).onClick, OnPurchaseDeepScans);
		EventDelegate.Add(upgradeButton(airstrikesContainer).onClick, OnPurchaseAirstrikes);
		EventDelegate.Add(upgradeButton(defenseRegenContainer).onClick, OnPurchaseDefenseRegen);
		EventDelegate.Add(upgradeButton(microJumpsContainer).onClick, OnPurchaseMicrojumps);
		EventDelegate.Add(upgradeButton(disruptorsContainer).onClick, OnPurchaseDisruptors);
		EventDelegate.Add(upgradeButton(repairBotsContainer).onClick, OnPurchaseRepairBots);

		EventDelegate.Add(upgradeButton(defenseRegenPercentContainer).onClick, OnPurchaseDefenseRegenPercent);
		EventDelegate.Add(upgradeButton(repairBotsPercentContainer).onClick, OnPurchaseRepairBotsPercent);

		// Subscribed here and removed in OnDestroy, so the panel redraws whenever MenuUI reports
		// an Eonars change for as long as this component exists.
		MenuUI.Instance.OnEonarsChange += Instance_OnEonarsChange;
		
		UIEventListener.Get(deepScanInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Deep Scans";
			MenuUI.Instance.SmallGeneric.description.text = "Reveals tactical information about your opponent for the duration of the fight.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(airstrikeInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Airstrikes";
			MenuUI.Instance.SmallGeneric.description.text = "Causes an additional attack on your opponent during the next combat phase.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(defenseRegenInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Defense Regeneration";
			MenuUI.Instance.SmallGeneric.description.text = "Restores a percentage of lost Defense after the next combat phase.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(microJumpsInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Micro-Jumps";
			MenuUI.Instance.SmallGeneric.description.text = "Allows your ship to jump a large distance in any direction through obstacles.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(disruptorsInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Disruptors";
			MenuUI.Instance.SmallGeneric.description.text = "Disables an opponent's weapon for the next planning phase.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
		UIEventListener.Get(repairBotsInfoButton).onClick += (o) => {
			MenuUI.Instance.SmallGeneric.title.text = "Repair Bots";
			// NGUI colour markup: the first tag colours Hull Integrity and the second switches
			// back to white.
			MenuUI.Instance.SmallGeneric.description.text = "Restores a small % of [AAFFAA]Hull Integrity[FFFFFF] after the next combat phase.";
			MenuUI.Instance.SmallGeneric.gameObject.SetActive(true);
		};
	}

	void Instance_OnEonarsChange()
	{
		AssertAvailability();
	}

	/// <summary>
	/// Removes the handler added in Start so MenuUI no longer calls into this destroyed component.
	/// </summary>
	void OnDestroy()
	{
		MenuUI.Instance.OnEonarsChange -= Instance_OnEonarsChange;
	}
	
	/// <summary>
	/// Redraws on every activation so the rows match the currently selected ship each time the
	/// panel is shown.
	/// </summary>
	void OnEnable()
	{
		AssertAvailability();
	}

	/// <summary>
	/// These helpers repeat the child search by name on every call. FindChild gives null for a
	/// missing name, and the GetComponent call on it then throws.
	/// </summary>
	UILabel nameLabel(GameObject obj) { return obj.transform.FindChild("Label - Name").GetComponent<UILabel>(); }
	UIProgressBar progressBar(GameObject obj) { return obj.GetComponent<UIProgressBar>(); }
	UILabel upgradeCost(GameObject obj) { return obj.transform.FindChild("Label - Upgrade Cost").GetComponent<UILabel>(); }
	UIButton upgradeButton(GameObject obj) { return obj.transform.FindChild("Button - Upgrade").GetComponent<UIButton>(); }
	UISprite eonarsIcon(GameObject obj) { return obj.transform.FindChild("Sprite - Icon").GetComponent<UISprite>(); }
	
	/// <summary>
	/// Rebuilds every row from the selected ship; nothing is cached between calls. A row is locked
	/// when ship.Weight is below its Config unlock weight: it shows the required weight, an empty
	/// bar, a dash for the price, a disabled button and no Eonars icon. Otherwise it is open and
	/// shows the counter, its bar, the fixed price and a button enabled below the cap. Weight is
	/// tested before the cap, so a ship under the unlock weight sees the row locked whatever its
	/// counter.
	/// </summary>
	void AssertAvailability()
	{
		Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];

		if (ship.Weight < Config.DeepScanWeight)
		{
			nameLabel(deepScansContainer).text = "Available at " + Config.DeepScanWeight + "t";
			progressBar(deepScansContainer).value = 0.0f;
			upgradeCost(deepScansContainer).text = "-";
			upgradeButton(deepScansContainer).isEnabled = false;
			eonarsIcon(deepScansContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(deepScansContainer).text = "Deep Scans: " + ship.Scans;
			// Clamp01 keeps the bar inside 0..1 even if a counter exceeds its cap; a counter of 12
			// against a cap of 10 still shows a full bar.
			progressBar(deepScansContainer).value = Mathf.Clamp01(ship.Scans / DeepScanMax);
			upgradeCost(deepScansContainer).text = DeepScanCost.ToString();
			upgradeButton(deepScansContainer).isEnabled = ship.Scans < DeepScanMax;
			eonarsIcon(deepScansContainer).gameObject.SetActive(true);
		}
		
		if (ship.Weight < Config.AirstrikeWeight)
		{
			nameLabel(airstrikesContainer).text = "Available at " + Config.AirstrikeWeight + "t";
			progressBar(airstrikesContainer).value = 0.0f;
			upgradeCost(airstrikesContainer).text = "-";
			upgradeButton(airstrikesContainer).isEnabled = false;
			eonarsIcon(airstrikesContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(airstrikesContainer).text = "Airstrikes: " + ship.Airstrikes;
			progressBar(airstrikesContainer).value = Mathf.Clamp01(ship.Airstrikes / AirstrikeMax);
			upgradeCost(airstrikesContainer).text = AirstrikeCost.ToString();
			upgradeButton(airstrikesContainer).isEnabled = ship.Airstrikes < AirstrikeMax;
			eonarsIcon(airstrikesContainer).gameObject.SetActive(true);
		}
		
		if (ship.Weight < Config.MicroJumpWeight)
		{
			nameLabel(microJumpsContainer).text = "Available at " + Config.MicroJumpWeight + "t";
			progressBar(microJumpsContainer).value = 0.0f;
			upgradeCost(microJumpsContainer).text = "-";
			upgradeButton(microJumpsContainer).isEnabled = false;
			eonarsIcon(microJumpsContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(microJumpsContainer).text = "Micro-jumps: " + ship.MJumps;
			progressBar(microJumpsContainer).value = Mathf.Clamp01(ship.MJumps / MicrojumpMax);
			upgradeCost(microJumpsContainer).text = MicrojumpCost.ToString();
			upgradeButton(microJumpsContainer).isEnabled = ship.MJumps < MicrojumpMax;
			eonarsIcon(microJumpsContainer).gameObject.SetActive(true);
		}
		
		if (ship.Weight < Config.DefenseRestoreWeight)
		{
			nameLabel(defenseRegenContainer).text = "Available at " + Config.DefenseRestoreWeight + "t";
			progressBar(defenseRegenContainer).value = 0.0f;
			upgradeCost(defenseRegenContainer).text = "-";
			upgradeButton(defenseRegenContainer).isEnabled = false;
			eonarsIcon(defenseRegenContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(defenseRegenContainer).text = "Defense Regens: " + ship.DReg;
			// DefenseRegenMax is 100, so each purchase moves this bar by a hundredth; DReg 25
			// gives 0.25.
			progressBar(defenseRegenContainer).value = Mathf.Clamp01(ship.DReg / DefenseRegenMax);
			upgradeCost(defenseRegenContainer).text = DefenseRegenCost.ToString();
			upgradeButton(defenseRegenContainer).isEnabled = ship.DReg < DefenseRegenMax;
			eonarsIcon(defenseRegenContainer).gameObject.SetActive(true);
		}
		
		// Same weight test as the row above, so the count row and the percentage row for defense
		// regeneration unlock together.
		if (ship.Weight < Config.DefenseRestoreWeight)
		{
			nameLabel(defenseRegenPercentContainer).text = "Available at " + Config.DefenseRestoreWeight + "t";
			progressBar(defenseRegenPercentContainer).value = 0.0f;
			upgradeCost(defenseRegenPercentContainer).text = "-";
			upgradeButton(defenseRegenPercentContainer).isEnabled = false;
			eonarsIcon(defenseRegenPercentContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(defenseRegenPercentContainer).text = "Restores: " + ship.DRegPc + "%";
			// DRegPc 12 against the cap of 30 gives a bar of 0.4, and the label shows the raw
			// counter followed by a percent sign.
			progressBar(defenseRegenPercentContainer).value = Mathf.Clamp01(ship.DRegPc / DefenseRegenPcMax);
			upgradeCost(defenseRegenPercentContainer).text = DefenseRegenPcCost.ToString();
			upgradeButton(defenseRegenPercentContainer).isEnabled = ship.DRegPc < DefenseRegenPcMax;
			eonarsIcon(defenseRegenPercentContainer).gameObject.SetActive(true);
		}
		
		if (ship.Weight < Config.DisruptorWeight)
		{
			nameLabel(disruptorsContainer).text = "Available at " + Config.DisruptorWeight + "t";
			progressBar(disruptorsContainer).value = 0.0f;
			upgradeCost(disruptorsContainer).text = "-";
			upgradeButton(disruptorsContainer).isEnabled = false;
			eonarsIcon(disruptorsContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(disruptorsContainer).text = "Disruptors: " + ship.Disruptors;
			progressBar(disruptorsContainer).value = Mathf.Clamp01(ship.Disruptors / DisruptorMax);
			upgradeCost(disruptorsContainer).text = DisruptorCost.ToString();
			upgradeButton(disruptorsContainer).isEnabled = ship.Disruptors < DisruptorMax;
			eonarsIcon(disruptorsContainer).gameObject.SetActive(true);
		}
		
		if (ship.Weight < Config.RepairBotsWeight)
		{
			nameLabel(repairBotsContainer).text = "Available at " + Config.RepairBotsWeight + "t";
			progressBar(repairBotsContainer).value = 0.0f;
			upgradeCost(repairBotsContainer).text = "-";
			upgradeButton(repairBotsContainer).isEnabled = false;
			eonarsIcon(repairBotsContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(repairBotsContainer).text = "Repair Bots: " + ship.Rbots;
			progressBar(repairBotsContainer).value = Mathf.Clamp01(ship.Rbots / RepairBotsMax);
			upgradeCost(repairBotsContainer).text = RepairBotsCost.ToString();
			upgradeButton(repairBotsContainer).isEnabled = ship.Rbots < RepairBotsMax;
			eonarsIcon(repairBotsContainer).gameObject.SetActive(true);
		}
		
		// Shares RepairBotsWeight with the repair bots count row, so both unlock at the same
		// weight.
		if (ship.Weight < Config.RepairBotsWeight)
		{
			nameLabel(repairBotsPercentContainer).text = "Available at " + Config.RepairBotsWeight + "t";
			progressBar(repairBotsPercentContainer).value = 0.0f;
			upgradeCost(repairBotsPercentContainer).text = "-";
			upgradeButton(repairBotsPercentContainer).isEnabled = false;
			eonarsIcon(repairBotsPercentContainer).gameObject.SetActive(false);
		}
		else
		{
			nameLabel(repairBotsPercentContainer).text = "Restores: " + ship.RbotsPc + "%";
			// RbotsPc 5 against the cap of 10 fills half the bar.
			progressBar(repairBotsPercentContainer).value = Mathf.Clamp01(ship.RbotsPc / RepairBotsPcMax);
			upgradeCost(repairBotsPercentContainer).text = RepairBotsPcCost.ToString();
			upgradeButton(repairBotsPercentContainer).isEnabled = ship.RbotsPc < RepairBotsPcMax;
			eonarsIcon(repairBotsPercentContainer).gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// All eight purchase handlers follow this pattern. Only salvage is checked against the cost;
	/// the unlock weight and the cap are enforced through the button's isEnabled state set in
	/// AssertAvailability. When salvage falls short, the get-Eonars popup opens and nothing else
	/// changes.
	/// </summary>
	void OnPurchaseDeepScans()
	{
		if (Player.Local.Salvage < DeepScanCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			// Uses the ship selected at click time. The counter is incremented before
			// SyncParameter, so the raised value is the one passed on.
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= DeepScanCost;
			ship.Scans ++;
			Utilities.SyncParameter(ship, "Scans", ship.Scans);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		// Runs on both branches, so the label, bar and button for the raised counter update at
		// once; a counter that has just reached its cap has its button disabled here.
		AssertAvailability();		
	}
	
	void OnPurchaseAirstrikes()
	{
		if (Player.Local.Salvage < AirstrikeCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= AirstrikeCost;
			ship.Airstrikes ++;
			Utilities.SyncParameter(ship, "Airstrikes", ship.Airstrikes);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
	
	void OnPurchaseDefenseRegen()
	{
		if (Player.Local.Salvage < DefenseRegenCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= DefenseRegenCost;
			ship.DReg ++;
			Utilities.SyncParameter(ship, "DReg", ship.DReg);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}

	void OnPurchaseDefenseRegenPercent()
	{
		if (Player.Local.Salvage < DefenseRegenPcCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= DefenseRegenPcCost;
			// Each percentage purchase adds one to DRegPc, one percentage point on the label, at a
			// cost of 10.
			ship.DRegPc ++;
			Utilities.SyncParameter(ship, "DRegPc", ship.DRegPc);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
	
	
	void OnPurchaseMicrojumps()
	{
		if (Player.Local.Salvage < MicrojumpCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= MicrojumpCost;
			ship.MJumps ++;
			Utilities.SyncParameter(ship, "MJumps", ship.MJumps);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
	
	void OnPurchaseDisruptors()
	{
		if (Player.Local.Salvage < DisruptorCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= DisruptorCost;
			ship.Disruptors ++;
			Utilities.SyncParameter(ship, "Disruptors", ship.Disruptors);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
	
	void OnPurchaseRepairBots()
	{
		if (Player.Local.Salvage < RepairBotsCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= RepairBotsCost;
			ship.Rbots ++;
			Utilities.SyncParameter(ship, "Rbots", ship.Rbots);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
	
	void OnPurchaseRepairBotsPercent()
	{
		if (Player.Local.Salvage < RepairBotsPcCost)
		{
			MenuUI.Instance.GetEonarsPopup.gameObject.SetActive(true);
		}
		else
		{
			Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
			Player.Local.Salvage -= RepairBotsPcCost;
			// RbotsPc has the highest price of the eight, 25, and a cap of 10.
			ship.RbotsPc ++;
			Utilities.SyncParameter(ship, "RbotsPc", ship.RbotsPc);
			MenuUI.Instance.NotifyEonarChange(false);
			NGUITools.PlaySound(MenuUI.Instance.upgradeSound);
		}
		AssertAvailability();		
	}
}
