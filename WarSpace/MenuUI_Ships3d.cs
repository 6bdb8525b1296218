using UnityEngine;

/// <summary>
/// The models of the ships in the three shipyard slots; Ships[i] holds slot i's model in its MenuUI_HostileShipView.
/// </summary>
public class MenuUI_Ships3d : MonoBehaviour
{
	public GameObject[] Ships;

	void OnEnable()
	{
		// Player.Local.Ships needs at least Ships.Length entries. A slot with no ship passes null.
		for (int i = 0; i < Ships.Length; i++)
			MenuUI_Play3d.Show(Ships[i].GetComponent<MenuUI_HostileShipView>(), Player.Local.Ships[i]);
	}
}
