/*
 * Runs the main menu sidebar. Five toggles choose which page is shown, three buttons open
 * point-progress popups, and a logout button works as a back button. Start wires all handlers,
 * starts music and a social login when they apply, and picks the first page: Ships when no usable
 * ship is selected, otherwise Play plus a ship-status query. QueryShipStatus keeps at most one
 * request in `query`. QueryShipResult rewrites each ship's battle flags from the response, shows
 * the your-turn sprite when a ship is waiting, raises ShipStatesUpdated and then releases `query`
 * so a new query can be sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuUI_Sidebar : MonoBehaviour
{
	/// <summary>Play Menu</summary>
public	UIToggle PlayToggle;
	/// <summary>Ships Menu</summary>
public	UIToggle ShipsToggle;
	/// <summary>Stats Menu</summary>
public	UIToggle StatsToggle;
	/// <summary>Settings Menu</summary>
public	UIToggle SettingsToggle;
	/// <summary>Game Information Menu</summary>
public 	UIToggle InfoToggle;
	/// <summary>Logout Button</summary>
public	UIButton logoutButton;
	
	
	/// <summary>Play Page</summary>
public	MenuUI_Play PlayPage;
	/// <summary>Ships Page</summary>
public	MenuUI_Ships ShipsPage;
	/// <summary>Stats Page</summary>
public	MenuUI_Stats StatsPage;
	/// <summary>Settings Page</summary>
public	MenuUI_Settings SettingsPage;
	/// <summary>Game Information Page</summary>
public 	MenuUI_GameInformation InfoPage;
	
	/// <summary>
	/// Pending ship-status request. While it is non-null, QueryShipStatus sends nothing. It is
	/// cleared when the result arrives or when this component is destroyed.
	/// </summary>
	private Request query;
	
	/// <summary>
	/// Raised at the end of every QueryShipResult call, after the ship flags are rewritten, even
	/// when the response was null.
	/// </summary>
	public event System.Action ShipStatesUpdated;
	
	public UIButton allTimeButton;
	public UIButton weeklyButton;
	public UIButton dailyButton;
	
	public MenuUI_Popup allTimePopup;
	public MenuUI_Popup weeklyPopup;
	public MenuUI_Popup dailyPopup;
	
	public UILabel allTimeSliderLabel;
	public UILabel weeklySliderLabel;
	public UILabel dailySliderLabel;
	
	public UISlider allTimeSlider;
	public UISlider weeklySlider;
	public UISlider dailySlider;
	
	/// <summary>
	/// Wiggling picks from this array with Random.Range(0, Length), so it must hold at least one
	/// object while the coroutine runs.
	/// </summary>
	public GameObject[] Wiggles;
	
	public UISprite YourTurnSprite;
	
	/// <summary>
	/// Initializes this instance.
	/// </summary>
	void Start()
	{
		
		// Every toggle handler resyncs all five pages, so any toggle change leaves exactly the
		// pages whose toggles are on active.
		EventDelegate.Add(PlayToggle.onChange, OnPlayChange);
		EventDelegate.Add(ShipsToggle.onChange, OnShipsChange);
		EventDelegate.Add(StatsToggle.onChange, OnStatsChange);
		EventDelegate.Add(InfoToggle.onChange, OnInfoChange);
		EventDelegate.Add(SettingsToggle.onChange, OnSettingsChange);
		EventDelegate.Add(logoutButton.onClick, OnLogoutClick);
		
		EventDelegate.Add(allTimeButton.onClick, OnAllTimeClick);
		EventDelegate.Add(weeklyButton.onClick, OnWeeklyClick);
		EventDelegate.Add(dailyButton.onClick, OnDailyClick);
		// A login starts only when the local player has a non-empty id other than "0" and no valid
		// session exists yet.
		if (!string.IsNullOrEmpty(Player.Local.FacebookId) && Player.Local.FacebookId != "0" && !Prime31.FacebookCombo.isSessionValid())
		{
			Prime31.FacebookCombo.init();
			Prime31.FacebookCombo.login();
		}
		
		if (Player.Local.Music){
			MenuUI.Instance.GetComponent<AudioSource>().Play();
		}
		
		// Only slots 0 to 2 are checked here, so Ships is assumed to have at least three entries.
		bool hasNoShips = Player.Local.Ships[0] == null 
						&& Player.Local.Ships[1] == null 
						&& Player.Local.Ships[2] == null;
		
		// The checks short-circuit in order, so a negative SelectedShipIndex is caught before it
		// is used as an index.
		if(hasNoShips || Player.Local.SelectedShipIndex < 0 || Player.Local.Ships[Player.Local.SelectedShipIndex] == null)
		{
			// this player doesn't have a ship selected (or doesn't have any ships at all)
			ShipsToggle.value = true;
			ShipsToggle.GetComponent<ToggleExtender>().OnChange();
			ShipsPage.gameObject.SetActive(true);
		}else{
			// Ship status is only queried when a ship is selected; otherwise the player lands on
			// the Ships page with no query.
			QueryShipStatus();
			PlayToggle.value = true;
			PlayToggle.GetComponent<ToggleExtender>().OnChange();
			PlayPage.gameObject.SetActive(true);
		}
		
		MenuUI.Instance.BottomBar.SyncAchievements();
		
	}
	
	
	
	/// <summary>
	/// Every 0.2 to 0.75 seconds, punches the z rotation of one random wiggle object by 20 to 39
	/// degrees (the integer Random.Range excludes its maximum) over 1.5 seconds. An object that
	/// still has an iTween component is skipped, so tweens do not stack on it.
	/// </summary>
	IEnumerator Wiggling()
	{
		
		while(gameObject.activeInHierarchy)
		{
			GameObject wiggle = Wiggles[UnityEngine.Random.Range(0, Wiggles.Length)];
			if(!wiggle.GetComponent<iTween>())
			{
				iTween.PunchRotation(wiggle, iTween.Hash("amount",new Vector3(0,0,UnityEngine.Random.Range(20, 40)),"time",1.5f));
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(.2f,.75f));
		}
	}
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		// Unity stops a coroutine when its object is deactivated, so the coroutine is restarted on
		// every enable.
		StartCoroutine("Wiggling");
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		// Unsubscribing keeps a request that finishes later from calling QueryShipResult on a
		// destroyed component.
		if(query != null)
		{
			query.OnComplete -= QueryShipResult;
			query = null;
		}
	}
	
	/// <summary>
	/// Raises the logout click event.
	/// </summary>
	void OnLogoutClick()
	{
		if(MenuUI.Instance != null)
		{
			// With no selected ship, the back chain is skipped and the player is logged out at
			// once.
			if(Player.Local.SelectedShipIndex < 0)
			{
				Utilities.Logout();
				return;
			}
		
			// back buttons drive everything
			if(MenuUI.Instance.ShipPurchaseView.gameObject.activeInHierarchy)
			{
				// The first active view in this chain decides the step. The purchase view and the
				// ship view go back to the slots, the slots and the other pages go back to Play,
				// and logout happens only when none of them is active.
				MenuUI.Instance.ShipPurchaseView.gameObject.SetActive(false);
				MenuUI.Instance.ShipSlots.gameObject.SetActive(true);
			}
			else if(MenuUI.Instance.ShipSlots.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else if(MenuUI.Instance.ShipView.gameObject.activeInHierarchy)
			{
				MenuUI.Instance.ShipSlots.gameObject.SetActive(true);
				MenuUI.Instance.ShipView.gameObject.SetActive(false);
			}
			else if(MenuUI.Instance.Settings.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else if(MenuUI.Instance.Achievements.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else if(MenuUI.Instance.GameHistory.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else if(MenuUI.Instance.Leagues.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else if(MenuUI.Instance.Stats.gameObject.activeInHierarchy)
			{
				PlayToggle.value = true;
			}
			else 
			{
				Utilities.Logout();
			}
		}
		else
		{
			Utilities.Logout();	
		}
		
		
		
	}
	
	
	void OnAllTimeClick()
	{
		allTimePopup.gameObject.SetActive(true);
		// The all-time threshold is 100 points. For example, 45 points sets the slider to 0.45 and
		// the label to "Need 55 more points". At 100 or more, the label reads "Competing".
		allTimeSlider.value = Player.Local.AllTimePoints / 100.0f;
		if(Player.Local.AllTimePoints < 100.0f)
		{
			allTimeSliderLabel.text = "Need " + (100 - Player.Local.AllTimePoints) + " more points";
		}
		else
		{
			allTimeSliderLabel.text = "Competing";
		}
	}
	
	void OnWeeklyClick()
	{		
		weeklyPopup.gameObject.SetActive(true);
		// Same pattern as the all-time popup, with a threshold of 50. For example, 30 points gives
		// 0.6 and "Need 20 more points".
		weeklySlider.value = Player.Local.WeeklyPoints / 50.0f;
		if(Player.Local.WeeklyPoints < 50.0f)
		{
			weeklySliderLabel.text = "Need " + (50 - Player.Local.WeeklyPoints) + " more points";
		}
		else
		{
			weeklySliderLabel.text = "Competing";
		}
	}
	
	void OnDailyClick()
	{		
		dailyPopup.gameObject.SetActive(true);
		// Threshold 20. For example, 12 points gives 0.6 and "Need 8 more points".
		dailySlider.value = Player.Local.DailyPoints / 20.0f;
		if(Player.Local.DailyPoints < 20.0f)
		{
			dailySliderLabel.text = "Need " + (20 - Player.Local.DailyPoints) + " more points";
		}
		else
		{
			dailySliderLabel.text = "Competing";
		}
	}
		
	public void QueryShipStatus()
	{
		// A call made while a query is still pending is dropped. The pending result will still
		// raise ShipStatesUpdated.
		if(query == null)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("f", "5");
			query = Interop.Instance.SendRequest(param, Interop.OperationCodes.Runtime);
			query.OnComplete += QueryShipResult;
		}
	}
	
	/// <summary>
	/// Queries the ship result.
	/// </summary>
	public void QueryShipResult()
	{
		// Reads Request.current, so this method relies on being called from the OnComplete of the
		// request it answers.
		Dictionary<string, object> response = Request.current.Response;
		if(response != null)
		{
			// The sprite is hidden and every ship's flags are cleared first, so any ship that is
			// missing from the response ends up idle.
			MenuUI.Instance.Sidebar.YourTurnSprite.gameObject.SetActive(false);
			for(int i=0;i<Player.Local.Ships.Length;i++)
			{
				if(Player.Local.Ships[i] != null)
				{
					Player.Local.Ships[i].IsInBattle = false;
					Player.Local.Ships[i].WaitingForLocalPlayer = false;
					Player.Local.Ships[i].IsChallenging = false;
				}
			}
			
			foreach(KeyValuePair<string, object> kv in response)
			{
				// Keys are ship ids as strings. Convert.ToInt32 throws on a non-numeric key.
				int shipId = System.Convert.ToInt32(kv.Key);
				if(kv.Value.ToString().Contains("in_game"))
				{
					// Only the first three slots are searched here, while the reset loop above
					// covers the whole Ships array.
					for(int i=0;i<3;i++)
					{
						if(Player.Local.Ships[i] != null && Player.Local.Ships[i].Id == shipId)
						{
							Player.Local.Ships[i].IsInBattle = true;
							
							// "in_game_sl_ai" is tested before "in_game_sl" because the shorter
							// text is contained in the longer one. Reversing the order would file
							// AI matches as StarLeague.
							if(kv.Value.ToString().Contains("in_game_sl_ai"))
								Player.Local.Ships[i].InBattleType = Ship.BattleType.StarLeagueAi;
							else if(kv.Value.ToString().Contains("in_game_sl"))
								Player.Local.Ships[i].InBattleType = Ship.BattleType.StarLeague;
							else
								Player.Local.Ships[i].InBattleType = Ship.BattleType.Legacy;
							
							if(kv.Value.ToString().Contains("waiting"))
							{
								MenuUI.Instance.Sidebar.YourTurnSprite.gameObject.SetActive(true);
								Player.Local.Ships[i].WaitingForLocalPlayer = true;
					            // Stopping the tween and resetting the scale before starting a new
					            // one means that several waiting ships, or repeated queries, give
					            // one pulse between scale 1 and 1.25 instead of stacked tweens.
					            iTween.Stop(MenuUI.Instance.Sidebar.YourTurnSprite.gameObject);
            					MenuUI.Instance.Sidebar.YourTurnSprite.gameObject.transform.localScale = Vector3.one;
            					iTween.ScaleTo(MenuUI.Instance.Sidebar.YourTurnSprite.gameObject, iTween.Hash("scale",new Vector3(1.25f,1.25f,1f),"looptype",iTween.LoopType.pingPong));
							}
						}
					}
				}
				else if(kv.Value.ToString() == "challenging")
				{
					// Unlike "in_game", which is a substring test, challenging needs an exact
					// match of the whole value.
					for(int i=0;i<3;i++)
					{
						if(Player.Local.Ships[i] != null && Player.Local.Ships[i].Id == shipId)
						{
							Player.Local.Ships[i].IsChallenging = true;
						}
					}
				}
			}
		}
		
		if(ShipStatesUpdated != null)
			ShipStatesUpdated();
		
		// Releasing the request here lets the next QueryShipStatus call send a new one.
		if(query != null)
		{
			query.OnComplete -= QueryShipResult;
			query = null;
		}
	}
	
	/// <summary>
	/// Raises the toggle change events.
	/// </summary>
	void OnPlayChange()
	{
		// All five change handlers share this body, so which toggle fired does not matter; each
		// page's active state simply mirrors its own toggle.
		PlayPage.gameObject.SetActive(PlayToggle.value);
		ShipsPage.gameObject.SetActive(ShipsToggle.value);
		StatsPage.gameObject.SetActive(StatsToggle.value);
		SettingsPage.gameObject.SetActive(SettingsToggle.value);
		InfoPage.gameObject.SetActive(InfoToggle.value);
	}
	void OnShipsChange()
	{
		PlayPage.gameObject.SetActive(PlayToggle.value);
		ShipsPage.gameObject.SetActive(ShipsToggle.value);
		StatsPage.gameObject.SetActive(StatsToggle.value);
		SettingsPage.gameObject.SetActive(SettingsToggle.value);
		InfoPage.gameObject.SetActive(InfoToggle.value);
	}
	void OnStatsChange()
	{
		PlayPage.gameObject.SetActive(PlayToggle.value);
		ShipsPage.gameObject.SetActive(ShipsToggle.value);
		StatsPage.gameObject.SetActive(StatsToggle.value);
		SettingsPage.gameObject.SetActive(SettingsToggle.value);
		InfoPage.gameObject.SetActive(InfoToggle.value);
	}
	void OnSettingsChange()
	{
		PlayPage.gameObject.SetActive(PlayToggle.value);
		ShipsPage.gameObject.SetActive(ShipsToggle.value);
		StatsPage.gameObject.SetActive(StatsToggle.value);
		SettingsPage.gameObject.SetActive(SettingsToggle.value);
		InfoPage.gameObject.SetActive(InfoToggle.value);
	}
	void OnInfoChange()
	{
		PlayPage.gameObject.SetActive(PlayToggle.value);
		ShipsPage.gameObject.SetActive(ShipsToggle.value);
		StatsPage.gameObject.SetActive(StatsToggle.value);
		SettingsPage.gameObject.SetActive(SettingsToggle.value);
		InfoPage.gameObject.SetActive(InfoToggle.value);
	}
	
}
