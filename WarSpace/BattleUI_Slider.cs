/*
 * On enable, the object slides in from an offset along the chosen axes. Close moves it by the
 * opposite offset and then deactivates it.
 */
using UnityEngine;

public class BattleUI_Slider : MonoBehaviour {
	public bool xAxis;
	public int xAmount;
	public bool yAxis;
	public int yAmount;
	
	private void OnEnable() {
		Vector3 pos = transform.localPosition;
		pos.x += xAxis ? xAmount : 0;
		pos.y += yAxis ? yAmount : 0;
		// MoveFrom starts at pos and eases back to the current position, so an xAmount of 200
		// enters from 200 units right.
		iTween.MoveFrom(gameObject, iTween.Hash("position", pos, "islocal", true, "easetype", iTween.EaseType.easeInOutCirc));
	}
	
	private void Close() {
		Vector3 pos = transform.localPosition;
		pos.x -= xAxis ? xAmount : 0;
		pos.y -= yAxis ? yAmount : 0;
		iTween.MoveTo(gameObject, iTween.Hash("position", pos, "islocal", true, "easetype", iTween.EaseType.easeInOutCirc, "oncomplete", "OnMoveOutComplete", "oncompletetarget", gameObject));
	}
	
	private void OnMoveOutComplete() {
		gameObject.SetActive(false);
	}
}
