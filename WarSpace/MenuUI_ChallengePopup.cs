/*
 * Runs the direct-challenge popup: it sends a challenge for the selected ship, shows the server's
 * answer and then polls every 5 seconds until the challenge is refused or a battle starts.
 * OnChallengeClick sends the request and OnChallengeSet handles the reply. On code 0,
 * OnChallengeSet starts the ChallengePoll coroutine, and OnChallengePollComplete either schedules
 * the next poll, ends the challenge or loads the battle scene. The selected ship's IsChallenging
 * flag is the shared state. It is set before sending and cleared on every ending, and it decides
 * whether the wait panel's button sends a cancel or only returns to the entry panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MenuUI_ChallengePopup : MonoBehaviour
{
    public UIInput opponentNameInput;
    public UILabel majorResult;
    public UILabel minorResult;
    public UILabel cancelWaitLabel;
    public UIButton challengeButton;
    public UIButton cancelButton;
    public UIButton cancelWaitButton;
    public GameObject challengeBegin;
    public GameObject challengeWait;
    /// <summary>
    /// Holds the poll request in flight so OnChallengePollComplete can unsubscribe from it; only
    /// ChallengePoll assigns it, and each poll response clears it.
    /// </summary>
    Request challengePoll;

    void Start()
    {
        // Pressing the button and submitting the name field both go through OnChallengeClick; the
        // wait panel's single button handles both cancelling and acknowledging a failure.
        EventDelegate.Add(challengeButton.onClick, OnChallengeClick);
        EventDelegate.Add(opponentNameInput.onSubmit, OnChallengeClick);
        EventDelegate.Add(cancelWaitButton.onClick, OnChallengeCancel);
    }
    /// <summary>
    /// Runs on every opening, so the popup always starts on the name-entry panel, whatever state
    /// the last challenge left behind.
    /// </summary>
    void OnEnable()
    {
        challengeBegin.SetActive(true);
        challengeWait.SetActive(false);
        cancelButton.isEnabled = true;
    }
    void OnInputChange()
    {
        // Needs at least three characters and a name other than the local player's own; for
        // example "ab" leaves the button disabled.
        challengeButton.isEnabled = opponentNameInput.value.Length > 2 && opponentNameInput.value != Player.Local.Username;
    }

    void OnChallengeClick()
    {
        var req = new Dictionary<string, object>();
        req.Add("f", "21");
        req.Add("shipId", Player.Local.Ships[Player.Local.SelectedShipIndex].Id);
        req.Add("strength", Player.Local.Ships[Player.Local.SelectedShipIndex].Weight);
        req.Add("opponentName", opponentNameInput.value);

        // Set before any reply arrives; OnChallengeSet clears it on every outcome except code 0,
        // and ChallengePoll only sends while it stays set.
        Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = true;

        var requestClass = Interop.Instance.SendRequest(req, Interop.OperationCodes.Runtime);
        requestClass.OnComplete += OnChallengeSet;
        // Both buttons stay disabled until OnChallengeSet either re-enables them or swaps to the
        // wait panel, so a second challenge can't be sent meanwhile.
        challengeButton.isEnabled = false;
        cancelButton.isEnabled = false;
    }

    void OnChallengeCancel()
    {
        // After a failed challenge the flag is already false, so the same button acts as "Ok" and
        // only returns the popup to the entry panel.
        if (Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging)
        {
            var req = new Dictionary<string, object>();
            req.Add("f", "22");
            req.Add("shipId", Player.Local.Ships[Player.Local.SelectedShipIndex].Id.ToString());

            var requestClass = Interop.Instance.SendRequest(req, Interop.OperationCodes.Runtime);
            requestClass.OnComplete += OnChallengeCancelComplete;
            cancelButton.isEnabled = false;
            minorResult.text = "Cancelling Challenge...";
        }
        else
        {
            Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
            challengeButton.isEnabled = true;
            cancelButton.isEnabled = true;
            challengeBegin.gameObject.SetActive(true);
            challengeWait.gameObject.SetActive(false);
        }
    }
    void OnChallengeCancelComplete()
    {
        // A failed request only re-enables cancel so the user can try again.
        if (Request.current.successful)
        {
            // On code 0 the poll is stopped and the popup reset; any other code keeps cancel
            // disabled and leaves the poll running, so its reply can still start the battle.
            if (Request.current.ReturnCode == 0)
            {
                StopCoroutine("ChallengePoll");
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                challengeButton.isEnabled = true;
                cancelButton.isEnabled = true;
                challengeBegin.gameObject.SetActive(true);
                challengeWait.gameObject.SetActive(false);
                cancelButton.isEnabled = true;
            }
            else
            {
                minorResult.text = "Challenge has already begun, standby to join!";
                cancelButton.isEnabled = false;
            }
           
        }
        else
        {
            cancelButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Only code 0 begins polling. Codes 1 to 3 show a failure on the wait panel with the button
    /// relabelled Ok, and any other code or a failed request stays on the entry panel with both
    /// buttons enabled again.
    /// </summary>
    void OnChallengeSet()
    {
        if (Request.current.successful)
        {
            if (Request.current.ReturnCode == 0)
            {
                // Started by name because StopCoroutine with a string only stops coroutines that
                // were started with a string.
                StartCoroutine("ChallengePoll");
                majorResult.text = "Challenge Sent";
                minorResult.text = "Waiting for opponent's response.";
                challengeBegin.gameObject.SetActive(false);
                challengeWait.gameObject.SetActive(true);
                cancelWaitLabel.text = "Cancel";
                cancelWaitButton.isEnabled = true;
            }
            else if (Request.current.ReturnCode == 1)
            {
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                majorResult.text = "Challenge Failed";
                minorResult.text = "No player with that name exists.";
                challengeBegin.gameObject.SetActive(false);
                challengeWait.gameObject.SetActive(true);
                cancelWaitLabel.text = "Ok";
                cancelWaitButton.isEnabled = true;

            }
            else if (Request.current.ReturnCode == 2)
            {
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                cancelWaitLabel.text = "Ok";
                cancelWaitButton.isEnabled = true;

                challengeBegin.gameObject.SetActive(false);
                challengeWait.gameObject.SetActive(true);

                majorResult.text = "Challenge Failed";
                minorResult.text = "Your opponent does not have any valid ships to compete with you.";
            }
            else if (Request.current.ReturnCode == 3)
            {
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                cancelWaitLabel.text = "Ok";
                cancelWaitButton.isEnabled = true;

                challengeBegin.gameObject.SetActive(false);
                challengeWait.gameObject.SetActive(true);
                
                majorResult.text = "Challenge Failed";
                minorResult.text = "That player is currently not accepting direct challenges (Settings).";
            }
            else
            {
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                challengeButton.isEnabled = true;
                cancelButton.isEnabled = true;
            }
        }
        else
        {
            Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
            challengeButton.isEnabled = true;
            cancelButton.isEnabled = true;
        }
    }
    /// <summary>
    /// Codes 2 and 4 and a failed request schedule another poll, code 1 ends the challenge as
    /// refused, and code 3 fills Battle and loads the battle scene; any other code leaves polling
    /// stopped.
    /// </summary>
    void OnChallengePollComplete()
    {

        var requestClass = Request.current;
        // Stops any running poll before the branches below, so after this handler at most the one
        // poll they start is running.
        StopCoroutine("ChallengePoll");
        Debug.Log("Challenge poll complete: Success: " + requestClass.successful + " code: " + requestClass.ReturnCode);
        if (requestClass.successful)
        {
            if (requestClass.ReturnCode == 1)
            {
                majorResult.text = "Challenge Refused";
                minorResult.text = "Your opponent has declined your challenge request.";
                Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
                cancelWaitLabel.text = "Ok";
                cancelWaitButton.isEnabled = true;
            }
            else if (requestClass.ReturnCode == 2)
            {
                StartCoroutine("ChallengePoll");
            }
            else if (requestClass.ReturnCode == 3)
            {
                var response = Request.current.Response;
                
                var hostileShipData = response["ship"] as Dictionary<string, object>;
                var hostilePlayerData = response["player"] as Dictionary<string, object>;

                // The response must carry game, map, atr, lwr, ldr, ratingrank and rating as
                // numeric text; int.Parse and float.Parse throw if it doesn't.
                Battle.GameId = int.Parse(Request.current.Response["game"].ToString());
				Battle.Map = int.Parse(Request.current.Response["map"].ToString());

                Battle.LocalShipData = Player.Local.Ships[Player.Local.SelectedShipIndex];
                Battle.HostilePlayerData = new Player();
                Battle.HostileShipData = new Ship();

                // New Player and Ship objects are filled from the nested player and ship
                // dictionaries first; the rank fields below come from the top level of the
                // response and are written over them.
                Utilities.SyncData(Battle.HostilePlayerData, hostilePlayerData);
                Utilities.SyncData(Battle.HostileShipData, hostileShipData);

                Battle.HostilePlayerData.AllTimeRank = int.Parse(response["atr"].ToString());
                Battle.HostilePlayerData.WeeklyRank = int.Parse(response["lwr"].ToString());
                Battle.HostilePlayerData.DailyRank = int.Parse(response["ldr"].ToString());
                Battle.HostilePlayerData.Rank = int.Parse(response["ratingrank"].ToString());
                Battle.HostilePlayerData.Rating = float.Parse(response["rating"].ToString());

                Battle.RoundsSoFar.Add("pid1", Player.Local.Id);
                Battle.RoundsSoFar.Add("pid2", Battle.HostilePlayerData.Id);

                var separation = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
                // Sin(PI) is about 0 and Cos(PI) is -1, so the start point lies on the negative Z
                // axis: a separation of 500 gives roughly (0, 70..79, -500). The int Range
                // overloads exclude the upper bound, so height is 70 to 79 and rotation 0 to 119.
                Battle.initialLocalPosition = new Vector3(Mathf.Sin(Mathf.PI) * separation, UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * separation);
                Battle.initialRotation = UnityEngine.Random.Range(0, 120);

				// Cleared before the scene load, so neither a later poll nor a cancel treats this
				// ship as still challenging.
				Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging = false;
				
				Battle.ResumedFlag = false;
                Battle.IsChallenge = true;
                Battle.Type = Battle.BattleType.Legacy;
                Battle.Round = 0;
				Application.LoadLevel("battle_template");
            }
            else if (requestClass.ReturnCode == 4)
            {
                StartCoroutine("ChallengePoll");
            }
        }
        else
        {
            StartCoroutine("ChallengePoll");
        }


        // A restarted poll waits 5 seconds before it assigns challengePoll, so clearing the field
        // here doesn't lose the new request.
        challengePoll.OnComplete -= OnChallengePollComplete;
        challengePoll = null;
    }
    IEnumerator ChallengePoll()
    {
        // The flag is checked after the wait, so a challenge that is cancelled during those 5
        // seconds sends no poll.
        yield return new WaitForSeconds(5f);

        if (Player.Local.Ships[Player.Local.SelectedShipIndex].IsChallenging)
        {
            Dictionary<string, object> req = new Dictionary<string, object>();
            req.Add("f", "7");
            req.Add("shipId", Player.Local.Ships[Player.Local.SelectedShipIndex].Id.ToString());
            // Each run sends one request; the next poll is scheduled only from
            // OnChallengePollComplete.
            challengePoll = Interop.Instance.SendRequest(req, Interop.OperationCodes.Runtime);
            challengePoll.OnComplete += OnChallengePollComplete;
        }
    }
}
