/*
 * Shows a ship's hull as a slider fraction, a current/max label and a percentage, where max is the
 * base hull plus the bonus. The display refreshes on enable or when RefreshUI is called.
 * FlashIndicator runs a coroutine that blinks the slider foreground three times.
 */
using UnityEngine;
using System.Collections;

public class BattleUI_ShipHealthIndicator : MonoBehaviour {
	public UISlider healthIndicator;
	public UILabel nameLabel;
	public UILabel healthLabel;
	public UILabel healthPercentLabel;
	
	public Battle_Ship owningShip;
	public string owningName;
	
	private void OnEnable() {
		RefreshUI();
	}
	
	public void FlashIndicator() {
		// The coroutine is started by name, and a second call runs another copy alongside the
		// first.
		StartCoroutine("FlashHealthMajor");
	}
	
	public void RefreshUI() {
		// Fraction is current over base plus bonus, e.g. 30 / (50 + 10) = 0.5.
		healthIndicator.value = owningShip.HullIntegrity / (owningShip.ShipData.HullIntegrity + owningShip.ShipData.HullBonus);
		nameLabel.text = owningName;
		// A hull of 4 or less keeps one decimal, e.g. 3.5; above 4 it is rounded to a whole
		// number.
		string health = owningShip.HullIntegrity.ToString("0.0");
		if(owningShip.HullIntegrity > 4) {
			health = owningShip.HullIntegrity.ToString("0");	
		}
		healthLabel.text = health + "/" + (owningShip.ShipData.HullIntegrity + owningShip.ShipData.HullBonus).ToString("0");
		// The 0% format multiplies by 100, so 0.5 shows as 50%.
		healthPercentLabel.text = (owningShip.HullIntegrity / (owningShip.ShipData.HullIntegrity + owningShip.ShipData.HullBonus)).ToString("0%");
	}
	
	/// <summary>
	/// Each cycle waits 2 s, hides the foreground for 0.5 s, then shows it again; the last wait
	/// changes nothing visible.
	/// </summary>
	IEnumerator FlashHealthMajor(){
		yield return new WaitForSeconds(2);
		healthIndicator.foregroundWidget.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		healthIndicator.foregroundWidget.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		healthIndicator.foregroundWidget.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		healthIndicator.foregroundWidget.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		healthIndicator.foregroundWidget.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		healthIndicator.foregroundWidget.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
	}
}
