using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hull models on sale, one per hull index; only the selected one is shown.
/// </summary>
public class MenuUI_Purchase3d : MonoBehaviour
{
	public List<GameObject> ShipMeshes = new List<GameObject>();

	int selectedShipIndex;

	public int SelectedShipIndex
	{
		get { return selectedShipIndex; }
		set
		{
			// Every mesh except the one at this index is hidden. Meshes are switched again on
			// every set, even when the value is unchanged.
			selectedShipIndex = value;
			for (int i = 0; i < ShipMeshes.Count; i++)
				ShipMeshes[i].SetActive(i == value);
		}
	}

	void OnEnable()
	{
		// Reapplies the stored index, so only the selected mesh shows after reactivation.
		SelectedShipIndex = selectedShipIndex;
	}

	void Update()
	{
		// Turns the selected model 15 degrees a second about Y, whatever the frame rate.
		ShipMeshes[selectedShipIndex].transform.rotation *= Quaternion.Euler(0, 15 * Time.deltaTime, 0);
	}
}
