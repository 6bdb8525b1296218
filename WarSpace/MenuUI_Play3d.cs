using UnityEngine;

/// <summary>
/// The selected ship's model on the Play page, turned by the MenuUI_HostileShipView beside.
/// </summary>
public class MenuUI_Play3d : MonoBehaviour
{
	void OnEnable()
	{
		MenuUI.Instance.OnShipChange += Refresh;
		Refresh();
	}

	void OnDisable()
	{
		if (MenuUI.Instance != null)
			MenuUI.Instance.OnShipChange -= Refresh;
	}

	void Refresh()
	{
		// A SelectedShipIndex below zero means no ship is selected; Show then returns and the view
		// keeps the ship it last had.
		Show(GetComponent<MenuUI_HostileShipView>(), Player.Local.SelectedShipIndex < 0 ? null : Player.Local.Ships[Player.Local.SelectedShipIndex]);
	}

	/// <summary>
	/// Puts the ship's model in the view; a view turns its model only once it has one.
	/// </summary>
	public static void Show(MenuUI_HostileShipView view, Ship ship)
	{
		// Only a ship is shown; the view stays disabled until it gets one.
		if (ship == null)
			return;
		view.ViewedShip = ship;
		view.enabled = true;
	}
}
