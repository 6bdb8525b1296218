/*
 * Shows the end-of-battle summary and credits its results. Start hides every block, fills the
 * rating, rank and salvage labels from the pre-battle values and the `newRating`, `newRank` and
 * `salvageReward` fields, then sets the outcome text and sound; those three fields and
 * `GameOutcome` must be set before Start runs. The `Animate` coroutine first calls
 * `ProcessGameEnd` to update player counters and send achievement requests, then reveals each
 * block one step per second and counts each value up over one second. `OnDisable` adds the reward
 * to the player's salvage, syncs it and saves locally.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reveal order and tween lengths are fixed in `Animate`: rating, then rank, then Eonars.
/// </summary>
public class BattleUI_GameEnd2 : MonoBehaviour
{
    public UILabel gameOutcome;
    public UILabel gameOutcomeMinor;

    public GameObject ratingBlock;
    public UILabel ratingValue;
    public UILabel ratingDelta;
    public UISprite ratingChange;

    public GameObject rankBlock;
    public UILabel rankValue;
    public UILabel rankDelta;
    public UISprite rankChange;

    public GameObject eonarsBlock;
    public UILabel eonarsValue;
    public UILabel eonarsDelta;
    public UILabel eonarsBoost;

    public UIButton nextButton;

    public AudioClip click;
    public AudioClip coins;
    public AudioClip GameWin, GameLoseOrDraw;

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
	/// Picks the headline, subtitle and sound in Start, and decides which achievement and
	/// loss-streak branches `ProcessGameEnd` takes.
	/// </summary>
	public Outcome GameOutcome;

    [HideInInspector]
    public float salvageReward;

    [HideInInspector]
    public int newRank;

    [HideInInspector]
    public float newRating;

    // Use this for initialization
    void Start()
    {
        // Disabling the object here fires `OnDisable` before the menus scene loads, so the reward
        // is credited first.
        UIEventListener.Get(nextButton.gameObject).onClick = delegate
        {
            gameObject.SetActive(false);
            Application.LoadLevel("menus");
        };

        // Below are UI things
        BattleUI.Instance.Planning.gameObject.SetActive(false);

        // Everything starts hidden; `Animate` turns each element back on in turn.
        ratingBlock.SetActive(false);
        rankBlock.SetActive(false);
        eonarsBlock.SetActive(false);

        ratingValue.gameObject.SetActive(false);
        ratingDelta.gameObject.SetActive(false);
        ratingChange.gameObject.SetActive(false);

        rankValue.gameObject.SetActive(false);
        rankDelta.gameObject.SetActive(false);
        rankChange.gameObject.SetActive(false);

        eonarsValue.gameObject.SetActive(false);
        eonarsDelta.gameObject.SetActive(false);
        eonarsBoost.gameObject.SetActive(false);

        ratingValue.text = Battle.LocalShipData.Rating.ToString("0.0");
        // Example: rating 1500.0 and newRating 1512.5 give delta 12.5, shown as "12.5" with an
        // unflipped green arrow.
        float delta = newRating - Battle.LocalShipData.Rating;
        ratingDelta.text = delta.ToString("0.0");

        if (delta > 0)
        {
            ratingChange.flip = UIBasicSprite.Flip.Nothing;
            ratingChange.color = new Color(0.5f, 1, 0.5f);
        }
        else if (delta < 0)
        {
            ratingChange.flip = UIBasicSprite.Flip.Vertically;
            ratingChange.color = new Color(1, 0.5f, 0.5f);
        }
        else
        {
            ratingChange.gameObject.SetActive(false); // It'll still take a place in the UI
        }

        rankValue.text = Battle.LocalShipData.UniversalRank.ToString("0") + Utilities.Ordinal(Battle.LocalShipData.UniversalRank);
        // Example: rank 12 moving to newRank 9 gives -3, negated to 3, so a better rank shows as a
        // positive green change.
        delta = newRank - Battle.LocalShipData.UniversalRank;

        if (delta != 0) // Because the rank goes in the opposite numeric direction to the player
            delta = -delta;

        rankDelta.text = delta.ToString("0");

        if (delta > 0)
        {
            rankChange.flip = UIBasicSprite.Flip.Nothing;
            rankChange.color = new Color(0.5f, 1, 0.5f);
        }
        else if (delta < 0)
        {
            rankChange.flip = UIBasicSprite.Flip.Vertically;
            rankChange.color = new Color(1, 0.5f, 0.5f);
        }
        else
        {
            rankChange.gameObject.SetActive(false); // It'll still take a place in the UI
        }

        // Shows the balance before this battle's reward; the reward is added to `Salvage` only in
        // `OnDisable`.
        eonarsValue.text = Player.Local.Salvage.ToString("0");

        /* Below is for start-stuff! */

        StartCoroutine("Animate");

        switch(GameOutcome)
        {
            case Outcome.DefeatByDestruction:
                gameOutcome.text = "Defeat";
                gameOutcomeMinor.text = "Ship Destroyed"; 
                NGUITools.PlaySound(GameLoseOrDraw);
            break;

            case Outcome.DefeatByWithdrawal:
                gameOutcome.text = "Defeat";
                if (Battle.Instance.ManualWithdraw)
                    gameOutcomeMinor.text = "Withdrew from Battle"; // Manual
                else
                    gameOutcomeMinor.text = "Withdrew due to time-out";
                NGUITools.PlaySound(GameLoseOrDraw);
            break;

            case Outcome.DrawBothDestroyed:
                gameOutcome.text = "Draw";
                gameOutcomeMinor.text = "Both ships Destroyed";
                NGUITools.PlaySound(GameLoseOrDraw);
            break;

            case Outcome.DrawBothWithdrew:
                gameOutcome.text = "Draw";
                gameOutcomeMinor.text = "Both ships Withdrew";
                NGUITools.PlaySound(GameLoseOrDraw);
            break;

            case Outcome.VictoryByDestruction:
                gameOutcome.text = "Victory";
                gameOutcomeMinor.text = "Enemy Destroyed!";
                NGUITools.PlaySound(GameWin);
            break;

            case Outcome.VictoryByWithdrawal:
                gameOutcome.text = "Victory";
                // Distinguishes whether the local ship was itself withdrawing when the enemy's
                // withdrawal ended the battle.
                if (Battle.Instance.LocalShip.Withdrawing)
                    gameOutcomeMinor.text = "Enemy Withdrew Before You";
                else
                    gameOutcomeMinor.text = "Enemy Withdrew";
                NGUITools.PlaySound(GameWin);
            break;
        }

        // The bonus applies only when it is positive and its expiry time is set and still ahead of
        // the local clock.
        bool getsEBonus = (Player.Local.EBonus > 0 && Player.Local.EBonusExpires != null && Player.Local.EBonusExpires.Value > System.DateTime.Now);
        // Example: EBonus 25 gives 0.25, so a reward of 200 becomes 250 and the label reads
        // "+250".
        float bonus = getsEBonus ? Player.Local.EBonus * 0.01f : 0f;
        salvageReward += salvageReward * bonus;
        eonarsDelta.text = "+" + salvageReward.ToString("0");

        return;
    }

    /// <summary>
    /// Runs each time this component is disabled, crediting `salvageReward` to the stored balance.
    /// </summary>
    void OnDisable()
    {
        // Locally save our new Eonars and sync them here once again
        Player.Local.Salvage += salvageReward;
        Utilities.SyncParameter(Player.Local, "Salvage", Player.Local.Salvage);
        Utilities.SaveState(Player.Local, "local");
    }

    IEnumerator Animate()
    {
        ProcessGameEnd();

        yield return new WaitForSeconds(1);

        ratingBlock.gameObject.SetActive(true);
        ratingValue.gameObject.SetActive(true);
        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);

        ratingDelta.gameObject.SetActive(true);
        // Parses the delta text written in Start, so a zero change keeps the arrow hidden.
        ratingChange.gameObject.SetActive(float.Parse(ratingDelta.text) != 0);
        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);

        // Animate up our new rating -----------------
        float current = Battle.LocalShipData.Rating;
        // Real time is unaffected by `Time.timeScale`, so each count-up lasts one real second
        // regardless of game speed.
        float startTime = Time.realtimeSinceStartup;
        // The tween lasts one second, so the total change is also the per-second rate.
        float delta = float.Parse(ratingDelta.text) / 1;

        if (delta != 0)
        {
            while (true)
            {
                float timeDelta = Time.realtimeSinceStartup - startTime;

                // Leaves the loop after one second; the exact final value is written after the
                // loop, so the last frame's rounding never sticks.
                if (timeDelta >= 1)
                    break;

                current = Battle.LocalShipData.Rating + (delta * timeDelta);
                ratingValue.text = current.ToString("0.0");

                yield return new WaitForEndOfFrame();
            }
        }

        ratingValue.text = newRating.ToString("0.0");
        // End rating animation, rank animation below ------

        yield return new WaitForSeconds(1);

        rankBlock.gameObject.SetActive(true);
        rankValue.gameObject.SetActive(true);
        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);
        rankDelta.gameObject.SetActive(true);
        // Same rule as the rating arrow: hidden when the parsed rank change is zero.
        rankChange.gameObject.SetActive(float.Parse(rankDelta.text) != 0);
        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);

        // Animate rank up
        current = Battle.LocalShipData.UniversalRank;
        startTime = Time.realtimeSinceStartup;
        delta = float.Parse(rankDelta.text) / 1;

        if (delta != 0)
        {
            while (true)
            {
                float timeDelta = Time.realtimeSinceStartup - startTime;

                if (timeDelta >= 1)
                    break;

                // Subtracts because the displayed delta was negated; rank 12 with delta 3 counts
                // down toward 9.
                current = Battle.LocalShipData.UniversalRank - (delta * timeDelta);
                rankValue.text = current.ToString("0");

                yield return new WaitForEndOfFrame();
            }
        }

        // Rewrites the final rank with its ordinal suffix, which the count-up frames leave off.
        rankValue.text = newRank.ToString("0") + Utilities.Ordinal(newRank);
		
        yield return new WaitForSeconds(1);

        eonarsBlock.gameObject.SetActive(true);
        eonarsValue.gameObject.SetActive(true);
        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);
        eonarsDelta.gameObject.SetActive(true);

        // Same bonus test as in Start, used here only to show or hide the boost label.
        bool getsEBonus = (Player.Local.EBonus > 0 && Player.Local.EBonusExpires != null && Player.Local.EBonusExpires.Value > System.DateTime.Now);
        eonarsBoost.gameObject.SetActive(getsEBonus);

        NGUITools.PlaySound(click);
        yield return new WaitForSeconds(1);

        current = Battle.LocalShipData.Rating;
        startTime = Time.realtimeSinceStartup;
        // Parses the "+250"-style text; a leading plus sign is accepted by `float.Parse`.
        delta = float.Parse(eonarsDelta.text) / 1;

        // Only a positive reward is counted up; zero jumps straight to the final value.
        if (delta > 0)
        {
            while (true)
            {
                float timeDelta = Time.realtimeSinceStartup - startTime;

                if (timeDelta >= 1)
                    break;

                current = Player.Local.Salvage + (delta * timeDelta);
                eonarsValue.text = current.ToString("0");

                yield return new WaitForEndOfFrame();
            }
        }

        // Shows the balance plus the reward, matching what `OnDisable` will store.
        eonarsValue.text = (Player.Local.Salvage + salvageReward).ToString("0");
        NGUITools.PlaySound(coins);
    }

    /// <summary>
    /// Runs once per summary, at the start of `Animate`, before any delay.
    /// </summary>
    private void ProcessGameEnd()
    {
        // Saved to disk only if one of the later `SaveState` calls below runs.
        Player.Local.BattlesPlayed += 1;

        // Achievement checking!
        // ATM this is checked against the Local Player
        // Optimally, this should be for hosts in Pb and Pv, as the matches are on device and thus there
        // will be no net desynchronisation.
        if (Battle.Instance != null && Battle.Instance.LocalShip != null && Interop.Instance != null && Battle.GameId != -1)
        {
            Battle_Ship ship = Battle.Instance.LocalShip;

			// Compares current hull to base plus bonus with `Approximately` because these are
			// floats; an undamaged ship winning by destruction qualifies.
			if (Mathf.Approximately(ship.HullIntegrity, (ship.ShipData.HullIntegrity + ship.ShipData.HullBonus)) 
					&& GameOutcome == Outcome.VictoryByDestruction)
            {

                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "18");
                data.Add("id", "16");
                Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
            }

            // Checked for every outcome, not only victories.
            if (Battle.Round >= 10)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "18");
                data.Add("id", "17");
                Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
            }

            if (GameOutcome == Outcome.VictoryByDestruction)
            {
                // Example: against a 100t local ship the hostile must exceed 115t; the request is
                // skipped once that achievement has an `Achieved` value.
                if (Battle.HostileShipData.Weight > (Battle.LocalShipData.Weight * 1.15f)
                        && Achievements.AllAchievements[18].Achieved == null)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("f", "18");
                    data.Add("id", "18");
                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }

                if (Battle.Round == 2 && Achievements.AllAchievements[19].Achieved == null)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("f", "18");
                    data.Add("id", "19");
                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }

                // Needs the hostile hull index at 10 or above while the local one is 9 or below.
                if (Battle.HostileShipData.HullIndex > 9
                        && Battle.LocalShipData.HullIndex < 10
                        && Achievements.AllAchievements[29].Achieved == null)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("f", "18");
                    data.Add("id", "29");
                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }

                // When the array is missing or too short for this map index it is recreated as
                // nine false entries, discarding earlier values.
                if (Player.Local.LevelsPlayed == null || Battle.Map >= Player.Local.LevelsPlayed.Length)
                    Player.Local.LevelsPlayed = new bool[9];

                Player.Local.LevelsPlayed[Battle.Map] = true;
                Utilities.SaveState(Player.Local, "local");

                // True only when every stored map entry has been marked by a destruction victory.
                bool allMaps = true;
                foreach (bool b in Player.Local.LevelsPlayed)
                {
                    if (!b)
                        allMaps = false;
                }

                if (allMaps && Achievements.AllAchievements[20].Achieved == null)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("f", "18");
                    data.Add("id", "20");
                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }
            }
        }

        // Loss streak counts only destruction defeats, and only while `Interop` exists.
        if (GameOutcome == Outcome.DefeatByDestruction && Interop.Instance != null)
        {
            Player.Local.BattlesLost += 1;
            Utilities.SaveState(Player.Local, "local");

            // Fires on exactly the third consecutive destruction defeat.
            if (Player.Local.BattlesLost == 3 && Achievements.AllAchievements[21].Achieved == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "18");
                data.Add("id", "21");
                Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
            }
        }

        // Draws and withdrawal defeats also reset the streak here, since only destruction defeats
        // are excluded.
        if (GameOutcome != Outcome.DefeatByDestruction)
        {
            Player.Local.BattlesLost = 0; // Every victory resets it
            Utilities.SaveState(Player.Local, "local");
        }

        return;
    }
}
