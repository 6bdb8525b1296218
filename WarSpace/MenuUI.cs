using System;
using UnityEngine;

public class MenuUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and not kept across scene loads.
	/// </summary>
	public static MenuUI Instance;
	public static bool BotMode;

	public event Action OnEonarsChange;
	public event Action OnShipAttributeChange;
	public event Action OnShipChange;

	public AudioClip upgradeSound;

	public MenuUI_GenericPrompt GenericPrompt;
	public MenuUI_SmallGeneric SmallGeneric;
	public MenuUI_Sidebar Sidebar;
	public MenuUI_BottomBar BottomBar;
	public MenuUI_Guides Guides;
	public MenuUI_Play Play;
	public MenuUI_Settings Settings;
	public MenuUI_ShipSlots ShipSlots;
	public MenuUI_PurchaseView ShipPurchaseView;
	public MenuUI_ShipInfo ShipView;
	public MenuUI_PurchaseSalvage GetEonarsPopup;
	public MenuUI_Stats Stats;
	public MenuUI_Stats_Leagues Leagues;
	public MenuUI_Stats_History GameHistory;
	public MenuUI_Stats_Achievements Achievements;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The local Eonar balance changed; credited is true when Eonars were earned or granted
	/// (rewards, purchases), false when they were spent: the server knows of neither, so the balance is synced.
	/// </summary>
	public void NotifyEonarChange(bool credited)
	{
		// The current Salvage is pushed to the server on every call, before listeners refresh.
		Utilities.SyncParameter(Player.Local, "Salvage", Player.Local.Salvage);

		if (OnEonarsChange != null)
			OnEonarsChange();
	}

	public void NotifyShipAttributeChange()
	{
		if (OnShipAttributeChange != null)
			OnShipAttributeChange();
	}

	public void NotifyShipChange()
	{
		if (OnShipChange != null)
			OnShipChange();
	}
}
