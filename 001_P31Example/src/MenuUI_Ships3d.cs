using UnityEngine;

/// <summary>
/// The models of the ships in the three shipyard slots; Ships[i] holds slot i's model.
/// </summary>
public class MenuUI_Ships3d : MonoBehaviour
{
	public GameObject[] Ships;

	GameObject[] models;

	void OnEnable()
	{
		if (models == null)
			models = new GameObject[Ships.Length];
		for (int i = 0; i < Ships.Length; i++)
			models[i] = MenuUI_Play3d.ShowModel(Ships[i].transform, models[i], Player.Local.Ships[i]);
	}

	void Update()
	{
		foreach (GameObject model in models)
			if (model != null)
				model.transform.rotation *= Quaternion.Euler(0, 15 * Time.deltaTime, 0);
	}
}
