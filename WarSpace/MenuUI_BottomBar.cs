/*
 * Drives the main menu's bottom bar: profile name and picture, the salvage counter, the selected
 * ship's rating and ranks, the message of the day, and popups for unlocks, achievements, incoming
 * challenges and finished battles. Server calls go through Interop.Instance.SendRequest with an
 * "f" code. Each pending call is held in its own field, which doubles as an in-flight guard and is
 * in most cases cleared by its completion handler; that handler reads the reply from
 * Request.current. Showing a ship starts a chain: a rank fetch, then on its completion a fetch of
 * finished game results. Two coroutines started in OnEnable loop while the bar is active, and
 * Update redraws salvage and runs a one-minute timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuUI_BottomBar : MonoBehaviour
{
	/// <summary>
	/// Sprite avatar that also opens RatingInfoPopup when clicked; RefreshProfilePicture enables
	/// either it or profileFacebookPicture, not both.
	/// </summary>
	public UISprite profilePicture;

	public UITexture profileFacebookPicture;

	public UILabel profileName;

	public UILabel salvageLabel;

	public UIButton salvageButton;

	public UILabel rating;

	public UILabel allTimeRank;

	public UILabel liveWeeklyRank;

	public UILabel liveDailyRank;

	public UILabel MotdTitle;

	public UILabel MotdDescription;

	public UILabel MotdLastUpdated;

	public MenuUI_Popup RatingInfoPopup;

	public GameObject motdContainer;

	/// <summary>
	/// Queue of achievement ids the server flagged as rewarded; OnSyncAchievements shows the first
	/// and OnAchievementsClosed shows each later one.
	/// </summary>
	private List<int> NewAchievementsList = new List<int>();

	/// <summary>
	/// Salvage amount from the previous frame; Update compares against it so the pop animation
	/// plays only when the amount changes.
	/// </summary>
	private float lastSalvageQuantity;

	public MenuUI_Popup getSalvagePopup;

	public MenuUI_OldGame oldBattle;

	public MenuUI_Popup ChallengePopup;

	public MenuUI_IncomingChallengePopup IncomingChallengePopup;

	public MenUI_AchievementPopup AchievementsPopup;

	public MenuUI_Popup rateApp;

	/// <summary>
	/// Each Request field holds the pending call of its kind; non-null means in flight, so the
	/// matching method sends nothing new until the completion handler sets it back to null.
	/// </summary>
	private Request rankRequest;

	/// <summary>
	/// Left set after an incoming challenge arrives, which pauses polling until
	/// OnIncomingChallengeClosed clears it.
	/// </summary>
	private Request challengePoll;

	private Request syncAchievementsRequest;

	private Request motdSync;

	private Request consumeRequest;

	/// <summary>
	/// Start of the one-minute timer checked in Update; OnEnable, OnApplicationPause and Update
	/// itself reset it.
	/// </summary>
	private DateTime LastAdvertTime;

	public MenuUI_Popup unlockedScans;

	public MenuUI_Popup unlockedAirstrikes;

	public MenuUI_Popup unlockedDefenseRegen;

	public MenuUI_Popup unlockedDisruptor;

	public MenuUI_Popup unlockedMicroJumps;

	public MenuUI_Popup unlockedRepairBots;

	public UILabel shipName;

	public UILabel shipRating;

	public UILabel shipClassRank;

	public UILabel shipUniversalRank;

	public UILabel shipClass;

	/// <summary>
	/// Texts DisplayText shows after its headings; HandleShipChange sets them to placeholders and
	/// OnGetStarLeagueRankComplete to formatted values.
	/// </summary>
	private string classValue;

	private string universalValue;

	private string ratingValue;

	private void Start()
	{
		// Start runs once, after the first OnEnable, so taking the baseline here keeps Update from
		// animating the starting amount.
		lastSalvageQuantity = Player.Local.Salvage;
		UIEventListener.Get(salvageButton.gameObject).onClick += delegate
		{
			getSalvagePopup.gameObject.SetActive(true);
		};
		UIEventListener.Get(profilePicture.gameObject).onClick += delegate
		{
			RatingInfoPopup.gameObject.SetActive(true);
		};
		// Popup close events drive the challenge poll reset and the achievement queue.
		IncomingChallengePopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnIncomingChallengeClosed;
		AchievementsPopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnAchievementsClosed;
		// Subscriptions to singletons that outlive this bar; OnDestroy removes them.
		MenuUI.Instance.OnShipAttributeChange += HandleOnShipAttributeChange;
		MenuUI.Instance.OnShipChange += HandleShipChange;
		Config.Instance.OnFacebookProfilePictureChanged += RefreshProfilePicture;
		rateApp.OnPopupClosed += delegate
		{
			// Only an Ok close opens the store page; any other close reason does nothing.
			if (rateApp.Result == MenuUI_Popup.CloseReason.Ok)
			{
				Application.OpenURL("market://details?id=com.galsaria.warspace");
			}
		};
	}

	/// <summary>
	/// Resets the ship panel to placeholders, zeroes the cached rating and ranks on the selected
	/// ship, then requests fresh ranks; a negative SelectedShipIndex means no ship and stops before
	/// any request.
	/// </summary>
	private void HandleShipChange()
	{
		Ship ship = ((Player.Local.SelectedShipIndex < 0) ? null : Player.Local.Ships[Player.Local.SelectedShipIndex]);
		shipRating.text = "Rating";
		shipClassRank.text = "Class";
		shipUniversalRank.text = "Universal";
		ratingValue = "Unrated";
		classValue = "Unranked";
		universalValue = "Unranked";
		if (ship == null)
		{
			shipName.text = "No ship selected";
			return;
		}
		shipClass.text = Player.Local.Ships[Player.Local.SelectedShipIndex].Weight + " tonne " + Utilities.WeightToClass(Player.Local.Ships[Player.Local.SelectedShipIndex].Weight);
		shipName.text = ship.Name;
		// Until OnGetStarLeagueRankComplete succeeds the ship holds zeros, which its formatting
		// treats as unrated and unranked.
		ship.Rating = 0f;
		ship.ClassRank = 0;
		ship.UniversalRank = 0;
		RetrieveStarLeagueRanks();
	}

	/// <summary>
	/// Reacts to edits of the selected ship by refreshing name and class, then checking weight
	/// thresholds. Each feature unlock popup shows once, because its UsefulBools flag is set and
	/// saved before showing; each class achievement not yet earned is requested from the server,
	/// and that request's completion calls SyncAchievements.
	/// </summary>
	private void HandleOnShipAttributeChange()
	{
		Ship ship = ((Player.Local.SelectedShipIndex < 0) ? null : Player.Local.Ships[Player.Local.SelectedShipIndex]);
		if (ship != null)
		{
			shipClass.text = ship.Weight + " tonne " + Utilities.WeightToClass(ship.Weight);
			shipName.text = ship.Name;
			Utilities.VerifyLocalData();
			// The checks are independent, so a weight past several thresholds opens several popups
			// in one call, each one saving state.
			bool heavyEnough = ship.Weight >= Config.DeepScanWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenScanAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenScanAchievement] = true;
				unlockedScans.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Config.AirstrikeWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenAirstrikeAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenAirstrikeAchievement] = true;
				unlockedAirstrikes.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Config.DefenseRestoreWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenDefenseRegenAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenDefenseRegenAchievement] = true;
				unlockedDefenseRegen.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Config.MicroJumpWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenMicroJumpAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenMicroJumpAchievement] = true;
				unlockedMicroJumps.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Config.DisruptorWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenDisruptorAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenDisruptorAchievement] = true;
				unlockedDisruptor.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Config.RepairBotsWeight;
			if (heavyEnough && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenRepairBotsAchievement])
			{
				Player.Local.UsefulBools[(int)Player.UsefulBooleans.HasSeenRepairBotsAchievement] = true;
				unlockedRepairBots.gameObject.SetActive(true);
				Utilities.SaveState(Player.Local, "local");
			}
			heavyEnough = ship.Weight >= Utilities.FrigateWeight;
			// Achieved stays null until a sync reports the achievement, so a missing value means
			// not yet earned.
			if (heavyEnough && !Achievements.AllAchievements[25].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "25");
				// When this completes, SyncAchievements reloads the full achievement list from the
				// server.
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
			heavyEnough = ship.Weight >= Utilities.DestroyerWeight;
			if (heavyEnough && !Achievements.AllAchievements[6].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "6");
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
			heavyEnough = ship.Weight >= Utilities.CruiserWeight;
			if (heavyEnough && !Achievements.AllAchievements[26].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "26");
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
			heavyEnough = ship.Weight >= Utilities.HeavyCruiserWeight;
			if (heavyEnough && !Achievements.AllAchievements[27].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "27");
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
			heavyEnough = ship.Weight >= Utilities.BattleshipWeight;
			if (heavyEnough && !Achievements.AllAchievements[7].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "7");
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
			heavyEnough = ship.Weight >= Utilities.DreadnoughtWeight;
			if (heavyEnough && !Achievements.AllAchievements[28].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "28");
				Request request = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				request.OnComplete += SyncAchievements;
			}
		}
	}

	/// <summary>
	/// Detaches from singletons and pending requests so their callbacks cannot reach a destroyed
	/// component; the null checks cover singletons already gone at teardown.
	/// </summary>
	private void OnDestroy()
	{
		if (MenuUI.Instance != null)
		{
			MenuUI.Instance.OnShipAttributeChange -= HandleOnShipAttributeChange;
			MenuUI.Instance.OnShipChange -= HandleShipChange;
		}
		if (Config.Instance != null)
		{
			Config.Instance.OnFacebookProfilePictureChanged -= RefreshProfilePicture;
		}
		if (rankRequest != null)
		{
			rankRequest.OnComplete -= OnGetStarLeagueRankComplete;
		}
		if (motdSync != null)
		{
			motdSync.OnComplete -= OnReceiveMotd;
		}
		if (syncAchievementsRequest != null)
		{
			syncAchievementsRequest.OnComplete -= OnSyncAchievements;
		}
	}

	/// <summary>
	/// Alternates the ship labels between headings for 2 seconds and values for 5 seconds, a 7
	/// second cycle; the value fields are read each cycle, so new ranks appear on the next pass.
	/// </summary>
	private IEnumerator DisplayText()
	{
		while (base.gameObject.activeInHierarchy)
		{
			shipRating.text = "Rating";
			shipClassRank.text = "Class";
			shipUniversalRank.text = "Universal";
			yield return new WaitForSeconds(2f);
			shipRating.text = ratingValue;
			shipClassRank.text = classValue;
			shipUniversalRank.text = universalValue;
			yield return new WaitForSeconds(5f);
		}
	}

	private void OnEnable()
	{
		// Both coroutines end when the object is disabled, so each enable starts a fresh pair.
		StartCoroutine("DisplayText");
		profileName.text = Player.Local.Username;
		profilePicture.spriteName = Player.GetSpriteName(Player.Local.ProfilePicture);
		allTimeRank.text = "-";
		liveWeeklyRank.text = "-";
		liveDailyRank.text = "-";
		// Resets the ship panel and starts the rank request chain each time the bar is shown.
		HandleShipChange();
		RefreshProfilePicture();
		// A FacebookId of "0" is treated the same as no linked account.
		if (!string.IsNullOrEmpty(Player.Local.FacebookId) && Player.Local.FacebookId != "0")
		{
			global::Prime31.Facebook.instance.getMe(Config.Instance.OnFacebookGetMe);
		}
		if (Battle.DidWinBattle)
		{
			// After a win the timer starts 0.85 minutes in the past, so the over-one-minute check
			// in Update passes after about 9 seconds (1.0 − 0.85 = 0.15 min) instead of 60.
			LastAdvertTime = DateTime.Now.AddMinutes(-0.8500000238418579);
		}
		else
		{
			LastAdvertTime = DateTime.Now;
		}
		StartCoroutine("ChallengePoll");
		// Shares the 8-battle trigger with the rating prompt in OnReceiveMotd, which bumps
		// BattlesPlayed to 9.
		if (Player.Local.BattlesPlayed == 8 && Player.Local.Username.Contains("player"))
		{
			MenuUI.Instance.GenericPrompt.Title.text = "Secure your Account!";
			MenuUI.Instance.GenericPrompt.Detail.text = "You have an unsecure 'player' account - please make sure you set up your password within the game settings.";
			MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Fetches the full achievement list unless a sync is pending; calls made meanwhile are
	/// dropped, not queued, so several completions in a row yield one sync.
	/// </summary>
	public void SyncAchievements()
	{
		if (syncAchievementsRequest == null)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("f", "8");
			syncAchievementsRequest = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			syncAchievementsRequest.OnComplete += OnSyncAchievements;
		}
	}

	/// <summary>
	/// Rebuilds achievement state from the reply. Every Achieved is cleared first, so ids absent
	/// from the reply end up not achieved. Each numeric key is an achievement id with a date value
	/// and needs matching fb_ and reward_ entries; any other non-prefixed, non-numeric key makes
	/// int.Parse throw. The date is parsed before the id is checked, so unknown ids still need a
	/// valid date.
	/// </summary>
	private void OnSyncAchievements()
	{
		if (Request.current.successful && Request.current.Response != null)
		{
			Dictionary<string, object> response = Request.current.Response;
			foreach (Achievement achievement in Achievements.AllAchievements.Values)
			{
				achievement.Achieved = null;
			}
			foreach (KeyValuePair<string, object> item in response)
			{
				if (item.Key.Contains("reward_"))
				{
					continue;
				}
				if (item.Key.Contains("tw_"))
				{
					continue;
				}
				if (item.Key.Contains("fb_"))
				{
					continue;
				}
				int key = int.Parse(item.Key);
				DateTime achievedAt = DateTime.Parse(item.Value.ToString());
				if (!Achievements.AllAchievements.ContainsKey(key))
				{
					continue;
				}
				DateTime? achieved = Achievements.AllAchievements[key].Achieved;
				if (!achieved.HasValue)
				{
					Achievements.AllAchievements[key].Achieved = achievedAt;
				}
				Achievements.AllAchievements[key].FacebookShared = response["fb_" + key].ToString() == "1";
				// A reward flag of "1" queues the id for the new-achievement popup.
				if (response["reward_" + key].ToString() == "1")
				{
					NewAchievementsList.Add(key);
				}
			}
			if (NewAchievementsList.Count > 0)
			{
				AchievementsPopup.IsNewAchievement = true;
				AchievementsPopup.AchievementReferenced = Achievements.AllAchievements[NewAchievementsList[0]];
				AchievementsPopup.gameObject.SetActive(true);
				NewAchievementsList.RemoveAt(0);
			}
		}
		// Released on failure too, so the next SyncAchievements call can send again.
		syncAchievementsRequest.OnComplete -= OnSyncAchievements;
		syncAchievementsRequest = null;
	}

	/// <summary>
	/// Each close shows the next queued id, so a queue of three ids yields three popups in turn.
	/// </summary>
	private void OnAchievementsClosed()
	{
		if (NewAchievementsList.Count > 0)
		{
			AchievementsPopup.IsNewAchievement = true;
			AchievementsPopup.AchievementReferenced = Achievements.AllAchievements[NewAchievementsList[0]];
			AchievementsPopup.gameObject.SetActive(true);
			NewAchievementsList.RemoveAt(0);
		}
	}

	/// <summary>
	/// Clearing the field lets ChallengePoll resume sending once the challenge popup is gone.
	/// </summary>
	private void OnIncomingChallengeClosed()
	{
		challengePoll = null;
	}

	/// <summary>
	/// Requests the message of the day unless one is pending, hiding the container until a reply
	/// with ReturnCode 1 shows it again.
	/// </summary>
	public void SyncMotd()
	{
		if (motdSync == null)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("f", "24");
			motdSync = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			motdSync.OnComplete += OnReceiveMotd;
			motdContainer.SetActive(false);
		}
	}

	/// <summary>
	/// With ReturnCode 1 the reply carries title t, description d and a Unix timestamp u; any other
	/// successful code shows built-in text, and a failed request leaves the labels as they were.
	/// The rating prompt is checked whatever the outcome.
	/// </summary>
	private void OnReceiveMotd()
	{
		if (Request.current.successful)
		{
			if (Request.current.ReturnCode == 1)
			{
				Dictionary<string, object> response = Request.current.Response;
				MotdTitle.text = response["t"].ToString();
				MotdDescription.text = response["d"].ToString();
				int timeStamp = int.Parse(response["u"].ToString());
				DateTime date = Utilities.ConvertFromUnixTimestamp(timeStamp);
				MotdLastUpdated.text = date.ToString("dddd d MMMM, hh:mm tt");
				MotdLastUpdated.gameObject.SetActive(true);
				motdContainer.SetActive(true);
			}
			else
			{
				MotdTitle.text = "Welcome to WarSpace";
				MotdDescription.text = "All Services running normally. Enjoy your games!";
				MotdLastUpdated.gameObject.SetActive(false);
				motdContainer.SetActive(false);
			}
		}
		motdSync.OnComplete -= OnReceiveMotd;
		motdSync = null;
		// At exactly 8 battles the rating prompt opens and BattlesPlayed is bumped to 9 and saved,
		// so it fires once.
		bool isFirstBattle = Player.Local.BattlesPlayed == 1;
		if (!isFirstBattle)
		{
			if (Player.Local.BattlesPlayed == 8)
			{
				rateApp.gameObject.SetActive(true);
				Player.Local.BattlesPlayed++;
				Utilities.SaveState(Player.Local, "local");
			}
		}
	}

	/// <summary>
	/// Unsubscribes first. ReturnCode 4 carries an incoming challenge: player and ship data are
	/// copied into fresh objects on the popup with the challenge id, and challengePoll stays set so
	/// no new poll goes out while it is open. Any other result clears challengePoll for the next
	/// poll.
	/// </summary>
	private void OnChallengePollComplete()
	{
		Request request = Request.current;
		challengePoll.OnComplete -= OnChallengePollComplete;
		if (request.successful)
		{
			if (request.ReturnCode == 4)
			{
				Dictionary<string, object> response = request.Response;
				IncomingChallengePopup.HostilePlayerData = new Player();
				IncomingChallengePopup.HostileShipData = new Ship();
				Dictionary<string, object> shipData = response["ship"] as Dictionary<string, object>;
				Dictionary<string, object> playerData = response["player"] as Dictionary<string, object>;
				Utilities.SyncData(IncomingChallengePopup.HostilePlayerData, playerData);
				Utilities.SyncData(IncomingChallengePopup.HostileShipData, shipData);
				IncomingChallengePopup.ChallengeId = int.Parse(response["cid"].ToString());
				IncomingChallengePopup.gameObject.SetActive(true);
			}
			else
			{
				challengePoll = null;
			}
		}
		else
		{
			challengePoll = null;
		}
	}

	/// <summary>
	/// Every 10 seconds while active, sends one poll for the selected ship if none is pending,
	/// neither challenge popup is open, a ship is selected and the player accepts challenges.
	/// </summary>
	private IEnumerator ChallengePoll()
	{
		while (base.gameObject.activeInHierarchy)
		{
			yield return new WaitForSeconds(10f);
			if (challengePoll == null && !ChallengePopup.gameObject.activeInHierarchy && !IncomingChallengePopup.gameObject.activeInHierarchy && Player.Local.Ships != null && Player.Local.SelectedShipIndex >= 0 && Player.Local.Ships[Player.Local.SelectedShipIndex] != null && Player.Local.AcceptsChallenges)
			{
				Dictionary<string, object> req = new Dictionary<string, object>();
				req.Add("f", "7");
				req.Add("shipId", Player.Local.Ships[Player.Local.SelectedShipIndex].Id.ToString());
				challengePoll = Interop.Instance.SendRequest(req, Interop.OperationCodes.Runtime);
				challengePoll.OnComplete += OnChallengePollComplete;
			}
		}
	}

	/// <summary>
	/// Shows either the Facebook picture texture or the chosen sprite; clearing mainTexture drops
	/// the texture reference when switching back to the sprite.
	/// </summary>
	public void RefreshProfilePicture()
	{
		if (Player.Local.UseFacebookProfilePicture)
		{
			profilePicture.enabled = false;
			profileFacebookPicture.enabled = true;
			profileFacebookPicture.mainTexture = Config.Instance.FacebookProfilePicture;
		}
		else
		{
			profilePicture.spriteName = Player.Local.SpriteName;
			profilePicture.enabled = true;
			profileFacebookPicture.enabled = false;
			profileFacebookPicture.mainTexture = null;
		}
	}

	/// <summary>
	/// Pausing and resuming both restart the timer, so time in the background does not count toward
	/// the one-minute wait; resuming also refreshes the ranks.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			LastAdvertTime = DateTime.Now;
		}
		else
		{
			LastAdvertTime = DateTime.Now;
			RetrieveStarLeagueRanks();
		}
	}

	/// <summary>
	/// Sends one rank request with the selected ship's id and weight; does nothing if one is
	/// pending or no ship is selected.
	/// </summary>
	public void RetrieveStarLeagueRanks()
	{
		Ship ship = ((Player.Local.SelectedShipIndex < 0) ? null : Player.Local.Ships[Player.Local.SelectedShipIndex]);
		if (rankRequest == null && ship != null)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("f", "29");
			dictionary.Add("sid", ship.Id.ToString());
			dictionary.Add("weight", ship.Weight.ToString());
			rankRequest = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			rankRequest.OnComplete += OnGetStarLeagueRankComplete;
		}
	}

	/// <summary>
	/// Reads class rank cr, universal rank ur and rating rat into whichever ship is selected when
	/// the reply arrives. Zero means none: rating 0 shows Unrated, rank 0 shows Unranked, rating
	/// 4.27 shows 4.3, and rank 3 shows "3" plus Utilities.Ordinal's suffix. Whatever the outcome,
	/// the request is released and game results are fetched next.
	/// </summary>
	private void OnGetStarLeagueRankComplete()
	{
		Ship ship = ((Player.Local.SelectedShipIndex < 0) ? null : Player.Local.Ships[Player.Local.SelectedShipIndex]);
		if (Request.current.successful && ship != null)
		{
			ship.ClassRank = int.Parse(Request.current.Response["cr"].ToString());
			ship.UniversalRank = int.Parse(Request.current.Response["ur"].ToString());
			ship.Rating = float.Parse(Request.current.Response["rat"].ToString());
			if (ship.Rating == 0f)
			{
				ratingValue = "Unrated";
			}
			else
			{
				ratingValue = ship.Rating.ToString("0.0");
			}
			if (ship.ClassRank == 0)
			{
				classValue = "Unranked";
			}
			else
			{
				classValue = ship.ClassRank.ToString("0") + Utilities.Ordinal(ship.ClassRank);
			}
			if (ship.UniversalRank == 0)
			{
				universalValue = "Unranked";
			}
			else
			{
				universalValue = ship.UniversalRank.ToString("0") + Utilities.Ordinal(ship.UniversalRank);
			}
		}
		rankRequest.OnComplete -= OnGetStarLeagueRankComplete;
		rankRequest = null;
		ConsumeGameResults();
	}

	/// <summary>
	/// Fetches finished battle results unless a fetch is pending; reached after every rank request
	/// completes.
	/// </summary>
	public void ConsumeGameResults()
	{
		if (consumeRequest == null)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("f", "19");
			consumeRequest = Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			consumeRequest.OnComplete += OnGetGameResultsComplete;
		}
	}

	/// <summary>
	/// Each reply key containing "rslt" holds one battle dictionary with eonars, an end time, a
	/// username under either Username or username, and winnerId only when someone won. Results go
	/// to oldBattle, which opens when its list is non-empty.
	/// </summary>
	private void OnGetGameResultsComplete()
	{
		if (Request.current.successful)
		{
			Dictionary<string, object> response = Request.current.Response;
			float totalEonars = 0f;
			foreach (KeyValuePair<string, object> item in response)
			{
				if (!item.Key.Contains("rslt"))
				{
					continue;
				}
				MenuUI_OldGame.BattleResult battleResult = new MenuUI_OldGame.BattleResult();
				Dictionary<string, object> dictionary = item.Value as Dictionary<string, object>;
				float eonars = float.Parse(dictionary["eonars"].ToString());
				if (!dictionary.ContainsKey("Username"))
				{
					battleResult.username = dictionary["username"].ToString();
				}
				else
				{
					battleResult.username = dictionary["Username"].ToString();
				}
				battleResult.reward = eonars.ToString("0.0");
				totalEonars += eonars;
				battleResult.endTime = DateTime.Parse(dictionary["end"].ToString());
				// A winnerId equal to the local player's id gives Victory and any other id Defeat;
				// no winnerId gives Draw.
				if (dictionary.ContainsKey("winnerId"))
				{
					int winnerId = int.Parse(dictionary["winnerId"].ToString());
					if (winnerId == Player.Local.Id)
					{
						battleResult.outcome = "Victory";
					}
					else
					{
						battleResult.outcome = "Defeat";
					}
				}
				else
				{
					battleResult.outcome = "Draw";
				}
				oldBattle.Results.Add(battleResult);
			}
			if (oldBattle.Results.Count > 0)
			{
				oldBattle.gameObject.SetActive(true);
			}
		}
		consumeRequest.OnComplete -= OnGetGameResultsComplete;
		consumeRequest = null;
	}

	/// <summary>
	/// Redraws salvage each frame: above 10000 it shows thousands with one decimal, so 12345
	/// becomes 12.3k; from 100 up to exactly 10000 it rounds to whole units, so 250.6 becomes 251;
	/// below 100 it keeps one decimal, so 42.37 becomes 42.4.
	/// </summary>
	private void Update()
	{
		if (Player.Local.Salvage > 10000f)
		{
			salvageLabel.text = (Player.Local.Salvage / 1000f).ToString("0.0k");
		}
		else if (Player.Local.Salvage >= 100f)
		{
			salvageLabel.text = Player.Local.Salvage.ToString("0");
		}
		else
		{
			salvageLabel.text = Player.Local.Salvage.ToString("0.0");
		}
		if (lastSalvageQuantity != Player.Local.Salvage)
		{
			lastSalvageQuantity = Player.Local.Salvage;
			// Resetting scale first makes ScaleFrom animate from 1.5 back to 1 even if an earlier
			// pop was still running.
			salvageLabel.transform.localScale = Vector3.one;
			iTween.ScaleFrom(salvageLabel.gameObject, iTween.Hash("scale", new Vector3(1.5f, 1.5f, 1.5f), "time", 0.5f, "easetype", iTween.EaseType.easeInOutCirc));
		}
		// Passes only after more than a minute since LastAdvertTime, past the first battle, with
		// ads not disabled, no popup, matchmaking wait or guide showing, and over a minute since
		// the connection was restored; it then clears the win flag and restarts the timer.
		if ((DateTime.Now - LastAdvertTime).TotalMinutes > 1.0 && Player.Local.BattlesPlayed > 1 && !Player.Local.HasDisabledAds && MenuUI_Popup.Current == null && !MenuUI.Instance.Play.MatchmakingWait.gameObject.activeInHierarchy && (DateTime.Now - Interop.Instance.lastConnectionRestoreTime).TotalMinutes > 1.0 && MenuUI_Guides.ActiveGuide == null)
		{
			Battle.DidWinBattle = false;
			LastAdvertTime = DateTime.Now;
		}
	}
}
