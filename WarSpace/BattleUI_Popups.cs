/*
 * Exposes a static Instance that only this class can assign.
 */
using UnityEngine;

public class BattleUI_Popups : MonoBehaviour {
	public static BattleUI_Popups Instance { get; private set; }
}
