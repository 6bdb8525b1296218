using UnityEngine;

/// <summary>
/// The Ships page: it always opens on the ship slots.
/// </summary>
public class MenuUI_Ships : MonoBehaviour
{
	public MenuUI_ShipSlots ShipSlots;

	/// <summary>
	/// When the slots were inactive, activating them runs their OnEnable, which closes the
	/// configure and purchase views.
	/// </summary>
	void OnEnable()
	{
		ShipSlots.gameObject.SetActive(true);
	}
}
