using UnityEngine;

/// <summary>
/// The "not enough Eonars" popup: shows the balance.
/// </summary>
public class MenuUI_PurchaseSalvage : MonoBehaviour
{
	public UILabel balance;

	void OnEnable()
	{
		// The balance is refreshed each time the popup opens, with one decimal, e.g. 12.5.
		balance.text = Player.Local.Salvage.ToString("0.0");
	}
}
