using UnityEngine;

/// <summary>
/// The selected ship's model on the Play page.
/// </summary>
public class MenuUI_Play3d : MonoBehaviour
{
	GameObject model;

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
		Ship ship = Player.Local.SelectedShipIndex < 0 ? null : Player.Local.Ships[Player.Local.SelectedShipIndex];
		model = ShowModel(transform, model, ship);
	}

	void Update()
	{
		if (model != null)
			model.transform.rotation *= Quaternion.Euler(0, 15 * Time.deltaTime, 0);
	}

	/// <summary>
	/// Replaces the model under holder by the model of the ship (none when ship is null).
	/// </summary>
	public static GameObject ShowModel(Transform holder, GameObject model, Ship ship)
	{
		if (model != null)
			Destroy(model);
		if (ship == null)
			return null;

		string modelPath = "Ships/ship" + ship.HullIndex;
		if (ship.Weight >= 100 && ship.HullIndex < 10)
			modelPath += "_up";

		model = (GameObject)Instantiate(Resources.Load(modelPath));
		model.layer = holder.gameObject.layer;
		model.transform.parent = holder;
		model.transform.localPosition = Vector3.zero;
		return model;
	}
}
