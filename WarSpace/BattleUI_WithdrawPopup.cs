/*
 * After the frame ends, sets up the toggles from battle state: combat or an AI game locks the
 * withdraw collider and selects menus; otherwise withdraw is selected and unlocked.
 */
using UnityEngine;
using System.Collections;

public class BattleUI_WithdrawPopup : MonoBehaviour {
	public UIToggle withdraw;
	public UIToggle menus;
	public UILabel withdrawText;
	
	void OnEnable () {
		StartCoroutine("DelayedUpdate");
	}
	
	IEnumerator DelayedUpdate() {
		// Waiting until the end of the frame lets these values override any set during enabling.
		yield return new WaitForEndOfFrame();
		if(Battle.Instance.CurrentPhase == Battle.Phase.Combat) {
			withdraw.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			withdrawText.text = "You may not withdraw from battle while in combat.";
			menus.value = true;
		} else if(Battle.GameId == -1) {
			withdraw.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			withdrawText.text = "You may not withdraw from an AI battle.";
			menus.value = true;
		} else {
			withdraw.value = true;
			withdraw.GetComponent<UnityEngine.BoxCollider>().enabled = true;
			withdrawText.text = "Forefit the battle. You will not earn any Eonars.";
		}
	}
}
