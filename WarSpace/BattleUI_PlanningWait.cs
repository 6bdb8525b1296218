/*
 * Every frame, sets the label from the battle phase, naming the hostile player, then appends dots
 * based on the clock. In any other phase the label keeps its previous text.
 */
using UnityEngine;

public class BattleUI_PlanningWait : MonoBehaviour {
	public UILabel waitingLabel;
	void Update () {
		string opponent = Battle.HostilePlayerData.Username;
		if(Battle.Instance.CurrentPhase == Battle.Phase.PlanningAwaitOpponent) {
			waitingLabel.text = "Waiting for " + opponent + "'s move";
		} else if(Battle.Instance.CurrentPhase == Battle.Phase.AwaitStart || Battle.Instance.CurrentPhase == Battle.Phase.None || Battle.Instance.CurrentPhase == Battle.Phase.Arrival) {
			waitingLabel.text = "Waiting for " + opponent + "'s arrival";
		} else if(Battle.Instance.CurrentPhase == Battle.Phase.CombatAwaitOpponent) {
			waitingLabel.text = "Waiting for " + opponent + "'s combat result";
		}
		
		// Second % 3 gives 0, 1 or 2 dots, so at second 41 two dots are added.
		for(int i = 0; i < System.DateTime.Now.Second % 3; i ++) {
			waitingLabel.text += ".";
		}
	}
}
