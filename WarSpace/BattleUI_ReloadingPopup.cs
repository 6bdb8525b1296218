/*
 * Holds one public label field and has no behaviour.
 */
using UnityEngine;

public class BattleUI_ReloadingPopup : MonoBehaviour {
	public UILabel WeaponReloadingLabel;
}
