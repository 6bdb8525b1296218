/*
 * Rebuilds a text combat log from the recorded battle rounds each time the log is shown. OnEnable
 * walks Battle.RoundsSoFar round by round. For each round it decodes the local and hostile ship
 * states, compares them with the following round's states, or with the live ships for the newest
 * round, and writes colour-tagged NGUI lines about damage, absorbed attacks and enemy scans.
 * Entries in ShipMessages are appended under their round, and clicking the log or its drag handle
 * closes it through BattleUI.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BattleUI_CombatLog : MonoBehaviour
{
    public GameObject dragObject;

    /// <summary>
    /// One extra log line. OnEnable writes Text under the round whose number equals Round, after
    /// that round's tactical lines and in list order.
    /// </summary>
    public class ShipMessage
    {
        public int Round;
        public string Text;


        public ShipMessage(int r, string s)
        {
            this.Round = r;
            this.Text = s;
        }
    }

    public List<ShipMessage> ShipMessages = new List<ShipMessage>();

    public UILabel label;

    public AudioClip ScannedAudio;
    void Start()
    {
        // Clicking the log itself or dragObject turns the log toggle off and then runs the battle
        // UI's toggle handler, so both close the log.
        UIEventListener.Get(this.gameObject).onClick += o =>
        {
            BattleUI.Instance.combatLogToggle.value = false;
            BattleUI.Instance.OnCombatLogToggle();
        };
        UIEventListener.Get(dragObject).onClick += o =>
        {
            BattleUI.Instance.combatLogToggle.value = false;
            BattleUI.Instance.OnCombatLogToggle();
        };
    }

    void OnEnable()
    {
        // Without both player ids the log cannot tell which recorded ship is the local one, so it
        // hides itself instead of drawing.
        if (!Battle.RoundsSoFar.ContainsKey("pid1") || !Battle.RoundsSoFar.ContainsKey("pid2"))
        {
            this.gameObject.SetActive(false);
            return;
        }

        // The label is rebuilt from scratch on every enable. The loop starts at round_1 and stops
        // at the first missing round key, so a gap ends the log there.
        label.text = string.Empty;
        for (int i = 1; Battle.RoundsSoFar.ContainsKey("round_" + i); ++i)
        {
            object shipData1 = null;
            object shipData2 = null;
            int pid1 = Convert.ToInt32(Battle.RoundsSoFar["pid1"]);
            int pid2 = Convert.ToInt32(Battle.RoundsSoFar["pid2"]);
            var round = Battle.RoundsSoFar["round_" + i] as Dictionary<string, object>;
            Battle_Ship.StateData currentState;
            // The local ship is ship1 when pid1 is the local player's id, otherwise ship2 when
            // pid2 is. The stored value is a base64 string of serialized ship state. If neither
            // slot decodes, the method returns and leaves the rounds already written in the label.
            if (pid1 == Player.Local.Id && round.TryGetValue("ship1", out shipData1) && shipData1 != null) currentState = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData1), null);
            else if (pid2 == Player.Local.Id && round.TryGetValue("ship2", out shipData2) && shipData2 != null) currentState = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData2), null);
            else { Debug.LogError("Can't decode local ship state for round " + i); return; }

            // The hostile side mirrors this by taking the slot whose player id is not the local
            // one.
            Battle_Ship.StateData enemyState;
            if (pid1 != Player.Local.Id && round.TryGetValue("ship1", out shipData1) && shipData1 != null) enemyState = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData1), null);
            else if (pid2 != Player.Local.Id && round.TryGetValue("ship2", out shipData2) && shipData2 != null) enemyState = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData2), null);
            else { Debug.LogError("Can't decode hostile ship state for round " + i); return; }

            // These live ship states are the comparison values for the newest recorded round,
            // which has no following round.
            var roundStart = Battle.Instance.LocalShip.State;
            var enemyRoundStart = Battle.Instance.HostileShip.State;

            // When a following round is recorded, its decoded states replace the live ones as the
            // comparison values.
            if (Battle.RoundsSoFar.ContainsKey("round_" + (i + 1)))
            {
                round = Battle.RoundsSoFar["round_" + (i + 1)] as Dictionary<string, object>;
                if (pid1 == Player.Local.Id && round.TryGetValue("ship1", out shipData1) && shipData1 != null) roundStart = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData1), null);
                else if (pid2 == Player.Local.Id && round.TryGetValue("ship2", out shipData2) && shipData2 != null) roundStart = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData2), null);
                else { Debug.LogError("Can't decode local ship state for round " + i); return; }

                if (pid1 != Player.Local.Id && round.TryGetValue("ship1", out shipData1) && shipData1 != null) enemyRoundStart = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData1), null);
                else if (pid2 != Player.Local.Id && round.TryGetValue("ship2", out shipData2) && shipData2 != null) enemyRoundStart = Battle_Ship.Deserialize(Convert.FromBase64String((string)shipData2), null);
                else { Debug.LogError("Can't decode hostile ship state for round " + i); return; }
            }

            // Damage is this round's recorded hull minus the comparison hull, so a drop shows as a
            // positive number. For example, 80 minus 65 gives "15.0". Zero or a negative value is
            // reported as absorbed by the defence.
            var rDamageEnemy = enemyState.HullIntegrity - enemyRoundStart.HullIntegrity;
            var rDamageLocal = currentState.HullIntegrity - roundStart.HullIntegrity;

            Debug.Log(i);
            Debug.Log("Hostile: " + enemyState.HullIntegrity + " " + enemyRoundStart.HullIntegrity);
            Debug.Log("Local: " + currentState.HullIntegrity + " " + roundStart.HullIntegrity);

            label.text += "[7777FF]-- Round " + i + " --\n";
            if (rDamageLocal > 0)
            {
                string localReport = string.Empty;
                localReport = "[AAFFAA]Tactical[FFFFFF]: [FF9999]Their " + enemyState.NextAttack;
                if (enemyState.PerformsAirstrike) localReport += " and " + enemyState.NextAirstrike + " airstrike";
                localReport += " damaged us for " + rDamageLocal.ToString("0.0");
                label.text += localReport + "\n";
            }
            else
            {
                label.text += "[AAFFAA]Tactical[FFFFFF]: Their " + enemyState.NextAttack + " was absorbed by our " + currentState.NextDefence + "\n";
            }

            if (rDamageEnemy > 0)
            {
                string hostileReport = string.Empty;
                hostileReport = "[AAFFAA]Tactical[FFFFFF]: Our " + currentState.NextAttack;
                if (currentState.PerformsAirstrike) hostileReport += " and " + currentState.NextAirstrike + " airstrike";
                hostileReport += " damaged enemy for " + rDamageEnemy.ToString("0.0");
                label.text += hostileReport + "\n";
            }
            else
            {
                label.text += "[AAFFAA]Tactical[FFFFFF]: Our " + currentState.NextAttack + " was absorbed by enemy " + enemyState.NextDefence + "\n";
            }

            // The scan warning is written for every round where the enemy scanned.
            if (enemyState.PerformsScan)
            {
                label.text += "[AAFFAA]Tactical[FFFFFF]: Enemy is deep scanning us!\n";
                // The sound plays only for round Battle.Round - 1. With Battle.Round at 5, only
                // round 4 plays it.
                if (i == Battle.Round - 1)
                    NGUITools.PlaySound(ScannedAudio);
            }

            foreach (var item in ShipMessages)
            {
                if (i == item.Round)
                    label.text += item.Text + "\n";
            }
        }


    }
}
