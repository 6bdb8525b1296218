/*
 * The fields must be filled before the popup is activated, since OnEnable copies them into the
 * labels and ship views. When the sibling MenuUI_Popup starts closing, the answer goes out
 * carrying the popup's Result. A reply with return code 3 fills Battle's static state from the
 * response and loads the battle scene.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Another player challenges the selected ship. Closing with Ok accepts, any other close declines;
/// either way the server is answered (f=13), and an accepted challenge starts the battle.
/// </summary>
public class MenuUI_IncomingChallengePopup : MonoBehaviour
{
	public Player HostilePlayerData;
	public Ship HostileShipData;
	public int ChallengeId;

	public UILabel challengerName;
	public UILabel shipName;
	public UILabel shipClass;
	public MenuUI_NovaLeagueChallenge shipViews;

	/// <summary>
	/// Kept so that OnDestroy can unhook the completion handler while the reply is still pending.
	/// </summary>
	private Request answer;

	void Start()
	{
		GetComponent<MenuUI_Popup>().OnPopupClosing += OnPopupClosing;
	}

	void OnDestroy()
	{
		GetComponent<MenuUI_Popup>().OnPopupClosing -= OnPopupClosing;
		if (answer != null)
			answer.OnComplete -= OnAnswerComplete;
	}

	void OnEnable()
	{
		challengerName.text = HostilePlayerData.Username;
		shipName.text = HostileShipData.Name;
		shipClass.text = HostileShipData.Weight + " tonne " + Utilities.WeightToClass(HostileShipData.Weight);
		shipViews.LocalViewedShip = Player.Local.Ships[Player.Local.SelectedShipIndex];
		shipViews.HostileViewedShip = HostileShipData;
	}

	void OnPopupClosing()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("f", "13");
		data.Add("cid", ChallengeId.ToString());
		// MenuUI_Popup resets Result to Cancel when it opens, so any close other than the Ok
		// button declines.
		data.Add("accept", GetComponent<MenuUI_Popup>().Result == MenuUI_Popup.CloseReason.Ok ? "1" : "0");
		answer = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
		answer.OnComplete += OnAnswerComplete;
	}

	void OnAnswerComplete()
	{
		Request request = Request.current;
		answer.OnComplete -= OnAnswerComplete;
		answer = null;

		// Only return code 3 starts a battle; other replies change nothing here.
		if (!request.successful || request.ReturnCode != 3)
			return;

		var response = request.Response;
		// Wire values arrive as strings, hence ToString and Parse.
		Battle.GameId = int.Parse(response["game"].ToString());
		Battle.Map = int.Parse(response["map"].ToString());
		Battle.Type = Battle.BattleType.Legacy;

		Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];
		Battle.HostilePlayerData = new Player();
		Battle.HostileShipData = new Ship();
		Utilities.SyncData(Battle.HostilePlayerData, response["player"] as Dictionary<string, object>);
		Utilities.SyncData(Battle.HostileShipData, response["ship"] as Dictionary<string, object>);

		Battle.HostilePlayerData.AllTimeRank = int.Parse(response["atr"].ToString());
		Battle.HostilePlayerData.WeeklyRank = int.Parse(response["lwr"].ToString());
		Battle.HostilePlayerData.DailyRank = int.Parse(response["ldr"].ToString());
		Battle.HostilePlayerData.Rank = int.Parse(response["ratingrank"].ToString());
		Battle.HostilePlayerData.Rating = float.Parse(response["rating"].ToString());

		// Cleared first so that no round ids from an earlier battle remain.
		Battle.RoundsSoFar.Clear();
		Battle.RoundsSoFar.Add("pid1", response["pid1"]);
		Battle.RoundsSoFar.Add("pid2", response["pid2"]);

		// the challenger starts on the other side
		var separation = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
		// Sin(PI) is about 0 and Cos(PI) is -1, so x is near 0 and z equals separation. A
		// separation of 500 starts the ship near (0, y, 500).
		Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * -separation, UnityEngine.Random.Range(-70, -80), Mathf.Cos(Mathf.PI) * -separation);
		Battle.initialRotation = UnityEngine.Random.Range(0, 120);

		// Marks a fresh challenge battle, not a resumed one, starting from round 0.
		Battle.ResumedFlag = false;
		Battle.IsChallenge = true;
		Battle.Round = 0;
		Application.LoadLevel("battle_template");
	}
}
