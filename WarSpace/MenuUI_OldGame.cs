using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Popup that steps through Results one per Ok press. Each result shown credits its reward to
/// Salvage.
/// </summary>
public class MenuUI_OldGame : MonoBehaviour
{
	public class BattleResult
	{
		public string username; // name of the person you played against
		public DateTime endTime; // when the game finished
		public string outcome; // whether had a draw, win, loss
		public string reward; // how much money was earned (or lost)
	}
	

	
	public UILabel rewardLabel;
	public UILabel outcomeLabel;
	public UILabel dateLabel;
	public UILabel usernameLabel;
	
	public UILabel okButtonLabel;
	public UIButton okButton;
	
	
	
	public List<BattleResult> Results = new List<BattleResult>();
	private int battleIndex = 0;
	
	
	private void Start()
	{
		UIEventListener.Get (okButton.gameObject).onClick += OnOkClick;
	}
	
	/// <summary>
	/// Callback for when the ok button is clicked
	/// </summary>
	/// <param name="obj"></param>
	private void OnOkClick(GameObject obj)
	{
		// We are not viewing the last battle, so increment and show result of game
		if (battleIndex < Results.Count - 1)
		{
			battleIndex++;		
			UpdateDisplayForResult();
		}
		// otherwise we are going to end the old game popup
		else
		{	
			gameObject.GetComponent<MenuUI_Popup>().Close();
		}
	}
	
	private void OnEnable()
	{
		// Results needs at least one entry before the popup is enabled.
		battleIndex = 0;
		UpdateDisplayForResult();
	}
	
	/// <summary>
	/// Syncs the game popup to the current game result index
	/// </summary>
	private void UpdateDisplayForResult()
	{
		var currentResult = Results[battleIndex];
		
		usernameLabel.text = currentResult.username;
		
		dateLabel.text = currentResult.endTime.ToString("ddd, d MMMM, hh:mm tt");
		outcomeLabel.text = currentResult.outcome;
		rewardLabel.text = currentResult.reward;
				
		// Shows the position, such as "Ok 2/3".
		okButtonLabel.text = "Ok " + (battleIndex + 1) + "/" + Results.Count;

		// reward must parse as a float; "-25" subtracts. It is applied once per display, in order.
		Player.Local.Salvage += float.Parse (currentResult.reward);
		MenuUI.Instance.NotifyEonarChange (true);
	}

	private void OnDisable()
	{
		// Emptied on close so the next batch starts fresh.
		Results.Clear();
	}
}
