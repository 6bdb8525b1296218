/*
 * When it opens, the popup shows the combined scan count, or closes as cancelled if the ship
 * already scans. Closing with Ok plays a sound and attaches the scan effect.
 */
using UnityEngine;

public class BattleUI_ScanPopup : MonoBehaviour {
	public UIButton okButton;
	public UIButton cancelButton;
	public UILabel quantityLabel;
	
	public MenuUI_Popup popup;
	
	public AudioClip scanned;
	
	public GameObject scanPrefab;
	
	private void OnDisable() {
		if(popup.Result == MenuUI_Popup.CloseReason.Ok) {
			NGUITools.PlaySound(scanned);
			GameObject scan = (GameObject)Instantiate(scanPrefab);
			scan.transform.parent = Battle.Instance.LocalShip.transform;
			// Scale and position are reset after parenting, so the effect sits at the ship's
			// origin.
			scan.transform.localScale = Vector3.one;
			scan.transform.localPosition = Vector3.zero;
		}
	}
	
	private void OnEnable() {
		if(Battle.Instance.LocalShip.PerformsScan) {
			// Result is set before Close, so if closing disables this object, OnDisable spawns
			// nothing.
			popup.Result = MenuUI_Popup.CloseReason.Cancel;
			popup.Close();
		} else {
			// Ok needs either pool to be positive; the label shows their sum, e.g. 2 + 1 = 3.
			okButton.isEnabled = Player.Local.Scans > 0 || Battle.Instance.LocalShip.ShipData.Scans > 0;
			quantityLabel.text = (Player.Local.Scans + Battle.Instance.LocalShip.ShipData.Scans).ToString();
		}
	}
}
