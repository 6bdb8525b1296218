/*
 * Runs the end-of-battle screen as a sequence of pages: the outcome, the salvage earnings, and
 * then daily, weekly and all-time rank changes. OnEnable needs GameOutcome, salvageReward and the
 * new* rank fields set beforehand. It sends achievement requests, works out the reward
 * multipliers, fills the labels and shows the first page. Each Next click moves currentPage
 * forward, and RefreshUI starts that page's reveal coroutine; after the last page (Earnings when
 * Battle.GameId is -1) the click loads the menus scene instead. The rank animations read the old
 * ranks from Player.Local, and OnDisable then overwrites them with the new ones and adds the
 * reward to Salvage, so the commit has to come after the animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleUI_GameEnd : MonoBehaviour
{
	/// <summary>
	/// Played only when the daily rank goes from 0 to a nonzero rank.
	/// </summary>
	public AudioClip qualifiedClip;

	public UIButton nextButton;

	public UILabel gameOutcome;

	public UILabel gameOutcomeMinor;

	public UILabel eonarsEarnt;

	public UILabel allTimeRankChange;

	public UILabel weeklyRankChange;

	public UILabel dailyRankChange;

	public UILabel allTimeRank;

	public UILabel weeklyRank;

	public UILabel dailyRank;

	public UILabel outcomePrizeLabel;

	public UILabel difficultyMultiplierLabel;

	public UILabel weightMultiplierLabel;

	public UILabel totalWithBonus;

	public UILabel dailyRankState;

	public UILabel weeklyRankState;

	public UILabel allTimeRankState;

	public UILabel rating;

	public UILabel ratingRank;

	public UISprite daily;

	public UISprite weekly;

	public UISprite allTime;

	/// <summary>
	/// Page containers: OnEnable hides all three, and RefreshUI shows the one that matches
	/// currentPage.
	/// </summary>
	public GameObject gameOutcomeContainer;

	public GameObject eonarsEarntContainer;

	public GameObject rankChangeContainer;

	public GameObject allTimeUp;

	public GameObject allTimeDown;

	public GameObject weeklyUp;

	public GameObject weeklyDown;

	public GameObject dailyUp;

	public GameObject dailyDown;

	public GameObject ratingRankUp;

	public GameObject ratingRankDown;

	public GameObject total;

	public GameObject mainMenuButton;

	/// <summary>
	/// GameWin plays for either kind of victory; GameLoseOrDraw plays for every defeat and draw.
	/// </summary>
	public AudioClip GameWin;

	public AudioClip GameLoseOrDraw;

	public AudioClip click;

	public AudioClip coins;

	/// <summary>
	/// Base reward before any EBonus. OnEnable recomputes it only when Battle.GameId is -1;
	/// otherwise the value set beforehand is the one shown and paid out in OnDisable.
	/// </summary>
	public float salvageReward;

	/// <summary>
	/// New ranks to show and then commit; 0 means no rank, which is shown as a points shortfall.
	/// They must be set before enabling, because OnEnable and the coroutines read them and
	/// OnDisable copies them into Player.Local.
	/// </summary>
	[HideInInspector]
	public int newAllTimeRank;

	[HideInInspector]
	public int newWeeklyRank;

	[HideInInspector]
	public int newDailyRank;

	/// <summary>
	/// A zero value hides both rating labels in OnEnable.
	/// </summary>
	[HideInInspector]
	public float newRating;

	/// <summary>
	/// Zero shows "Unranked". Any other value is compared with Player.Local.Rank to choose the up
	/// or down arrow.
	/// </summary>
	[HideInInspector]
	public int newRatingRank;

	/// <summary>
	/// Reset to Outcome on every enable; only OnNextClick moves it forward.
	/// </summary>
	private BattleUI_GameEnd.Page currentPage;

	/// <summary>
	/// Read in OnEnable to pick the texts, the sound, the base prize and the achievement checks,
	/// and in RankChangeCoroutine to pick the points label.
	/// </summary>
	public BattleUI_GameEnd.Outcome GameOutcome;

	/// <summary>
	/// Who won and how. Victories and draws decide the points label when a rank does not move, and
	/// the base prize in OnEnable.
	/// </summary>
	public enum Outcome
	{
		DrawBothDestroyed,
		DrawBothWithdrew,
		VictoryByWithdrawal,
		VictoryByDestruction,
		DefeatByWithdrawal,
		DefeatByDestruction
	}

	/// <summary>
	/// OnNextClick moves to the next page by incrementing this value, so the order of declaration
	/// is the page order.
	/// </summary>
	public enum Page
	{
		Outcome,
		Earnings,
		StatisticChange
	}

	/// <summary>
	/// Hooks the NGUI click listener once; the same handler then serves every later enable of this
	/// object.
	/// </summary>
	private void Start()
	{
		UIEventListener.Get(this.nextButton.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnNextClick);
	}

	/// <summary>
	/// StatisticChange is always the last page; in a game with Battle.GameId -1 the flow also stops
	/// after Earnings.
	/// </summary>
	private void OnNextClick(GameObject obj)
	{
		if (this.currentPage == BattleUI_GameEnd.Page.StatisticChange || (Battle.GameId == -1 && this.currentPage == BattleUI_GameEnd.Page.Earnings))
		{
			// Loading the menus scene tears down this object, which runs OnDisable and commits the
			// ranks and salvage.
			Application.LoadLevel("menus");
		}
		else
		{
			// Outcome, then Earnings, then StatisticChange; the exit test above keeps this from
			// going past the last page.
			this.currentPage += 1;
			this.RefreshUI();
		}
	}

	/// <summary>
	/// Shows the container for currentPage and starts its reveal coroutine. The coroutines are
	/// started by method name, so their names must stay in step with these strings.
	/// </summary>
	private void RefreshUI()
	{
		switch (this.currentPage)
		{
		case BattleUI_GameEnd.Page.Outcome:
			this.gameOutcomeContainer.SetActive(true);
			break;
		case BattleUI_GameEnd.Page.Earnings:
			this.gameOutcomeContainer.SetActive(false);
			this.eonarsEarntContainer.SetActive(true);
			base.StartCoroutine("EonarsCoroutine");
			if (Battle.GameId == -1)
			{
				// No statistics page follows in this case, so the button is relabelled as the exit
				// here.
				this.nextButton.GetComponentInChildren<UILabel>().text = "Leave\nBattle";
			}
			break;
		case BattleUI_GameEnd.Page.StatisticChange:
			this.nextButton.GetComponentInChildren<UILabel>().text = "Leave\nBattle";
			this.eonarsEarntContainer.SetActive(false);
			this.rankChangeContainer.SetActive(true);
			base.StartCoroutine("RankChangeCoroutine");
			break;
		}
	}

	/// <summary>
	/// Reveals the outcome prize, the weight line and the difficulty line, one at a time with a
	/// click each, then the total with a coin sound, about 2.25 seconds in all.
	/// </summary>
	private IEnumerator EonarsCoroutine()
	{
		this.nextButton.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.25f);
		NGUITools.PlaySound(this.click);
		this.outcomePrizeLabel.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		NGUITools.PlaySound(this.click);
		this.weightMultiplierLabel.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		NGUITools.PlaySound(this.click);
		this.difficultyMultiplierLabel.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);
		NGUITools.PlaySound(this.coins);
		this.total.gameObject.SetActive(true);
		// The bonus applies only while EBonus is positive and its expiry time is still in the
		// future; OnDisable repeats this test when it pays out.
		bool getsEBonus;
        if (Player.Local.EBonus > 0 && Player.Local.EBonusExpires.HasValue && Player.Local.EBonusExpires.Value > DateTime.Now)
		{
			getsEBonus = true;
		}
		else
		{
			getsEBonus = false;
		}
		// With salvageReward 10 and EBonus 20 this reads "+20%: 12.0" in light-green NGUI colour
		// markup; with no bonus it just says "Total".
		this.totalWithBonus.text = ((!getsEBonus) ? "Total" : string.Concat(new object[]
		{
			"[AAFFAA]+",
			Player.Local.EBonus,
			"%: ",
			(this.salvageReward + this.salvageReward * (float)Player.Local.EBonus * 0.01f).ToString("0.0")
		}));
		this.nextButton.gameObject.SetActive(true);
		yield break;
	}

	/// <summary>
	/// Animates the daily, then weekly, then all-time rank, each with the same steps. Old ranks
	/// come from Player.Local and new ones from the new* fields; 0 on either side means unranked.
	/// </summary>
	private IEnumerator RankChangeCoroutine()
	{
		this.nextButton.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		// rankDelta is old minus new, so a positive value is a move to a numerically smaller rank.
		// From unranked, the delta becomes the new rank itself (0 to 7 gives 7); dropping to
		// unranked gives -999; an unchanged rank, or both zero, gives 0.
		int rankDelta = Player.Local.DailyRank - this.newDailyRank;
		// Points still short of 20; for example, 14 daily points shows "Need" and "6 points".
		int pointsNeeded = 20 - Player.Local.DailyPoints;
		if (Player.Local.DailyRank == 0)
		{
			rankDelta = Mathf.Abs(rankDelta);
		}
		else if (this.newDailyRank == 0)
		{
			rankDelta = -999;
		}
		this.daily.gameObject.SetActive(true);
		NGUITools.PlaySound(this.click);
		// No rank movement: shows the points this outcome earned instead of a delta, then the
		// resulting state and rank.
		if (rankDelta == 0)
		{
			this.dailyRank.gameObject.SetActive(true);
			this.dailyRankChange.gameObject.SetActive(true);
			if (this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByWithdrawal || this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByDestruction)
			{
				this.dailyRankChange.color = new Color(0.4f, 1f, 0.4f);
				this.dailyRankChange.text = "+3 pts";
			}
			else if (this.GameOutcome == BattleUI_GameEnd.Outcome.DrawBothDestroyed || this.GameOutcome == BattleUI_GameEnd.Outcome.DrawBothWithdrew)
			{
				this.dailyRankChange.color = new Color(1f, 0.7f, 0f);
				this.dailyRankChange.text = "+1 pt";
			}
			else
			{
				this.dailyRankChange.color = new Color(1f, 0.4f, 0.4f);
				this.dailyRankChange.text = "0 pts";
			}
			// ScaleFrom pops the label from 1.5 times size back to its set size over half a
			// second.
			iTween.ScaleFrom(this.dailyRankChange.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
			if (this.newDailyRank > 0)
			{
				this.dailyRankState.gameObject.SetActive(true);
				this.dailyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.dailyRankState.text = "Competing";
			}
			else
			{
				this.dailyRankState.gameObject.SetActive(true);
				this.dailyRankState.color = new Color(1f, 0.7f, 0f);
				this.dailyRankState.text = "Qualifying...";
			}
			iTween.ScaleFrom(this.dailyRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			this.dailyRank.text = ((this.newDailyRank <= 0) ? ("Need\n" + pointsNeeded + " points") : (this.newDailyRank.ToString() + Utilities.Ordinal(this.newDailyRank)));
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			// The rank moved: shows the old rank first, then the state, the coloured delta and an
			// arrow, then counts toward the new rank.
			this.dailyRankChange.color = Color.white;
			this.dailyRank.gameObject.SetActive(true);
			this.dailyRank.text = ((Player.Local.DailyRank != 0) ? (Player.Local.DailyRank.ToString() + Utilities.Ordinal(Player.Local.DailyRank)) : ("Need\n" + pointsNeeded + " points"));
			// Going from unranked to ranked is the qualifying case, with a pulsing label and the
			// qualified clip.
			if (Player.Local.DailyRank == 0 && this.newDailyRank != 0)
			{
				this.dailyRankState.gameObject.SetActive(true);
				// Ping-pong scaling keeps the "Qualified!" label pulsing; no end to the loop is
				// set here.
				iTween.ScaleTo(this.dailyRankState.gameObject, iTween.Hash(new object[]
				{
					"looptype",
					iTween.LoopType.pingPong,
					"scale",
					new Vector3(1.25f, 1.25f, 0.5f),
					"time",
					0.5f
				}));
				this.dailyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.dailyRankState.text = "Qualified!";
				NGUITools.PlaySound(this.qualifiedClip);
			}
			else if (this.newDailyRank > 0)
			{
				this.dailyRankState.gameObject.SetActive(true);
				this.dailyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.dailyRankState.text = "Competing";
			}
			else
			{
				this.dailyRankState.gameObject.SetActive(true);
				this.dailyRankState.color = new Color(1f, 0.3f, 0.3f);
				this.dailyRankState.text = "Dropped Out";
			}
			this.dailyRankChange.gameObject.SetActive(true);
			// NGUI colour markup: green with the value when positive, red when negative, and a
			// white dash for zero.
			this.dailyRankChange.text = ((rankDelta <= 0) ? ((rankDelta != 0) ? ("[FF3333]" + rankDelta) : "[FFFFFF]-") : ("[33FF33]" + rankDelta));
			// Only a positive delta gets the up arrow; every other value in this branch, including
			// -999, gets the down arrow.
			if (rankDelta > 0)
			{
				this.dailyUp.SetActive(true);
			}
			else
			{
				this.dailyDown.SetActive(true);
			}
			yield return new WaitForSeconds(0.5f);
			// Counts the rank over one second of unscaled real time. When the old rank is nonzero
			// the rate is new minus old, so 5 to 2 counts down 5, 4, 3, 2. From unranked the rate
			// is the new rank itself, starting at 0.
			float currentRank = (float)Player.Local.DailyRank;
			float startTime = Time.realtimeSinceStartup;
			float deltaPerSec = (float)rankDelta / 1f;
			if (Player.Local.DailyRank != 0)
			{
				deltaPerSec = -deltaPerSec;
			}
			while (true)
			{
				float deltaTime = Time.realtimeSinceStartup - startTime;
				if (deltaTime >= 1f)
				{
					break;
				}
				currentRank = (float)Player.Local.DailyRank + deltaPerSec * deltaTime;
				this.dailyRank.text = currentRank.ToString("0") + Utilities.Ordinal((int)currentRank);
				// Waits one frame per update so the label redraws every frame until the second has
				// passed.
				yield return new WaitForEndOfFrame();
			}
			// Snaps to the exact final rank, because the loop stops short of it, or to the
			// shortfall text when the new rank is 0.
			this.dailyRank.text = ((this.newDailyRank != 0) ? (this.newDailyRank.ToString("0") + Utilities.Ordinal(this.newDailyRank)) : ("Need\n" + pointsNeeded + " points"));
			iTween.ScaleFrom(this.dailyRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		// The weekly section repeats the daily steps, with a 50-point threshold and no qualified
		// clip.
		rankDelta = Player.Local.WeeklyRank - this.newWeeklyRank;
		if (Player.Local.WeeklyRank == 0)
		{
			rankDelta = Mathf.Abs(rankDelta);
		}
		else if (this.newWeeklyRank == 0)
		{
			rankDelta = -999;
		}
		pointsNeeded = 50 - Player.Local.WeeklyPoints;
		this.weekly.gameObject.SetActive(true);
		NGUITools.PlaySound(this.click);
		if (rankDelta == 0)
		{
			this.weeklyRank.gameObject.SetActive(true);
			this.weeklyRankChange.gameObject.SetActive(true);
			if (this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByWithdrawal || this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByDestruction)
			{
				this.weeklyRankChange.color = new Color(0.4f, 1f, 0.4f);
				this.weeklyRankChange.text = "+3 pts";
			}
			else if (this.GameOutcome == BattleUI_GameEnd.Outcome.DrawBothDestroyed)
			{
				this.weeklyRankChange.color = new Color(1f, 0.7f, 0f);
				this.weeklyRankChange.text = "+1 pt";
			}
			else
			{
				this.weeklyRankChange.color = new Color(1f, 0.4f, 0.4f);
				this.weeklyRankChange.text = "0 pts";
			}
			iTween.ScaleFrom(this.weeklyRankChange.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
			if (this.newWeeklyRank > 0)
			{
				this.weeklyRankState.gameObject.SetActive(true);
				this.weeklyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.weeklyRankState.text = "Competing";
			}
			else
			{
				this.weeklyRankState.gameObject.SetActive(true);
				this.weeklyRankState.color = new Color(1f, 0.7f, 0f);
				this.weeklyRankState.text = "Qualifying...";
			}
			iTween.ScaleFrom(this.weeklyRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			this.weeklyRank.text = ((this.newWeeklyRank <= 0) ? ("Need\n" + pointsNeeded + " points") : (this.newWeeklyRank.ToString() + Utilities.Ordinal(this.newWeeklyRank)));
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			this.weeklyRankChange.color = Color.white;
			this.weeklyRank.gameObject.SetActive(true);
			this.weeklyRank.text = ((Player.Local.WeeklyRank != 0) ? (Player.Local.WeeklyRank.ToString() + Utilities.Ordinal(Player.Local.WeeklyRank)) : ("Need\n" + pointsNeeded + " points"));
			if (Player.Local.WeeklyRank == 0 && this.newWeeklyRank != 0)
			{
				this.weeklyRankState.gameObject.SetActive(true);
				iTween.ScaleTo(this.weeklyRankState.gameObject, iTween.Hash(new object[]
				{
					"looptype",
					iTween.LoopType.pingPong,
					"scale",
					new Vector3(1.25f, 1.25f, 0.5f),
					"time",
					0.5f
				}));
				this.weeklyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.weeklyRankState.text = "Qualified!";
			}
			else if (this.newWeeklyRank > 0)
			{
				this.weeklyRankState.gameObject.SetActive(true);
				this.weeklyRankState.color = new Color(0.4f, 1f, 0.4f);
				this.weeklyRankState.text = "Competing";
			}
			else
			{
				this.weeklyRankState.gameObject.SetActive(true);
				this.weeklyRankState.color = new Color(1f, 0.3f, 0.3f);
				this.weeklyRankState.text = "Dropped Out";
			}
			this.weeklyRankChange.gameObject.SetActive(true);
			this.weeklyRankChange.text = ((rankDelta <= 0) ? ((rankDelta != 0) ? ("[FF3333]" + rankDelta) : "[FFFFFF]-") : ("[33FF33]" + rankDelta));
			if (rankDelta > 0)
			{
				this.weeklyUp.SetActive(true);
			}
			else
			{
				this.weeklyDown.SetActive(true);
			}
			yield return new WaitForSeconds(0.5f);
			float currentRank = (float)Player.Local.WeeklyRank;
			float startTime = Time.realtimeSinceStartup;
			float deltaPerSec = (float)rankDelta / 1f;
			if (Player.Local.WeeklyRank != 0)
			{
				deltaPerSec = -deltaPerSec;
			}
			while (true)
			{
				float deltaTime = Time.realtimeSinceStartup - startTime;
				if (deltaTime >= 1f)
				{
					break;
				}
				currentRank = (float)Player.Local.WeeklyRank + deltaPerSec * deltaTime;
				this.weeklyRank.text = currentRank.ToString("0") + Utilities.Ordinal((int)currentRank);
				yield return new WaitForEndOfFrame();
			}
			this.weeklyRank.text = ((this.newWeeklyRank != 0) ? (this.newWeeklyRank.ToString("0") + Utilities.Ordinal(this.newWeeklyRank)) : ("Need\n" + pointsNeeded + " points"));
			iTween.ScaleFrom(this.weeklyRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		// The all-time section repeats the same steps, with a 100-point threshold.
		rankDelta = Player.Local.AllTimeRank - this.newAllTimeRank;
		if (Player.Local.AllTimeRank == 0)
		{
			rankDelta = Mathf.Abs(rankDelta);
		}
		else if (this.newAllTimeRank == 0)
		{
			rankDelta = -999;
		}
		pointsNeeded = 100 - Player.Local.AllTimePoints;
		this.allTime.gameObject.SetActive(true);
		NGUITools.PlaySound(this.click);
		if (rankDelta == 0)
		{
			this.allTimeRank.gameObject.SetActive(true);
			this.allTimeRankChange.gameObject.SetActive(true);
			if (this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByWithdrawal || this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByDestruction)
			{
				this.allTimeRankChange.color = new Color(0.4f, 1f, 0.4f);
				this.allTimeRankChange.text = "+3 pts";
			}
			else if (this.GameOutcome == BattleUI_GameEnd.Outcome.DrawBothDestroyed)
			{
				this.allTimeRankChange.color = new Color(1f, 0.7f, 0f);
				this.allTimeRankChange.text = "+1 pt";
			}
			else
			{
				this.allTimeRankChange.color = new Color(1f, 0.4f, 0.4f);
				this.allTimeRankChange.text = "0 pts";
			}
			iTween.ScaleFrom(this.allTimeRankChange.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
			if (this.newAllTimeRank > 0)
			{
				this.allTimeRankState.gameObject.SetActive(true);
				this.allTimeRankState.color = new Color(0.4f, 1f, 0.4f);
				this.allTimeRankState.text = "Competing";
			}
			else
			{
				this.allTimeRankState.gameObject.SetActive(true);
				this.allTimeRankState.color = new Color(1f, 0.7f, 0f);
				this.allTimeRankState.text = "Qualifying...";
			}
			this.allTimeRank.text = ((this.newAllTimeRank <= 0) ? ("Need\n" + pointsNeeded + " points") : (this.newAllTimeRank.ToString() + Utilities.Ordinal(this.newAllTimeRank)));
			iTween.ScaleFrom(this.allTimeRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			this.allTimeRankChange.color = Color.white;
			this.allTimeRank.gameObject.SetActive(true);
			this.allTimeRank.text = ((Player.Local.AllTimeRank != 0) ? (Player.Local.AllTimeRank.ToString() + Utilities.Ordinal(Player.Local.AllTimeRank)) : ("Need\n" + pointsNeeded + " points"));
			if (Player.Local.AllTimeRank == 0 && this.newAllTimeRank != 0)
			{
				this.allTimeRankState.gameObject.SetActive(true);
				iTween.ScaleTo(this.allTimeRankState.gameObject, iTween.Hash(new object[]
				{
					"looptype",
					iTween.LoopType.pingPong,
					"scale",
					new Vector3(1.25f, 1.25f, 1f),
					"time",
					0.5f
				}));
				this.allTimeRankState.color = new Color(0.4f, 1f, 0.4f);
				this.allTimeRankState.text = "Qualified!";
			}
			else if (this.newAllTimeRank > 0)
			{
				this.allTimeRankState.gameObject.SetActive(true);
				this.allTimeRankState.color = new Color(0.4f, 1f, 0.4f);
				this.allTimeRankState.text = "Competing";
			}
			else
			{
				this.allTimeRankState.gameObject.SetActive(true);
				this.allTimeRankState.color = new Color(1f, 0.3f, 0.3f);
				this.allTimeRankState.text = "Dropped Out";
			}
			this.allTimeRankChange.gameObject.SetActive(true);
			this.allTimeRankChange.text = ((rankDelta <= 0) ? ((rankDelta != 0) ? ("[FF3333]" + rankDelta) : "[FFFFFF]-") : ("[33FF33]" + rankDelta));
			if (rankDelta > 0)
			{
				this.allTimeUp.SetActive(true);
			}
			else
			{
				this.allTimeDown.SetActive(true);
			}
			yield return new WaitForSeconds(0.5f);
			float currentRank = (float)Player.Local.AllTimeRank;
			float startTime = Time.realtimeSinceStartup;
			float deltaPerSec = (float)rankDelta / 1f;
			if (Player.Local.AllTimeRank != 0)
			{
				deltaPerSec = -deltaPerSec;
			}
			while (true)
			{
				float deltaTime = Time.realtimeSinceStartup - startTime;
				if (deltaTime >= 1f)
				{
					break;
				}
				currentRank = (float)Player.Local.AllTimeRank + deltaPerSec * deltaTime;
				this.allTimeRank.text = currentRank.ToString("0") + Utilities.Ordinal((int)currentRank);
				yield return new WaitForEndOfFrame();
			}
			this.allTimeRank.text = ((this.newAllTimeRank != 0) ? (this.newAllTimeRank.ToString("0") + Utilities.Ordinal(this.newAllTimeRank)) : ("Need\n" + pointsNeeded + " points"));
			iTween.ScaleFrom(this.allTimeRank.gameObject, new Vector3(1.5f, 1.5f, 1f), 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		yield break;
	}

	/// <summary>
	/// Runs every time the end screen is shown: achievement requests, the consecutive-loss counter,
	/// hiding every page element, then the reward multipliers and outcome texts, and finally the
	/// first page.
	/// </summary>
	private void OnEnable()
	{
		Player.Local.BattlesPlayed++;
		this.mainMenuButton.gameObject.SetActive(false);
		// Achievement requests are sent only for a networked game with a live battle, a local ship
		// and Interop. Each request is a dictionary with the same "f" entry and the "id" it
		// concerns.
		if (Battle.Instance != null && Battle.Instance.LocalShip != null && Interop.Instance != null && Battle.GameId != -1)
		{
			Battle_Ship localShip = Battle.Instance.LocalShip;
			// Mathf.Approximately compares the current hull with full hull plus bonus, so this
			// case needs the local ship undamaged at the end of a win by destruction. This check
			// and the round check below do not look at Achievements first.
			if (Mathf.Approximately(localShip.HullIntegrity, localShip.ShipData.HullIntegrity + localShip.ShipData.HullBonus) && this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByDestruction)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "16");
				Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			}
			if (Battle.Round >= 10)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "17");
				Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			}
			if (this.GameOutcome == BattleUI_GameEnd.Outcome.VictoryByDestruction)
			{
				// Each id below matches the AllAchievements index it checks, and the request is
				// skipped once that entry has an Achieved value. This one needs the enemy ship to
				// be more than 15% heavier than ours.
				if (Battle.HostileShipData.Weight > Battle.LocalShipData.Weight * 1.15f && !Achievements.AllAchievements[18].Achieved.HasValue)
				{
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("f", "18");
					dictionary.Add("id", "18");
					Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				}
				if (Battle.Round == 2 && !Achievements.AllAchievements[19].Achieved.HasValue)
				{
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("f", "18");
					dictionary.Add("id", "19");
					Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				}
				// Needs an enemy HullIndex above 9 while ours is below 10.
				if (Battle.HostileShipData.HullIndex > 9 && Battle.LocalShipData.HullIndex < 10 && !Achievements.AllAchievements[29].Achieved.HasValue)
				{
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("f", "18");
					dictionary.Add("id", "29");
					Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				}
				// A missing array, or one too short for this map index, is replaced by a new
				// nine-slot array, which clears the earlier flags.
				if (Player.Local.LevelsPlayed == null || Battle.Map >= Player.Local.LevelsPlayed.Length)
				{
					Player.Local.LevelsPlayed = new bool[9];
				}
				Player.Local.LevelsPlayed[Battle.Map] = true;
				Utilities.SaveState(Player.Local, "local");
				// True only if every slot of LevelsPlayed is set.
				bool hasPlayedAllLevels = true;
				foreach (bool played in Player.Local.LevelsPlayed)
				{
					if (!played)
					{
						hasPlayedAllLevels = false;
					}
				}
				if (hasPlayedAllLevels && !Achievements.AllAchievements[20].Achieved.HasValue)
				{
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("f", "18");
					dictionary.Add("id", "20");
					Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
				}
			}
		}
		// BattlesLost counts losses by destruction in a row. It goes up here, any other outcome
		// below resets it to 0, and the request is sent on exactly the third.
		if (this.GameOutcome == BattleUI_GameEnd.Outcome.DefeatByDestruction && Interop.Instance != null)
		{
			Player.Local.BattlesLost++;
			Utilities.SaveState(Player.Local, "local");
			if (Player.Local.BattlesLost == 3 && !Achievements.AllAchievements[21].Achieved.HasValue)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("f", "18");
				dictionary.Add("id", "21");
				Interop.Instance.SendRequest(dictionary, Interop.OperationCodes.Runtime);
			}
		}
		if (this.GameOutcome != BattleUI_GameEnd.Outcome.DefeatByDestruction)
		{
			Player.Local.BattlesLost = 0;
			Utilities.SaveState(Player.Local, "local");
		}
		// Hides the planning UI and every rank element, so each showing starts blank and the
		// coroutines reveal them again.
		BattleUI.Instance.Planning.gameObject.SetActive(false);
		this.gameOutcomeContainer.SetActive(false);
		this.eonarsEarntContainer.SetActive(false);
		this.rankChangeContainer.SetActive(false);
		this.daily.gameObject.SetActive(false);
		this.dailyDown.SetActive(false);
		this.dailyUp.SetActive(false);
		this.dailyRank.gameObject.SetActive(false);
		this.dailyRankChange.gameObject.SetActive(false);
		this.weekly.gameObject.SetActive(false);
		this.weeklyDown.SetActive(false);
		this.weeklyUp.SetActive(false);
		this.weeklyRank.gameObject.SetActive(false);
		this.weeklyRankChange.gameObject.SetActive(false);
		this.allTime.gameObject.SetActive(false);
		this.allTimeDown.SetActive(false);
		this.allTimeUp.SetActive(false);
		this.allTimeRank.gameObject.SetActive(false);
		this.allTimeRankChange.gameObject.SetActive(false);
		this.currentPage = BattleUI_GameEnd.Page.Outcome;
		float outcomeMultiplier = 0f;
		float weightMultiplier = 0f;
		float diffMultiplier = 0f;
		float ourOutcomeWeight = Battle.LocalShipData.Weight;
		float theirOutcomeWeight = Battle.HostileShipData.Weight;
		// Challenge battles rate both ships by a quarter of the lighter weight, rounded down and
		// at least 1. For example, weights 100 and 60 give 15 each, so the weight multiplier is
		// 1.5 and the difficulty multiplier is 1.5.
		if (Battle.IsChallenge)
		{
			float lowest = (ourOutcomeWeight <= theirOutcomeWeight) ? ourOutcomeWeight : theirOutcomeWeight;
			lowest = (float)((int)(lowest * 0.25f));
			if (lowest == 0f)
			{
				lowest = 1f;
			}
			ourOutcomeWeight = lowest;
			theirOutcomeWeight = lowest;
		}
		// The weight multiplier is 1 plus 5 times the average weight over 150, with that fraction
		// capped at 1, so it runs from 1 to 6; an average of 75 gives 3.5.
		float minWeight = 5f;
		float maxWeight = 150f;
		float avgWeight = (ourOutcomeWeight + theirOutcomeWeight) * 0.5f;
		weightMultiplier = avgWeight / maxWeight;
		if (weightMultiplier > 1f)
		{
			weightMultiplier = 1f;
		}
		weightMultiplier *= minWeight;
		weightMultiplier += 1f;
		// The difficulty multiplier is 1 plus half of their weight over ours, with the ratio
		// clamped to 0.2 to 5, giving 1.1 to 3.5; 90 against 60 gives 1.75.
		float maxFactor = 5f;
		diffMultiplier = theirOutcomeWeight / ourOutcomeWeight;
		if (diffMultiplier > maxFactor)
		{
			diffMultiplier = maxFactor;
		}
		else if (diffMultiplier < 1f / maxFactor)
		{
			diffMultiplier = 1f / maxFactor;
		}
		diffMultiplier *= 0.5f;
		diffMultiplier += 1f;
		// outcomeMultiplier is the base prize: 3 for either victory, 2 when both ships are
		// destroyed, 1 when our ship is destroyed, and 0 when we withdrew or both withdrew.
		switch (this.GameOutcome)
		{
		case BattleUI_GameEnd.Outcome.DefeatByDestruction:
			outcomeMultiplier = 1f;
			this.gameOutcome.text = "Defeat";
			this.gameOutcomeMinor.text = "Ship Destroyed";
			NGUITools.PlaySound(this.GameLoseOrDraw);
			break;
		case BattleUI_GameEnd.Outcome.DefeatByWithdrawal:
			outcomeMultiplier = 0f;
			this.gameOutcome.text = "Defeat";
			if (Battle.Instance.ManualWithdraw)
			{
				this.gameOutcomeMinor.text = "Withdrew from Battle";
			}
			else
			{
				this.gameOutcomeMinor.text = "Withdrew due to time-out";
			}
			NGUITools.PlaySound(this.GameLoseOrDraw);
			break;
		case BattleUI_GameEnd.Outcome.DrawBothDestroyed:
			outcomeMultiplier = 2f;
			this.gameOutcome.text = "Draw";
			this.gameOutcomeMinor.text = "Both ships Destroyed";
			NGUITools.PlaySound(this.GameLoseOrDraw);
			break;
		case BattleUI_GameEnd.Outcome.DrawBothWithdrew:
			outcomeMultiplier = 0f;
			this.gameOutcome.text = "Draw";
			this.gameOutcomeMinor.text = "Both ships Withdrew";
			NGUITools.PlaySound(this.GameLoseOrDraw);
			break;
		case BattleUI_GameEnd.Outcome.VictoryByDestruction:
			outcomeMultiplier = 3f;
			this.gameOutcome.text = "Victory";
			this.gameOutcomeMinor.text = "Enemy Destroyed!";
			NGUITools.PlaySound(this.GameWin);
			break;
		case BattleUI_GameEnd.Outcome.VictoryByWithdrawal:
			outcomeMultiplier = 3f;
			this.gameOutcome.text = "Victory";
			if (Battle.Instance.LocalShip.Withdrawing)
			{
				this.gameOutcomeMinor.text = "Enemy Withdrew Before You";
			}
			else
			{
				this.gameOutcomeMinor.text = "Enemy Withdrew";
			}
			NGUITools.PlaySound(this.GameWin);
			break;
		}
		// Only when Battle.GameId is -1 is the reward computed here, with the difficulty
		// multiplier scaled down for Easy, Medium and Hard. For example, a victory gives 3 × 3.5 ×
		// (1.75 × 0.5 on Hard) ≈ 9.19.
		if (Battle.GameId == -1)
		{
			if (Battle.Difficulty == Battle.AiDifficulty.Easy)
			{
				diffMultiplier *= 0.1f;
			}
			else if (Battle.Difficulty == Battle.AiDifficulty.Medium)
			{
				diffMultiplier *= 0.25f;
			}
			else if (Battle.Difficulty == Battle.AiDifficulty.Hard)
			{
				diffMultiplier *= 0.5f;
			}
			this.salvageReward = outcomeMultiplier * weightMultiplier * diffMultiplier;
		}
		this.outcomePrizeLabel.text = "Outcome Prize:\n" + outcomeMultiplier;
		this.difficultyMultiplierLabel.text = "Difficulty Multiplier:\nx" + diffMultiplier.ToString("0.0");
		this.weightMultiplierLabel.text = "Weight Multiplier:\nx" + weightMultiplier.ToString("0.0");
		// Below 10 the reward shows one decimal, such as 9.2; from 10 up it is rounded to a whole
		// number.
		if (this.salvageReward < 10f)
		{
			this.eonarsEarnt.text = this.salvageReward.ToString("0.0");
		}
		else
		{
			this.eonarsEarnt.text = this.salvageReward.ToString("0");
		}
		// A zero newRating hides both rating labels; the arrows appear only for a nonzero new rank
		// that differs from Player.Local.Rank.
		this.rating.gameObject.SetActive(this.newRating != 0f);
		this.ratingRank.gameObject.SetActive(this.newRating != 0f);
		this.ratingRankUp.SetActive(this.newRatingRank != 0 && this.newRatingRank < Player.Local.Rank);
		this.ratingRankDown.SetActive(this.newRatingRank != 0 && this.newRatingRank > Player.Local.Rank);
		if (this.newRatingRank != 0)
		{
			this.rating.text = "Skill: " + this.newRating.ToString("0.00");
			this.ratingRank.text = this.newRatingRank.ToString() + Utilities.Ordinal(this.newRatingRank);
		}
		else
		{
			this.rating.text = "-";
			this.ratingRank.text = "Unranked";
		}
		// currentPage is now Outcome, so this shows only the outcome container.
		this.RefreshUI();
	}

	/// <summary>
	/// Commits the results into Player.Local. The new ranks and rating replace the old values the
	/// animations read, and the reward plus any active EBonus is added to Salvage, synced through
	/// SyncParameter and saved.
	/// </summary>
	private void OnDisable()
	{
		Player.Local.AllTimeRank = this.newAllTimeRank;
		Player.Local.WeeklyRank = this.newWeeklyRank;
		Player.Local.DailyRank = this.newDailyRank;
		Player.Local.Rating = this.newRating;
		Player.Local.Rank = this.newRatingRank;
		bool getsEBonus;
        if (Player.Local.EBonus > 0 && Player.Local.EBonusExpires.HasValue && Player.Local.EBonusExpires.Value > DateTime.Now)
		{
			getsEBonus = true;
		}
		else
		{
			getsEBonus = false;
		}
		// EBonus as a fraction: 20 becomes 0.2, so a reward of 10 adds 12.
		float eBonus = (float)((!getsEBonus) ? 0 : Player.Local.EBonus) * 0.01f;
		Player.Local.Salvage += this.salvageReward + this.salvageReward * eBonus;
		Utilities.SyncParameter(Player.Local, "Salvage", Player.Local.Salvage);
		Utilities.SaveState(Player.Local, "local");
	}
}
