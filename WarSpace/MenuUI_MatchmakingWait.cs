using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Waiting screen for an opponent. Enabling it joins the queue ("30" star league, "14" legacy),
/// then it polls ("31"/"3") every 2.5 s for up to 30 s. Disabling it always sends a cancel
/// ("32"/"15").
/// </summary>
public class MenuUI_MatchmakingWait : MonoBehaviour
{
	public GameObject PlayTopBar;
	public GameObject StartGamePage;

	public UIButton cancelButton;

	Request poll;

	public UILabel matchmakingText;

	public UILabel tidbit;

	// Used to terminate the waiting for poll thread.
	private bool cancel;

	public UISlider timeout;

	public UIToggle easyAi;
	public UIToggle mediumAi;
	public UIToggle hardAi;

	public GameObject aiBar;

	// set by MenuUI_Play, if true we are trying to find a star league opponent, else legacy
	public bool starLeague;

	// used to determine if the AI game should actually launch, or if we should instead some other screen after cancel completion
	private bool launchAiAfterCancel;

	/// <summary>
	/// Some names appear twice, which makes those names twice as likely to be picked.
	/// </summary>
	private string[] ai_ships = new [] {
			"Odyssey",
			"Fairchild",
			"Nimbus",
			"Pathfinder",
			"Suzuya",
			"Tempest",
			"Ticonderoga",
			"Salvation",
			"Kirov",
			"Repel",
			"Eagle",
			"Firebird",
			"Shinano",
			"Esmeralda",
			"Vengeance",
			"Britannia",
			"Akira",
			"Gryphon",
			"Repulse",
			"Adeplhi",
			"Executive",
			"Barcelona",
			"Akagi",
			"Bounty",
			"Britannia",
			"Defiant",
			"Gryphon",
			"Horizon",
			"Venture",
			"Hotspur",
			"Scharnhorst",
			"Washington",
			"Dakota",
			"Lexington",
			"Crazy Horse",
			"Washington",
			"Antilla",
			"Soyuz",
			"Aries",
			"Papigoose",
			"Dakota",
			"Budapest",
			"Akira",
			"Aurora",
			"Mikuma",
			"Portland",
			"Warspite",
		};

	private void Start()
	{
		UIEventListener.Get (cancelButton.gameObject).onClick += OnCancelClick;
	}

	private void OnDestroy(){
		if (poll != null)
			poll.OnComplete -= OnPollComplete;
	}

	/// <summary>
	/// Callback for when the cancel button is clicked
	/// </summary>
	/// <param name="obj"></param>
	private void OnCancelClick(GameObject obj)
	{
		cancel = true;
		cancelButton.isEnabled = false;

		CancelMatchmake ();
	}

	/// <summary>
	/// launchAiAfterCancel is read only in WaitForPollFinish, after the cancel reply and a further
	/// poll. Setting it after CancelMatchmake is early enough.
	/// </summary>
	public void OnAiClick()
	{
		cancel = true;
		CancelMatchmake ();

		// we should immediately launch the AI after cancel has completed
		launchAiAfterCancel = true;
	}

	public void CancelMatchmake()
	{
		// Does nothing when the screen is inactive. OnDisable sends its own cancel in that case.
		if (!gameObject.activeInHierarchy)
			return;

		matchmakingText.text = "Attempting to cancel...";

		// Request that we cancel the match making query to the back end
		Dictionary<string, object> data = new Dictionary<string, object>();

		// change function base on whether we are trying to cancel a star league or normal match
		if (starLeague)
			data.Add("f", "32");
		else
			data.Add("f", "15");

		Request request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
		request.OnComplete += OnCancelComplete;
	}

	IEnumerator PollForMatchmakingResult()
	{
		System.DateTime startTime = DateTime.Now;

		// A new poll is sent only once the previous one has completed and cleared poll, so at most
		// one poll is in flight. cancel is read only once per 2.5 s tick.
		while (gameObject.activeInHierarchy && !cancel)
		{
			if (poll == null)
			{
				double sec = (DateTime.Now - startTime).TotalSeconds;
				// Fraction of the 30 s window used so far: 15 s gives 0.5.
				timeout.value = (float)(sec / 30f);

				// just poll until we hit 30 seconds
				if (sec <= 30)
				{
					Dictionary<string, object> data = new Dictionary<string, object>();

					// we care about whether we are starleague or not
					if (starLeague)
						data.Add("f", "31");
					else
						data.Add("f", "3");

					// Whole seconds elapsed, truncated: 12.7 s is sent as "12".
					data.Add("poll_time", ((int)sec).ToString());
					poll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
					poll.OnComplete += OnPollComplete;
				}
				else
				{


					// Handle what to do if we didn't find a match
					// legacy launches ai automatically
					// starleague returns to main screen


					// if we did not find a starleague match after 30 seconds, return to main screen with failure message
					if (starLeague)
					{
						Dictionary<string, object> data = new Dictionary<string, object>();
						
						if (starLeague)
						{
							data.Add("f", "33");
							data.Add("shipId", Player.Local.Ships[Player.Local.SelectedShipIndex].Id.ToString());
						}
						
						poll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
						poll.OnComplete += OnPollComplete;
					}
					else
					{
						// Its the legacy
						LaunchAiGame(true);
					}
				}

			}

			// Adds one dot per tick. On the fourth dot all four are removed, so the text shows 1,
			// 2, 3, then 0 dots.
			matchmakingText.text += ".";

			if (matchmakingText.text.Contains("...."))
				matchmakingText.text = matchmakingText.text.Substring(0, matchmakingText.text.Length - 4);


			yield return new WaitForSeconds(2.5f);
		}

		// Keeps the coroutine alive until the last poll's callback has cleared poll.
		while (poll != null)
			yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Callback for when a poll for matchmaking completes
	/// </summary>
	private void OnPollComplete()
	{

		// Start the players off truly randomly across the map
		Battle.RoundsSoFar.Clear();

		if (Request.current.successful)
		{
			// End the poll because something went wrong on the back-end
			if (!Request.current.Response.ContainsKey("game"))
			{
				// game_resume is a feature where back-end detects player as already having a game in progress
				// and prompts local client freely to resume that game
				if (Request.current.Response.ContainsKey("game_resume"))
				{
					// A resumed game takes priority. Clearing the flag stops WaitForPollFinish
					// from launching an AI game afterwards.
					launchAiAfterCancel = false;
					ResumeGame(Request.current.Response);
				}
				else
				{
					// StarLeague failure
					if (starLeague && Request.current.Parameters["f"].ToString() == "33")
					{
						launchAiAfterCancel = false;
						cancelButton.isEnabled = true;
						PlayTopBar.SetActive(true);
						gameObject.SetActive(false);
						MenuUI.Instance.Sidebar.gameObject.SetActive(true);
						MenuUI.Instance.Sidebar.QueryShipStatus();
						MenuUI.Instance.Play.gameObject.SetActive(true);
						MenuUI.Instance.Play.gameStartPage.SetActive(true);

						MenuUI.Instance.GenericPrompt.Title.text = "Matchmaking Failed";
						MenuUI.Instance.GenericPrompt.Detail.text = "We're unable to find you a suitable opponent.\nPlease try a different rating bracket or wait a few moments!";
						MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
					}



				}
			}
			else
			{
				// Our match making succeeded
				// determine initial placement of starting ships based on whether we are the host or not

				var initDistance = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);

				Battle.RoundsSoFar.Add("pid1", Request.current.Response["pid1"]);
				Battle.RoundsSoFar.Add("pid2", Request.current.Response["pid2"]);

				var opponent_player = Request.current.Response["player"] as Dictionary<string, object>;

				// the host is the one with the highest ID, in other words whoever joined later is the host
				if(Player.Local.Id > int.Parse(opponent_player["Id"].ToString()))
				{
					Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * initDistance, (float)UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * initDistance);
					Battle.initialRotation = UnityEngine.Random.Range(0, 360);
				}
				else
				{
					Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * -(initDistance), (float)UnityEngine.Random.Range(-70, -80), Mathf.Cos(Mathf.PI) * -(initDistance));
					Battle.initialRotation = UnityEngine.Random.Range(0, 360);
				}

				// Good to go - launch the game!
				launchAiAfterCancel = false;

				// starleague fallback will launch with the starleagueAi battle state
				if(Request.current.Parameters["f"].ToString() == "33")
				{
					StartFallbackGame(Request.current.Response);
				}
				else
				{
					StartGame(Request.current.Response);
				}
			}
		}

		// Runs for failed replies as well. Code waiting on poll == null relies on it being cleared
		// every time.
		poll.OnComplete -= OnPollComplete;
		poll = null;
	}

	/// <summary>
	/// The same object is reused for every search, so every flag is reset here. starLeague must
	/// already be set, because it picks the function codes sent below.
	/// </summary>
	private void OnEnable()
	{
		// disable the sleep timeout on android when matchmaking is happening
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		launchAiAfterCancel = false;
		poll = null;

		// Matching against star league requires no ai button, so toggle depending on match type when we enable
		aiBar.SetActive(!starLeague);

		PlayTopBar.SetActive(false);
		MenuUI.Instance.Play.gameStartPage.SetActive(false);
		MenuUI.Instance.Sidebar.gameObject.SetActive(false);

		// Don't want to do this if we aren't looking for a match!
		matchmakingText.text = "Searching for\nOpponent";

		cancel = false;

		cancelButton.isEnabled = true;

		Dictionary<string, object> data = new Dictionary<string, object>();
		
		// Star League Matchmaking
		if (starLeague)
			data.Add("f", "30");
		else
			data.Add("f", "14");

		// SelectedShipIndex must point at a ship. MenuUI_Play disables both start buttons when it
		// is below zero.
		data.Add("shipId", Player.Local.Ships [Player.Local.SelectedShipIndex].Id);
		data.Add("strength", Player.Local.Ships [Player.Local.SelectedShipIndex].Weight);

		if (MenuUI.BotMode)
			data.Add("bot", "1");

		Request request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
		request.OnComplete += OnRequestComplete;

		tidbit.text = Utilities.RandomTidbit();

		timeout.value = 0;

		if (!Player.Local.HasDisabledAds) {
		}
	}

	void OnApplicationQuit()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("f", "15");
		Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
	}

	// on android if a phone call comes in, this will be called
	void OnApplicationPause()
	{
		CancelMatchmake ();
	}

	/// <summary>
	///  Called when the gameobject is disabled, this cancels any existing match making.
	/// </summary>
	private void OnDisable()
	{
		// Runs on every deactivation, including after a game was found or the star league search
		// failed. The back end gets a cancel each time.
		Dictionary<string, object> data = new Dictionary<string, object>();

		// change function base on whether we are trying to cancel a star league or normal match
		if (starLeague)
			data.Add("f", "32");
		else
			data.Add("f", "15");

		Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);

		// android sleep settings
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// <summary>
	/// Callback for when the matchmake request has completed
	/// </summary>
	private void OnRequestComplete()
	{
		// Start the players off truly randomly across the map
		Battle.RoundsSoFar.Clear();

		if (Request.current.successful)
		{
			// If we got a match pairing already, pass on our data to the Battle arena
			if (Request.current.Response.ContainsKey("game"))
			{
				// Determine a random starting position for our ships
				var opponent_player = Request.current.Response["player"] as Dictionary<string, object>;

				var initDistance = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
				
				// the host is the one with the highest ID, in other words whoever joined later is the host
				if(Player.Local.Id > int.Parse(opponent_player["Id"].ToString()))
				{
					Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * initDistance, (float)UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * initDistance);
					Battle.initialRotation = UnityEngine.Random.Range(0, 360);
				}
				else
				{
					Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * -(initDistance), (float)UnityEngine.Random.Range(-70, -80), Mathf.Cos(Mathf.PI) * -(initDistance));
					Battle.initialRotation = UnityEngine.Random.Range(0, 360);
				}

				Battle.RoundsSoFar.Add("pid2", Request.current.Response["pid2"]);
				Battle.RoundsSoFar.Add("pid1", Request.current.Response["pid1"]);

				StartGame(Request.current.Response);
			}
			else if (Request.current.Response.ContainsKey("game_resume"))
			{
				ResumeGame(Request.current.Response);
			}
			// Current enqueue is just firstInQueueToday, start our polling
			else if (gameObject.activeInHierarchy)
			{
				// StartCoroutine fails on an inactive object, hence the activeInHierarchy checks
				// here and in OnCancelComplete.
				StartCoroutine("PollForMatchmakingResult");
			}
		}
	}

	/// <summary>
	/// Callback for when the cancel matchmake request has been completed
	/// </summary>
	private void OnCancelComplete()
	{
		if (gameObject != null && gameObject.activeInHierarchy)
		{
		  StartCoroutine("WaitForPollFinish");
		}
	}

	/// <summary>
	/// Cancelling a match should wait until our current poll has finished
	/// Then we start polling with a second poll request that is guaranteed to have all the needed
	/// state, so that we know whether we have matched successfully. At the end of the new poll
	/// we launch an AI game.
	/// </summary>
	/// <returns></returns>
	IEnumerator WaitForPollFinish()
	{
		// Waits for the in-flight poll so the two polls never overlap. The extra poll then catches
		// a match made before the cancel took effect.
		while (poll != null)
			yield return new WaitForSeconds(0.1f);

		Dictionary<string, object> data = new Dictionary<string, object>();

		// we care about whether we are starleague or not

		if (starLeague)
			data.Add("f", "31");
		else
			data.Add("f", "3");

		poll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
		poll.OnComplete += OnPollComplete;

		while (poll != null)
			yield return new WaitForSeconds(0.1f);

		// Still true only if the last poll found neither a game nor a resumable one.
		if (launchAiAfterCancel)
		{
			LaunchAiGame(false);
		}
		else
		{
			// Just go straight to lobby page without launching an AI game

			cancelButton.isEnabled = true;
			PlayTopBar.SetActive(true);
			gameObject.SetActive(false);
			MenuUI.Instance.Sidebar.gameObject.SetActive(true);
			MenuUI.Instance.Sidebar.QueryShipStatus();
			MenuUI.Instance.Play.gameObject.SetActive(true);
			MenuUI.Instance.Play.gameStartPage.SetActive(true);
		}
	}

	/// <summary>
	/// this is called when we got to the point that we determine no player has been found
	/// this function launches a game with an AI opponent of player selected difficulty
	/// </summary>
	void LaunchAiGame(bool dummyPlayerName)
	{
		// Since we are not receiving this data from the back-end, which we would normally sync from
		// we must set things manually to default values
		Battle.GameId = -1;
		// GameId -1 marks a game with no back-end record.
		Battle.Type = Battle.BattleType.Legacy;
		
		Battle.ResumedFlag = false;
		
		Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];
		
		Battle.HostilePlayerData = new Player();
		Battle.HostileShipData = new Ship();
		
		// Determine a random starting position for our ships
		var initDistance = -UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);

		Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * initDistance, (float)UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * initDistance);
		Battle.initialRotation = UnityEngine.Random.Range(0, 360);
		
		int localTotalHealth = Battle.LocalShipData.HullIntegrity;
		
		// Ten percent of hull: 850 gives 85.
		int healthBucket = (int)(localTotalHealth * 0.1f);
		
		int localTotalFirepower = Battle.LocalShipData.Laser + Battle.LocalShipData.Cannon + Battle.LocalShipData.Missile;

		// The largest of Shield, Armour and PD. Ties go to Shield, then Armour: Shield 40, Armour
		// 60, PD 60 gives 60 from Armour.
		int localTotalProtection = localTotalProtection = (Battle.LocalShipData.Shield >= Battle.LocalShipData.Armour && Battle.LocalShipData.Shield >= Battle.LocalShipData.PD) ? Battle.LocalShipData.Shield :
			(Battle.LocalShipData.Armour >= Battle.LocalShipData.PD && Battle.LocalShipData.Armour > Battle.LocalShipData.Shield) ? Battle.LocalShipData.Armour :
				Battle.LocalShipData.PD;
		
		// Generate our opponents ship and player data info, which is set to play against us				
		if (easyAi.value)
		{
			// We will be playing against an easy bot, which has power values lower than ours, crappy ship build comparison wise
			Battle.Difficulty = Battle.AiDifficulty.Easy;
			
			// Integer Range excludes the maximum, so the hull index is 0–4 here, 5–9 for medium
			// and 10–14 for hard.
			Battle.HostileShipData.HullIndex = UnityEngine.Random.Range(0, 5);

			// Float Range includes both ends. Firepower 200 gives each weapon 50–80, for 150–240
			// in total.
			Battle.HostileShipData.Laser = (int)UnityEngine.Random.Range(localTotalFirepower * 0.25f, localTotalFirepower * 0.4f);
			Battle.HostileShipData.Cannon = (int)UnityEngine.Random.Range(localTotalFirepower * 0.25f, localTotalFirepower * 0.4f);
			Battle.HostileShipData.Missile = (int)UnityEngine.Random.Range(localTotalFirepower * 0.25f, localTotalFirepower * 0.4f);

			// Protection 100 gives 85–120 here, 95–125 for medium and 105–130 for hard. Each bonus
			// is truncated toward zero.
			Battle.HostileShipData.Shield = localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.15f, localTotalProtection * 0.2f);
			Battle.HostileShipData.Armour = localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.15f, localTotalProtection * 0.2f);
			Battle.HostileShipData.PD = localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.15f, localTotalProtection * 0.2f);
		}
		else if (mediumAi.value)
		{
			// We will be playing against an medium bot, which has similar power values, but perhaps slightly higher and slightly worse
			Battle.Difficulty = Battle.AiDifficulty.Medium;

			Battle.HostileShipData.HullIndex = UnityEngine.Random.Range(5, 10);
			// Only this local base changes; the player's ship keeps its HullIntegrity.
			localTotalHealth += healthBucket;

			Battle.HostileShipData.Laser = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.5f);
			Battle.HostileShipData.Cannon = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.5f);
			Battle.HostileShipData.Missile = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.5f);

			Battle.HostileShipData.Shield = localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.05f, localTotalProtection * 0.25f);
			Battle.HostileShipData.Armour = localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.05f, localTotalProtection * 0.25f);
			Battle.HostileShipData.PD = 	localTotalProtection + (int)UnityEngine.Random.Range(-localTotalProtection * 0.05f, localTotalProtection * 0.25f);
		}
		else if (hardAi.value)
		{
			// We will be playing against an hard bot, which has power values similar and slightly higher to ours, good ship build comparison
			Battle.Difficulty = Battle.AiDifficulty.Hard;
			
			Battle.HostileShipData.HullIndex = UnityEngine.Random.Range(10, 15);
			localTotalHealth += (int)(1.5f * healthBucket);

			Battle.HostileShipData.Laser = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.6f);
			Battle.HostileShipData.Cannon = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.6f);
			Battle.HostileShipData.Missile = (int)UnityEngine.Random.Range(localTotalFirepower * 0.3f, localTotalFirepower * 0.6f);
			
			Battle.HostileShipData.Shield = localTotalProtection + (int)UnityEngine.Random.Range(localTotalProtection * 0.05f, localTotalProtection * 0.3f);
			Battle.HostileShipData.Armour = localTotalProtection + (int)UnityEngine.Random.Range(localTotalProtection * 0.05f, localTotalProtection * 0.3f);
			Battle.HostileShipData.PD = localTotalProtection + (int)UnityEngine.Random.Range(localTotalProtection * 0.05f, localTotalProtection * 0.3f);
		}

		// Give the AI a random ship name so that it looks cooler and more dynamic
		Battle.Map = UnityEngine.Random.Range(0, 8);
		Battle.HostileShipData.Name = ai_ships[UnityEngine.Random.Range(0, ai_ships.Length)];
		// Hull 1000 with a bucket of 100 gives 800–1199 for easy, 900–1299 for medium (base 1100)
		// and 950–1349 for hard (base 1150).
		Battle.HostileShipData.HullIntegrity = UnityEngine.Random.Range(localTotalHealth - 2 * healthBucket, localTotalHealth + 2 * healthBucket);
		Battle.HostilePlayerData.ShipName = "HumanHunter";

		// if this wasn't a cancel via AI button, give the AI a random player name
		if (dummyPlayerName)
		{
			// Names run from player3000 to player19999. The AI button instead shows the
			// difficulty, such as "Ai-Easy".
			Battle.HostilePlayerData.Username = "player" + UnityEngine.Random.Range(3000, 20000).ToString();
		}
		else
		{
			Battle.HostilePlayerData.Username = "Ai-" + Battle.Difficulty.ToString();
		}
		
		// Launch battle with pre-defined AI configurations and random map
		Application.LoadLevel("battle_template");
	}


	/// <summary>
	/// Starts a matched battle game, either legacy or starleague
	/// </summary>
	/// <param name="baseParams">Base parameters.</param>
	private void StartGame(Dictionary<string, object> baseParams)
	{
		// Pulling data from the server
		Battle.GameId = Convert.ToInt32(baseParams["game"]);

		// The starting position is left as the caller set it. Every key read here must be present
		// in the reply.
		var opponent_ship = baseParams["ship"] as Dictionary<string, object>;
		var opponent_player = baseParams["player"] as Dictionary<string, object>;

		Battle.Map = Convert.ToInt32(baseParams["map"]);
		
		Battle.Round = 0;
		// this is a fresh game at specified processing stage
		Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];

		Battle.HostilePlayerData = new Player();
		Battle.HostileShipData = new Ship();

		Utilities.SyncData(Battle.HostilePlayerData, opponent_player);
		Utilities.SyncData(Battle.HostileShipData, opponent_ship);

		//rating parsed differently since it is a float

		if(!starLeague)
		{
			Battle.HostilePlayerData.AllTimeRank = int.Parse(baseParams["atr"].ToString ());
			Battle.HostilePlayerData.WeeklyRank = int.Parse(baseParams["lwr"].ToString ());
			Battle.HostilePlayerData.DailyRank = int.Parse(baseParams["ldr"].ToString ());
			Battle.HostilePlayerData.Rank = int.Parse(baseParams["ratingrank"].ToString ());
			Battle.HostilePlayerData.Rating = float.Parse(baseParams["rating"].ToString ());

			// legacy
			Battle.Type = Battle.BattleType.Legacy;
		}
		else
		{
			Battle.HostileShipData.Rating = float.Parse(baseParams["jl_rating"].ToString ());
			Battle.HostileShipData.UniversalRank = int.Parse(baseParams["jl_ur"].ToString());

			Battle.Type = Battle.BattleType.StarLeague;
		}

		// flag back-end that this is not an in-progress game
		Battle.ResumedFlag = false;
		
		// Load battle
		Application.LoadLevel("battle_template");
	}


	/// <summary>
	/// Starts a fallback game where the starleague opponent is AI player, but the rules of a starleague game
	/// are still played (deducting a life if you lose etc)
	/// </summary>
	/// <param name="baseParams">Base parameters.</param>
	private void StartFallbackGame(Dictionary<string, object> baseParams)
	{
		// Pulling data from the server
		Battle.GameId = Convert.ToInt32(baseParams["game"]);
		
		var opponent_ship = baseParams["ship"] as Dictionary<string, object>;
		var opponent_player = baseParams["player"] as Dictionary<string, object>;

		Battle.Map = Convert.ToInt32(baseParams["map"]);
		
		Battle.Round = 0;



		// Determine a random starting position for our ships									
		var initDistance = -UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
		
		Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * initDistance, (float)UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * initDistance);
		Battle.initialRotation = UnityEngine.Random.Range(0, 360);
		



		Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];
		
		Battle.HostilePlayerData = new Player();
		Battle.HostileShipData = new Ship();
		
		Utilities.SyncData(Battle.HostilePlayerData, opponent_player);
		Utilities.SyncData(Battle.HostileShipData, opponent_ship);
		
		//rating is a float, so we need to parse it normally
		Battle.HostileShipData.Rating = float.Parse(baseParams["jl_rating"].ToString ());
		Battle.HostileShipData.UniversalRank = int.Parse(baseParams["jl_ur"].ToString());
		
		Battle.Type = Battle.BattleType.StarLeagueAi;
		
		// flag back-end that this is not an in-progress game
		Battle.ResumedFlag = false;
		
		// Load battle
		Application.LoadLevel("battle_template");
	}

	/// <summary>
	/// Resumes an in-progress game
	/// </summary>
	/// <param name="baseParams">Base parameters.</param>
	private void ResumeGame(Dictionary<string, object> baseParams)
	{
		// Legacy unless game_type says "1" (star league) or "2" (star league AI).
		Battle.Type = Battle.BattleType.Legacy;

		// check for the game type flag
		if (baseParams.ContainsKey("game_type"))
		{
			//1 if this is a star league game, resume normally
			if(baseParams["game_type"].ToString() == "1")
			{
				Battle.Type = Battle.BattleType.StarLeague;
			}
			//2 if this is a star league AI game, resume normally
			else if (baseParams["game_type"].ToString() == "2")
			{
				Battle.Type = Battle.BattleType.StarLeagueAi;
			}
		}

		// Pulling data from the server
		Battle.GameId = Convert.ToInt32(baseParams["game_resume"]);
		
		var opponent_ship = baseParams["ship"] as Dictionary<string, object>;
		var opponent_player = baseParams["player"] as Dictionary<string, object>;
		
		Battle.Map = Convert.ToInt32(baseParams["map"]);

		var round = 0;
		Battle.Round = 0;
		// The reply itself becomes the round history, replacing the dictionary cleared earlier.
		Battle.RoundsSoFar = baseParams;
		// Round ends at the highest index in an unbroken run from round_0: round_0 to round_2 give
		// 2. No rounds also gives 0.
		while (baseParams.ContainsKey("round_" + round))
		{
			Battle.Round = round;
			round++;
		}
		
		Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];

		Battle.HostilePlayerData = new Player();
		Battle.HostileShipData = new Ship();
		
		Utilities.SyncData(Battle.HostilePlayerData, opponent_player);
		Utilities.SyncData(Battle.HostileShipData, opponent_ship);

		Debug.Log ("Resuming in-progress Battle at Round: " + Battle.Round);

		// jl_rating is optional, but when it is present jl_ur must be too.
		if (baseParams.ContainsKey ("jl_rating")) {
			Battle.HostileShipData.Rating = float.Parse (baseParams ["jl_rating"].ToString ());
			Battle.HostileShipData.UniversalRank = int.Parse (baseParams ["jl_ur"].ToString ());
		}

		// flag the back-end that we are resuming from an in-progress game
		Battle.ResumedFlag = true;

		// Load battle
		Application.LoadLevel("battle_template");
	}

}
