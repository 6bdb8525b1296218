/*
 * Runs one battle between the local ship and a hostile ship as a phase state machine: None or
 * AwaitStart, then Planning, PlanningAwaitOpponent, Combat, CombatAwaitOpponent and back to
 * Planning each round until GameEnd. Awake builds both ships from static data filled in before the
 * scene loads. Start either rebuilds a resumed game from RoundsSoFar or, when GameId is -1, seeds
 * a local round 0 against a Bot. Networked games run NetworkPoll, which sends one request per
 * phase every two seconds. Local games run StartCombatLocal, which builds replies by hand. Both
 * feed OnServerResponse, which deserializes ships, advances Round and the phase, and decides the
 * outcome, while the static AttackDamage and ProcessRound resolve the damage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Prime31;

/// <summary>
/// Scene controller for a single battle. Instance points at the live object between Awake and
/// OnDestroy, and the static fields carry setup data into the scene and results such as
/// DidWinBattle back out.
/// </summary>
public class Battle : MonoBehaviour
{
    /// <summary>
    /// Start adds a Bot for StarLeagueAi. NetworkPoll also sends the hostile ship's data for
    /// StarLeagueAi, tagged with pid2. At game end the two StarLeague kinds read jl_ prefixed reply
    /// keys, and Legacy reads the rank and points keys.
    /// </summary>
    public enum BattleType
    {
        Legacy = 0,
        StarLeague = 1,
        StarLeagueAi = 2
    }

    /// <summary>
    /// Start casts this straight to Bot.Skill, so the numeric values here must line up with that
    /// enum.
    /// </summary>
    public enum AiDifficulty
    {
        Easy = 0,
        Medium = 1,
        Hard = 2
    }

    /// <summary>
    /// The values are listed in the usual order of a round. OnServerResponse and NetworkPoll switch
    /// on them, and GameEnd ends the NetworkPoll loop.
    /// </summary>
    public enum Phase
    {
        None,
        AwaitStart,
        Arrival,
        Planning,
        PlanningAwaitOpponent,
        Combat,
        CombatAwaitOpponent,
        GameEnd
    }

    /// <summary>
    /// The integer values travel as the "state" field and come back as ship1EndState and
    /// ship2EndState strings that are cast back to this enum, so renumbering them changes what the
    /// other side reads.
    /// </summary>
    public enum ShipState
    {
        Active,
        Destroyed,
        Withdrawn
    }

    /// <summary>
    /// Single bits OR'd into the int flags that AttackDamage receives by ref. Full is zero, meaning
    /// no bit is set.
    /// </summary>
    public enum DamageFlags
    {
        Full = 0,
        Blocked = 1 << 0,
        Obstructed = 1 << 1,
        Defended = 1 << 2,
        RangeReduced = 1 << 3,
        RangeBoosted = 1 << 4
    }

    /// <summary>
    /// Raised three times per phase change, with arguments 0, 1 and 2, so subscribers can act in a
    /// chosen pass. OnHostileBotPhase only reacts to pass 2.
    /// </summary>
    public event Action<int> PhaseChanged;

    /// <summary>
    /// Setting the phase to its current value does nothing, so the event is raised only on a real
    /// change.
    /// </summary>
    public Battle.Phase CurrentPhase
    {
        get
        {
            return this.currentPhase;
        }
        set
        {
            // The early equality check matters because handlers such as OnHostileBotPhase would
            // otherwise plan a second time when Planning is assigned again.
            if (this.currentPhase != value)
            {
                this.currentPhase = value;
                Debug.Log("Changed to Phase: " + this.CurrentPhase);

                if (this.currentPhase == Battle.Phase.Planning)
                {
                }
                else if (this.currentPhase == Battle.Phase.Arrival)
                {
                }
                else if (this.currentPhase == Battle.Phase.Combat)
                {
                    // Starts playback on both ships. NetworkPoll's Combat branch and
                    // StartCombatLocal both wait until both Animating flags are false again before
                    // they report the round's result.
                    this.LocalShip.GetComponent<Battle_ShipAnimator>().Animating = true;
                    this.HostileShip.GetComponent<Battle_ShipAnimator>().Animating = true;
                }
                
                // Each subscriber gets all three passes before the setter returns, in the order 0,
                // 1, 2.
                if (this.PhaseChanged != null)
                {
                    this.PhaseChanged(0);
                    this.PhaseChanged(1);
                    this.PhaseChanged(2);
                }
            }
        }
    }

    /// <summary>
    /// Activated in Start only when MenuUI.BotMode is set.
    /// </summary>
    public ClickBot bot;
    public AudioClip[] BattleMusic;

    /// <summary>
    /// Map index used by AttackDamage for weapon bonuses on maps 1 to 7, and by ProcessRound for
    /// airstrike bonuses on maps 1 to 3. Any other value gives no bonus.
    /// </summary>
    public static int Map;
    public static bool IsChallenge = false;
    public static bool DidWinBattle = false;

    /// <summary>
    /// Distances, in world units, at which each weapon reaches peak effectiveness in AttackDamage:
    /// 750 for lasers, 1500 for cannons and 2250 for missiles.
    /// </summary>
    public static int LaserOptimum = 750;
    public static int CannonOptimum = 1500;
    public static int MissileOptimum = 2250;
    /// <summary>
    /// Width of the window around a weapon's optimum in which AttackDamage raises damage. Past it,
    /// damage falls off.
    /// </summary>
    public static int OptimumApplicationRange = 800;
    /// <summary>
    /// The peak range bonus. At 0.25, a weapon fired exactly at its optimum deals 1.25 times its
    /// base damage.
    /// </summary>
    public static float EffectivenessMultiplier = 0.25f;

    /// <summary>
    /// Bounds for the random distance at which Start places the hostile ship. The int overload of
    /// Random.Range is used, so the result runs from 450 to 1099.
    /// </summary>
    public static int MaxStartingSeparation = 1100;
    public static int MinStartingSeparation = 450;

    /// <summary>
    /// When true, the local ship's attacks get +10% in AttackDamage. When false, the hostile ship's
    /// attacks get it instead. It starts false, and the only assignment in this class sets it to
    /// true, from the PlanningAwaitOpponent poll of networked non-AI games.
    /// </summary>
    public static bool firstStrikeBonus = false;

    public static Battle.BattleType Type;
    public static Battle.AiDifficulty Difficulty;

    public static Ship LocalShipData = new Ship();
    /// <summary>
    /// Must be set before the scene loads, because Awake reads its HullIndex and Weight before any
    /// null check.
    /// </summary>
    public static Ship HostileShipData;
    /// <summary>
    /// Awake reads its profile picture settings. Its Id is sent as pid2 when this client submits
    /// the AI opponent's data.
    /// </summary>
    public static Player HostilePlayerData;
    /// <summary>
    /// Round history keyed by "pid1", "pid2" and "round_0", "round_1" and so on. Each round entry
    /// is a dictionary holding base64 "ship1" and "ship2" data and, once the round has ended,
    /// "ship1EndState" and "ship2EndState" strings. OnDestroy clears it.
    /// </summary>
    public static Dictionary<string, object> RoundsSoFar = new Dictionary<string, object>();
    /// <summary>
    /// Round index sent with every request. OnServerResponse increments it when a round starts from
    /// AwaitStart or Arrival, and again when a round-end reply arrives.
    /// </summary>
    public static int Round = 0;
    /// <summary>
    /// -1 marks a local game against a Bot, with no server traffic. Any other value runs
    /// NetworkPoll.
    /// </summary>
    public static int GameId = 15;
    /// <summary>
    /// When set, Start rebuilds ship data and the phase from RoundsSoFar instead of starting fresh.
    /// </summary>
    public static bool ResumedFlag = false;

    public Battle_Ship LocalShip;
    public Battle_Ship HostileShip;

    /// <summary>
    /// Decremented by frame time in Update with no lower bound.
    /// </summary>
    public float Timer;

    public int CombatSeconds = 12;

    private Battle.Phase currentPhase;
    /// <summary>
    /// The outstanding request, if any. While it is non-null, most NetworkPoll branches send
    /// nothing. OnServerResponse detaches from it and clears it.
    /// </summary>
    private Request roundPoll = null;
    /// <summary>
    /// Exists only in bot games; Start creates it and subscribes OnHostileBotPhase.
    /// </summary>
    private Bot hostileBot = null;

    /// <summary>
    /// Saved by OnServerResponse when round 0 starts, and applied by Awake to the local ship the
    /// next time the scene loads.
    /// </summary>
    public static Vector3 initialLocalPosition;
    public static int initialRotation;

    public GameObject AirstrikePrefab;

    public event Action ReceiveHostilePlayerPicture;
    public event Action ReceiveLocalPlayerPicture;
    public Texture2D HostilePlayerFacebookTexture;
    public Texture2D LocalPlayerFacebookTexture;

    public GameObject[] MinorExplosions;
    public GameObject MajorExplosion;

    /// <summary>
    /// Reset to false in every Awake.
    /// </summary>
    public bool ManualWithdraw;

    /// <summary>
    /// Set in Awake and nulled in OnDestroy. Static helpers such as AttackDamage check it for null
    /// before using it.
    /// </summary>
    public static Battle Instance { get; private set; }

    /// <summary>
    /// Order matters here. The ship data statics must already be filled in, and BattleUI.Instance
    /// must exist by the end, because the ship references are handed to it.
    /// </summary>
    private void Awake()
    {
        // Published first so later code in the scene can reach this battle through Instance.
        Battle.Instance = this;

        // Cleared per battle; only OnServerResponse sets it, on a win.
        Battle.DidWinBattle = false;

        // OnDestroy nulls LocalShipData, so a scene loaded without fresh data falls back to an
        // empty Ship.
        if (Battle.LocalShipData == null)
            Battle.LocalShipData = new Ship();

        this.ManualWithdraw = false;

        // Prefab path from hull index, with an upgraded variant for heavy early hulls. For
        // example, HullIndex 3 with Weight 120 gives "Ships/ship3_up", while HullIndex 12 with
        // Weight 120 stays "Ships/ship12".
        string path = "Ships/ship" + Battle.LocalShipData.HullIndex;
        if (Battle.LocalShipData.Weight >= 100 && Battle.LocalShipData.HullIndex < 10)
            path += "_up";

        GameObject local = (GameObject)Instantiate(Utilities.GetObject(path));

        // The component and the saved start pose are taken from the new instance only when no ship
        // was assigned beforehand.
        if (this.LocalShip == null)
        {
             this.LocalShip = local.GetComponent<Battle_Ship>();
            this.LocalShip.ShipData = Battle.LocalShipData;
            // initialLocalPosition is zero until OnServerResponse records the pose at round 0, so
            // a first load puts the ship at the origin facing yaw 0.
            this.LocalShip.transform.position = Battle.initialLocalPosition;
            this.LocalShip.transform.rotation = Quaternion.Euler(0, Battle.initialRotation, 0);
        }

        // Called before Player.Local is read for the regeneration settings below.
        Utilities.VerifyLocalData();

        // Regeneration stays on only if the ship already had it and the player has not turned it
        // off in UsefulBools. A false value from the ship is never turned back on here.
        this.LocalShip.DefenseRegen = this.LocalShip.DefenseRegen && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.DisableAutoRegen];
        this.LocalShip.HealthRegen = this.LocalShip.HealthRegen && !Player.Local.UsefulBools[(int)Player.UsefulBooleans.DisableAutoRepair];
        
        string hostilePath = "Ships/ship" + Battle.HostileShipData.HullIndex;
        if (Battle.HostileShipData.Weight >= 100 && Battle.HostileShipData.HullIndex < 10)
            hostilePath += "_up";

        GameObject hostile = (GameObject)Instantiate(Utilities.GetObject(hostilePath));

        if (this.HostileShip == null)
        {
            this.HostileShip = hostile.GetComponent<Battle_Ship>();
            // An empty Ship stands in if no hostile data was provided.
            this.HostileShip.ShipData = Battle.HostileShipData == null ? new Ship() : Battle.HostileShipData;
        }

        // Names the instantiated objects so they are easy to tell apart in the scene hierarchy.
        this.HostileShip.name = "Hostile Ship";
        this.LocalShip.name = "Local Ship";

        // A FacebookId of "0" is treated as no linked account, so no profile image fetch is made.
        if (Battle.HostilePlayerData.UseFacebookProfilePicture && Battle.HostilePlayerData.FacebookId != "0")
        {
            Facebook.instance.fetchProfileImageForUserId(Battle.HostilePlayerData.FacebookId, new Action<Texture2D>(this.OnFetchHostileProfileImageResult));
        }

        if (Player.Local.UseFacebookProfilePicture && Player.Local.FacebookId != "0")
        {
            Facebook.instance.fetchProfileImageForUserId(Player.Local.FacebookId, new Action<Texture2D>(this.OnFetchLocalProfileImageResult));
        }

        // BattleUI's in-progress panel needs both ships. Start later hands the same panel to each
        // animator.
        BattleUI.Instance.battleInProgress.localShip = LocalShip;
        BattleUI.Instance.battleInProgress.hostileShip = HostileShip;
    }

    /// <summary>
    /// Runs only in bot games. It plans the bot's round on the third pass of the phase change into
    /// Planning, so earlier subscribers have already reacted.
    /// </summary>
    private void OnHostileBotPhase(int pass)
    {
        if (pass != 2 || this.CurrentPhase != Battle.Phase.Planning)
            return;

        // The bot gets the hostile ship as itself and the local ship as its opponent, then its
        // choices are copied onto HostileShip.
        this.hostileBot.SetForNewRound(HostileShip, LocalShip);
        HostileShip.MovementTarget = this.hostileBot.MovementTarget;
        HostileShip.NextAttack = this.hostileBot.WeaponUse;
        // If the local ship is disrupting the weapon the bot picked, a random weapon from values 0
        // to 2 is drawn again until it differs. The int overload excludes the upper bound 3.
        while (LocalShip.PerformsDisrupt && HostileShip.NextAttack == LocalShip.NextDisrupt)
            HostileShip.NextAttack = (Battle_Ship.Weapon)UnityEngine.Random.Range(0, 3);
        HostileShip.NextDefence = this.hostileBot.DefenseUse;
        // StartCombatLocal waits on this flag before resolving the round.
        HostileShip.RoundReady = true;
    }

    /// <summary>
    /// Stores the fetched image, then notifies any UI waiting for it. The event is checked for null
    /// because there may be no listener.
    /// </summary>
    private void OnFetchHostileProfileImageResult(Texture2D texture)
    {
		this.HostilePlayerFacebookTexture = texture;

        if (ReceiveHostilePlayerPicture != null)
			this.ReceiveHostilePlayerPicture();
    }

    /// <summary>
    /// Same as the hostile callback, but for the local player's picture.
    /// </summary>
    private void OnFetchLocalProfileImageResult(Texture2D texture)
    {
		this.LocalPlayerFacebookTexture = texture;

        if (ReceiveLocalPlayerPicture != null)
			this.ReceiveLocalPlayerPicture();
    }

    private void Start()
    {
        // Keeps the device awake during the battle; OnDestroy restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Bot games, local or StarLeagueAi, need the AI opponent; the subscription makes it plan
        // on each Planning change.
        if (Battle.GameId == -1 || Battle.Type == Battle.BattleType.StarLeagueAi)
        {
            this.hostileBot = gameObject.AddComponent<Bot>();
            this.hostileBot.BotSkill = (Bot.Skill)Battle.Difficulty;
            this.PhaseChanged += OnHostileBotPhase;
        }

        // Each animator gets its own ship as me and the other as them, plus fixed local and
        // hostile references, so either can play attacks in both directions.
        Battle_ShipAnimator animator = LocalShip.GetComponent<Battle_ShipAnimator>();
        Battle_ShipAnimator hostileAnimator = HostileShip.GetComponent<Battle_ShipAnimator>();

        hostileAnimator.inProgress = BattleUI.Instance.battleInProgress;
        animator.inProgress = BattleUI.Instance.battleInProgress;

        hostileAnimator.me = HostileShip;
        animator.me = LocalShip;
        hostileAnimator.them = LocalShip;
        animator.them = HostileShip;

        animator.localShip = LocalShip;
        animator.hostileShip = HostileShip;
        hostileAnimator.localShip = LocalShip;
        hostileAnimator.hostileShip = HostileShip;

        // The ClickBot object is switched on only in bot mode.
        if (MenuUI.BotMode)
            this.bot.gameObject.SetActive(true);

        // Resume path: show the arena, start a random track if music is enabled and nothing is
        // playing, hide the arrival panels, then rebuild ship data and the phase from the stored
        // rounds.
        if (Battle.ResumedFlag)
        {
            Battle_Arena.Instance.gameObject.SetActive(true);

            Debug.Log("Resumed Game...");

            if (Player.Local.Music && !GetComponent<AudioSource>().isPlaying)
            {
                GetComponent<AudioSource>().clip = BattleMusic[UnityEngine.Random.Range(0, BattleMusic.Length)];
                GetComponent<AudioSource>().Play();
            }

			BattleUI.Instance.Arrival.gameObject.SetActive(false);
			BattleUI.Instance.Arrival2.gameObject.SetActive(false);

            // AwaitStart is the fallback. It stays in effect if the last stored round already has
            // both ships and both end states, so the next poll resyncs.
            this.CurrentPhase = Battle.Phase.AwaitStart;

            Dictionary<string, object> roundState;

            object ship1 = null;
            object ship2 = null;

            // Counts consecutive round entries. After the loop it equals the number of rounds
            // stored.
            int i = 0;

            // RoundsSoFar must hold pid1 and pid2 here, or the dictionary indexer throws.
            int player1 = Convert.ToInt32(Battle.RoundsSoFar["pid1"]);
            int player2 = Convert.ToInt32(Battle.RoundsSoFar["pid2"]);

            int? player1state = null;
            int? player2state = null;

            // Walks round_0, round_1 and onward, stopping at the first missing index. Each round
            // overwrites the ships, so they end up in the state of the last stored round, and
            // ship1, ship2 and both end states also describe that round.
            while (Battle.RoundsSoFar.ContainsKey("round_" + i))
            {
                roundState = Battle.RoundsSoFar["round_" + i] as Dictionary<string, object>;

                ship1 = null;
                ship2 = null;

                // The local ship takes whichever slot belongs to the local player id, and the
                // hostile ship below takes the other. Both TryGetValue calls run for every round,
                // so a missing key leaves that variable null, and the phase choice below reads
                // those nulls.
                if (player1 == Player.Local.Id && roundState.TryGetValue("ship1", out ship1) && ship1 != null)
                    Battle_Ship.Deserialize(Convert.FromBase64String((string)ship1), LocalShip);
                else if (player2 == Player.Local.Id && roundState.TryGetValue("ship2", out ship2) && ship2 != null)
                    Battle_Ship.Deserialize(Convert.FromBase64String((string)ship2), LocalShip);

                if (player1 != Player.Local.Id && roundState.TryGetValue("ship1", out ship1) && ship1 != null)
                    Battle_Ship.Deserialize(Convert.FromBase64String((string)ship1), HostileShip);
                else if (player2 != Player.Local.Id && roundState.TryGetValue("ship2", out ship2) && ship2 != null)
                    Battle_Ship.Deserialize(Convert.FromBase64String((string)ship2), HostileShip);

                // End states are reset to null when absent, so they only reflect the last round.
                if (roundState.ContainsKey("ship1EndState"))
                    player1state = int.Parse((string)roundState["ship1EndState"]);
                else
                    player1state = null;

                if (roundState.ContainsKey("ship2EndState"))
                    player2state = int.Parse((string)roundState["ship2EndState"]);
                else
                    player2state = null;

                i++;
            }

            // The phase is chosen from what the last round is still missing, from this player's
            // slot. For example, as player 1 with ship1 stored but no ship2, the phase is
            // PlanningAwaitOpponent. With both ships but no ship1EndState, it is Combat.
            if (Battle.Round != 0)
            {
                if (player1 == Player.Local.Id)
                {
                    if (ship1 == null)
                        this.CurrentPhase = Battle.Phase.Planning;
                    else if (ship2 == null)
                        this.CurrentPhase = Battle.Phase.PlanningAwaitOpponent;
                    else if (player1state == null)
                        this.CurrentPhase = Battle.Phase.Combat;
                    else if (player2state == null)
                        this.CurrentPhase = Battle.Phase.CombatAwaitOpponent;
                }
                else
                {
                    if (ship2 == null)
                        this.CurrentPhase = Battle.Phase.Planning;
                    else if (ship1 == null)
                        this.CurrentPhase = Battle.Phase.PlanningAwaitOpponent;
                    else if (player2state == null)
                        this.CurrentPhase = Battle.Phase.Combat;
                    else if (player1state == null)
                        this.CurrentPhase = Battle.Phase.CombatAwaitOpponent;
                }

                // Points Round at the last stored round. With round_0 to round_3 present, i is 4
                // and Round becomes 3.
                if (i > 0)
                    Battle.Round = i - 1;
            }
            else
                this.CurrentPhase = Battle.Phase.None;
        }
        else
            this.CurrentPhase = Battle.Phase.None;

        // Networked games poll the server. The coroutine is started by name, so it can also be
        // stopped by name.
        if (Battle.GameId != -1)
        {
            StartCoroutine("NetworkPoll");

            // Puts the AI opponent on the negative z axis, since Sin(PI) is about 0 and Cos(PI) is
            // -1. It sits 450 to 1099 units from the origin, 70 to 79 units up, with a random yaw
            // from 0 to 359.
            if (Battle.Type == Battle.BattleType.StarLeagueAi)
            {
                float offset = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
                this.HostileShip.transform.position = new Vector3(Mathf.Sin(Mathf.PI) * offset, UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * offset);
                this.HostileShip.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
            }
        }
        else
        {
            // The local game starts at Round 1 with pid2 set to 0. Add throws if the keys already
            // exist, so this relies on OnDestroy having cleared RoundsSoFar.
            if (Battle.GameId == -1)
            {
                Battle.RoundsSoFar.Add("pid1", Player.Local.Id);
                Battle.RoundsSoFar.Add("pid2", 0);
                Battle.Round = 1;
            }

            float offset = UnityEngine.Random.Range(Battle.MinStartingSeparation, Battle.MaxStartingSeparation);
            this.HostileShip.transform.position = new Vector3(Mathf.Sin(Mathf.PI) * offset, UnityEngine.Random.Range(70, 80), Mathf.Cos(Mathf.PI) * offset);
            this.HostileShip.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);

            // Round 0 stores both ships' starting data as strings, the same shape the server's
            // replies have.
            Dictionary<string, object> round0state = new Dictionary<string, object>();

            round0state.Add("pid1", Player.Local.Id.ToString());
            round0state.Add("pid2", "0");
            round0state.Add("ship1", Convert.ToBase64String(LocalShip.Serialize()));
            round0state.Add("ship2", Convert.ToBase64String(HostileShip.Serialize()));

            Battle.RoundsSoFar.Add("round_0", round0state);

            // Entering Planning makes the bot plan its first move through the PhaseChanged passes.
            this.CurrentPhase = Battle.Phase.Planning;
        }
    }

    /// <summary>
    /// Ticks every two seconds until GameEnd. Most branches send only when roundPoll is null, so at
    /// most one tracked request is pending, and OnServerResponse clears roundPoll to allow the next
    /// one. The Combat branch is gated by the animations instead.
    /// </summary>
    private IEnumerator NetworkPoll()
    {
        while (this.CurrentPhase != Battle.Phase.GameEnd)
        {
            // Fresh or round-0 state: submits the local ship. A reply with both ships moves None
            // to AwaitStart in OnServerResponse.
            if (this.CurrentPhase == Battle.Phase.None && this.roundPoll == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "6");
                data.Add("gid", Battle.GameId);
                data.Add("round", Battle.Round);
                data.Add("data", Convert.ToBase64String(Battle.Instance.LocalShip.Serialize()));

                this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                this.roundPoll.OnComplete += OnServerResponse;

                // In StarLeagueAi games this client also submits the AI ship, tagged with the
                // opponent's pid2. That reply is not tracked.
                if (Battle.Type == Battle.BattleType.StarLeagueAi)
                {
                    data = new Dictionary<string, object>();
                    data.Add("f", "6");
                    data.Add("pid2", Battle.HostilePlayerData.Id);
                    data.Add("gid", Battle.GameId);
                    data.Add("round", Battle.Round);
                    data.Add("data", Convert.ToBase64String(Battle.Instance.HostileShip.Serialize()));

                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }
            }
            else if (this.CurrentPhase == Battle.Phase.AwaitStart && this.roundPoll == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "0");
                data.Add("gid", Battle.GameId);
                data.Add("round", Battle.Round);

                this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                this.roundPoll.OnComplete += OnServerResponse;
            }
            else if (this.CurrentPhase == Battle.Phase.Planning && Battle.Instance.LocalShip.RoundReady && this.roundPoll == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "6");
                data.Add("gid", Battle.GameId);
                data.Add("round", Battle.Round);
                data.Add("data", Convert.ToBase64String(Battle.Instance.LocalShip.Serialize()));

                this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                this.roundPoll.OnComplete += OnServerResponse;
                this.CurrentPhase = Battle.Phase.PlanningAwaitOpponent;

                // An airstrike spends from the player's own stock first, then from the ship's.
                // Each count is floored at zero and synced after the change.
                if (LocalShip.PerformsAirstrike)
                {
                    if (Player.Local.Airstrikes > 0)
                    {
                        Player.Local.Airstrikes--;
                        if (Player.Local.Airstrikes < 0)
                        {
                            Player.Local.Airstrikes = 0;
                        }
                        Utilities.SyncParameter(Player.Local, "Airstrikes", Player.Local.Airstrikes);
                    }
                    else if (Battle.Instance.LocalShip.ShipData.Airstrikes > 0)
                    {
                        // They are from ships
                        Battle.Instance.LocalShip.ShipData.Airstrikes--;
                        if (Battle.Instance.LocalShip.ShipData.Airstrikes < 0)
                        {
                            Battle.Instance.LocalShip.ShipData.Airstrikes = 0;
                        }
                        Utilities.SyncParameter(Battle.Instance.LocalShip.ShipData, "Airstrikes", Battle.Instance.LocalShip.ShipData.Airstrikes);
                    }
                }

                // Disruptors and micro-jumps come from the ship's stock only, floored at zero and
                // synced.
                if (LocalShip.PerformsDisrupt)
                {
                    Ship s = Battle.Instance.LocalShip.ShipData;
                    s.Disruptors--;
                    if (s.Disruptors < 0)
                    {
                        s.Disruptors = 0;
                    }
                    Utilities.SyncParameter(s, "Disruptors", s.Disruptors);
                }
                if (LocalShip.PerformsMicroJump)
                {
                    Ship s = Battle.Instance.LocalShip.ShipData;
                    s.MJumps--;
                    if (s.MJumps < 0)
                    {
                        s.MJumps = 0;
                    }
                    Utilities.SyncParameter(s, "MJumps", s.MJumps);
                }
            }
            else if (this.CurrentPhase == Battle.Phase.PlanningAwaitOpponent && this.roundPoll == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "0");
                data.Add("gid", Battle.GameId);
                data.Add("round", Battle.Round);

                this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);

                // In networked games other than StarLeagueAi with a positive GameId, reaching this
                // wait turns on the local +10% first strike bonus used by AttackDamage.
                if (Battle.Type != Battle.BattleType.StarLeagueAi && Battle.GameId > 0)
                    Battle.firstStrikeBonus = true;

                this.roundPoll.OnComplete += OnServerResponse;

                // In StarLeagueAi games the AI plan is also submitted from this client, for pid2.
                if (Battle.Type == Battle.BattleType.StarLeagueAi)
                {
                    data = new Dictionary<string, object>();
                    data.Add("f", "6");
                    data.Add("gid", Battle.GameId);
                    data.Add("round", Battle.Round);
                    data.Add("data", Convert.ToBase64String(Battle.Instance.HostileShip.Serialize()));
                    data.Add("pid2", Battle.HostilePlayerData.Id);

                    Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }
            }
            else if (this.CurrentPhase == Battle.Phase.Combat)
            {
                if (!LocalShip.GetComponent<Battle_ShipAnimator>().Animating &&
                    !HostileShip.GetComponent<Battle_ShipAnimator>().Animating)
                {
                    BattleUI.Instance.battleInProgress.gameObject.SetActive(false);

                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("f", "2");
                    data.Add("gid", Battle.GameId);
                    data.Add("round", Battle.Round);
                    data.Add("data", Convert.ToBase64String(Battle.Instance.LocalShip.Serialize()));
                    data.Add("state", LocalShip.HullIntegrity <= 0 ? (int)ShipState.Destroyed : LocalShip.Withdrawing ? (int)ShipState.Withdrawn : (int)ShipState.Active);

                    this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                    this.roundPoll.OnComplete += OnServerResponse;
                    this.CurrentPhase = Battle.Phase.CombatAwaitOpponent;
                }
            }
            else if (this.CurrentPhase == Battle.Phase.CombatAwaitOpponent && this.roundPoll == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("f", "1");
                data.Add("gid", Battle.GameId);
                data.Add("round", Battle.Round);

                this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                this.roundPoll.OnComplete += OnServerResponse;

                // In StarLeagueAi games the AI's end state is submitted too, using the same
                // Destroyed, Withdrawn, Active precedence as the local report.
                if (Battle.Type == Battle.BattleType.StarLeagueAi)
                {
                    data = new Dictionary<string, object>();
                    data.Add("f", "2");
                    data.Add("gid", Battle.GameId);
                    data.Add("round", Battle.Round);
                    data.Add("data", Convert.ToBase64String(Battle.Instance.HostileShip.Serialize()));
                    data.Add("state", this.HostileShip.HullIntegrity <= 0 ? (int)ShipState.Destroyed : HostileShip.Withdrawing ? (int)ShipState.Withdrawn : (int)ShipState.Active);
                    data.Add("pid2", Battle.HostilePlayerData.Id);

                    this.roundPoll = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
                }
            }

            // All branches share this two-second wait between polls.
            yield return new WaitForSeconds(2.0f);
        }
    }

    /// <summary>
    /// Local-game round driver. It moves to PlanningAwaitOpponent, waits for the bot's RoundReady,
    /// feeds OnServerResponse a reply with both ships so the phase becomes Combat, waits for both
    /// animations to end, then feeds it a round-end reply.
    /// </summary>
    public IEnumerator StartCombatLocal()
    {
        this.CurrentPhase = Battle.Phase.PlanningAwaitOpponent;
        yield return new WaitForSeconds(2.0f);
        while (!Battle.Instance.HostileShip.RoundReady)
            yield return new WaitForSeconds(0.2f);
        
        // OnServerResponse reads Request.current.Response, so a dummy request is put there for
        // each call and cleared afterwards.
        Request.current = new Request(new Dictionary<string, object>(), 0);
        Request.current.Response = new Dictionary<string, object>();
        Request.current.Response.Add("pid1", Player.Local.Id.ToString());
        Request.current.Response.Add("ship1", Convert.ToBase64String(LocalShip.Serialize()));
        Request.current.Response.Add("ship2", Convert.ToBase64String(HostileShip.Serialize()));

        this.OnServerResponse();
        Request.current = null;

        // Hull values are read only after playback, when both Animating flags are false.
        while (LocalShip.GetComponent<Battle_ShipAnimator>().Animating ||
               HostileShip.GetComponent<Battle_ShipAnimator>().Animating)
            yield return new WaitForSeconds(0.5f);

        // Only Active or Destroyed can come out of a local round, based on whether hull integrity
        // stays above zero.
        ShipState localState = LocalShip.HullIntegrity > 0 ? ShipState.Active : ShipState.Destroyed;
        ShipState hostileState = HostileShip.HullIntegrity > 0 ? ShipState.Active : ShipState.Destroyed;

        Request.current = new Request(new Dictionary<string, object>(), 0);
        Request.current.Response = new Dictionary<string, object>();

        // When the battle is over, the player's current ranks and points are echoed back under the
        // keys that the Legacy game-end branch of OnServerResponse parses.
        if (localState != ShipState.Active || hostileState != ShipState.Active)
        {
            Request.current.Response = new Dictionary<string, object>();
            Request.current.Response.Add("atr", Player.Local.AllTimeRank.ToString());
            Request.current.Response.Add("lwr", Player.Local.WeeklyRank.ToString());
            Request.current.Response.Add("ldr", Player.Local.DailyRank.ToString());
            Request.current.Response.Add("rating", Player.Local.Rating.ToString());
            Request.current.Response.Add("ratingrank", Player.Local.Rank.ToString());
            Request.current.Response.Add("atp", Player.Local.AllTimePoints.ToString());
            Request.current.Response.Add("lwp", Player.Local.WeeklyPoints.ToString());
            Request.current.Response.Add("ldp", Player.Local.DailyPoints.ToString());
        }

        BattleUI.Instance.battleInProgress.gameObject.SetActive(false);

        // pid1 is the local player, so OnServerResponse maps ship1EndState to the local ship.
        Request.current.Response.Add("pid1", Player.Local.Id.ToString());
        Request.current.Response.Add("pid2", "0");
        Request.current.Response.Add("ship1EndState", ((int)localState).ToString());
        Request.current.Response.Add("ship2EndState", ((int)hostileState).ToString());

        this.OnServerResponse();
        Request.current = null;
    }

    /// <summary>
    /// Handles every reply, from the server or from StartCombatLocal. One reply can both sync ships
    /// and end a round, since the two checks below are independent.
    /// </summary>
    private void OnServerResponse()
    {
        Dictionary<string, object> data = Request.current.Response;

        // A null response does nothing; roundPoll is not cleared in that case, and NetworkPoll
        // keeps waiting on it.
        if (data == null)
            return;

        object ship1 = null;
        object ship2 = null;

        // Full sync needs both ship entries to be non-null. The reply is stored as this round's
        // history entry, replacing any earlier one.
        if (data.TryGetValue("ship1", out ship1) && data.TryGetValue("ship2", out ship2) && ship1 != null && ship2 != null)
        {
            Debug.Log("Full sync for round: " + Battle.Round);

            if (!Battle.RoundsSoFar.ContainsKey("round_" + Battle.Round))
                Battle.RoundsSoFar.Add("round_" + Battle.Round, data);
            else
                Battle.RoundsSoFar["round_" + Battle.Round] = data;

            // pid1 says which slot is the local player's. Convert.ToInt32 accepts both the numeric
            // and string forms used in replies.
            int player1 = Convert.ToInt32(data["pid1"]);

            if (player1 == Player.Local.Id)
            {
                Battle_Ship.Deserialize(Convert.FromBase64String((string)ship1), LocalShip);
                Battle_Ship.Deserialize(Convert.FromBase64String((string)ship2), HostileShip);
            }
            else
            {
                Battle_Ship.Deserialize(Convert.FromBase64String((string)ship2), LocalShip);
                Battle_Ship.Deserialize(Convert.FromBase64String((string)ship1), HostileShip);
            }

            // Only one transition happens per reply. None goes to AwaitStart, Planning and
            // PlanningAwaitOpponent go to Combat, and Arrival and AwaitStart start a new round.
            // Combat phases are left alone.
            if (this.CurrentPhase == Battle.Phase.None)
                this.CurrentPhase = Battle.Phase.AwaitStart;
            else if (this.CurrentPhase == Battle.Phase.Planning)
                this.CurrentPhase = Battle.Phase.Combat;
            else if (this.CurrentPhase == Battle.Phase.PlanningAwaitOpponent)
                this.CurrentPhase = Battle.Phase.Combat;
            else if (this.CurrentPhase == Battle.Phase.Arrival)
            {
                // The local ship's pose at the start of round 0 is saved for Awake to reuse the
                // next time the scene loads.
                if (Battle.Round == 0)
                {
                    Battle.initialLocalPosition = LocalShip.transform.position;
                    Battle.initialRotation = (int)LocalShip.transform.rotation.eulerAngles.y;
                }

                Battle.Round++;
                this.CurrentPhase = Battle.Phase.Planning;
            }
            else if (this.CurrentPhase == Battle.Phase.AwaitStart)
            {
                if (Battle.Round == 0)
                {
                    Battle.initialLocalPosition = LocalShip.transform.position;
                    Battle.initialRotation = (int)LocalShip.transform.rotation.eulerAngles.y;
                }

                Battle.Round++;
                this.CurrentPhase = Battle.Phase.Planning;
            }
        }
        
        // A round-end reply needs both end states and both pids. Round is incremented here, so
        // after a full round Round has gone up once for the start and once for the end.
        if (data.ContainsKey("ship1EndState") && data.ContainsKey("ship2EndState") &&
            data.ContainsKey("pid1") && data.ContainsKey("pid2"))
        {
            Debug.Log("End of round for: " + Battle.Round);

            Battle.Round++;

            ShipState hostileState;
            ShipState localState;

            // These int.Parse calls need string values, which StartCombatLocal and the stored
            // round entries provide.
            if (int.Parse((string)data["pid1"]) == Player.Local.Id)
            {
                hostileState = (ShipState)(int.Parse((string)data["ship2EndState"]));
                localState = (ShipState)(int.Parse((string)data["ship1EndState"]));
            }
            else
            {
                hostileState = (ShipState)(int.Parse((string)data["ship1EndState"]));
                localState = (ShipState)(int.Parse((string)data["ship2EndState"]));
            }

            // Equal states mean the battle continues only when both are Active. Otherwise both
            // withdrawing gives a draw with both jump effects, and both destroyed gives a draw
            // with both destruction animations.
            if (hostileState == localState)
            {
                if (hostileState == ShipState.Active)
                {
                    this.CurrentPhase = Battle.Phase.Planning;
                }
                else
                {
                    BattleUI.Instance.Camera3d.Active = false;

                    if (hostileState == Battle.ShipState.Withdrawn)
                    {
                        BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.DrawBothWithdrew;
                        BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.DrawBothWithdrew;
                        this.CurrentPhase = Battle.Phase.GameEnd;

                        this.LocalShip.hyperspaceJump.gameObject.SetActive(true);
                        this.HostileShip.hyperspaceJump.gameObject.SetActive(true);
                    }
                    else
                    {
                        BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.DrawBothDestroyed;
                        BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.DrawBothDestroyed;
                        Battle.Instance.HostileShip.BeginDestroyShipAnimation();
                        Battle.Instance.LocalShip.BeginDestroyShipAnimation();
                        this.CurrentPhase = Battle.Phase.GameEnd;
                    }
                }
            }
            else
            {
                // Unequal states are checked in this order: hostile withdrew, hostile destroyed,
                // local destroyed, otherwise local withdrew. For example, if the local ship was
                // destroyed while the hostile ship withdrew, the result is still a victory by
                // withdrawal.
                if (hostileState == ShipState.Withdrawn)
                {
                    BattleUI.Instance.Camera3d.Active = false;

                    BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.VictoryByWithdrawal;
                    BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.VictoryByWithdrawal;

                    this.HostileShip.hyperspaceJump.gameObject.SetActive(true);
                    DidWinBattle = true;

                    if (!Player.Local.HasDisabledAds)
                    {
                    }
                }
                else if (hostileState == ShipState.Destroyed)
                {
                    BattleUI.Instance.Camera3d.Active = false;

                    BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.VictoryByDestruction;
                    BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.VictoryByDestruction;

                    Battle.Instance.HostileShip.BeginDestroyShipAnimation();
                    DidWinBattle = true;
                    
                    if (!Player.Local.HasDisabledAds)
                    {
                    }
                }
                else if (localState == ShipState.Destroyed)
                {
                    BattleUI.Instance.Camera3d.Active = false;

                    BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.DefeatByDestruction;
                    BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.DefeatByDestruction;

                    Battle.Instance.LocalShip.BeginDestroyShipAnimation();
                }
                else
                {
                    BattleUI.Instance.Camera3d.Active = false;

                    BattleUI.Instance.GameEnd.GameOutcome = BattleUI_GameEnd.Outcome.DefeatByWithdrawal;
                    BattleUI.Instance.GameEnd2.GameOutcome = BattleUI_GameEnd2.Outcome.DefeatByWithdrawal;
                    this.LocalShip.hyperspaceJump.gameObject.SetActive(true);
                }

                this.CurrentPhase = Battle.Phase.GameEnd;
            }

            // Reads the final stats from the reply. playerNumber picks the jl_ key suffix that
            // matches the local player's slot. A missing key throws here.
            if (this.CurrentPhase == Battle.Phase.GameEnd)
            {
                string playerNumber = "1";
                if (int.Parse((string)data["pid1"]) != Player.Local.Id)
                {
                    playerNumber = "2";
                }

                if (Type == BattleType.StarLeague || Type == BattleType.StarLeagueAi)
                {
                    BattleUI.Instance.GameEnd2.newRank = int.Parse((string)data["jl_ur" + playerNumber]);
                    BattleUI.Instance.GameEnd2.newRating = float.Parse((string)data["jl_rating" + playerNumber]);
                    BattleUI.Instance.GameEnd2.salvageReward = float.Parse((string)data["jl_reward" + playerNumber]);
                }
                else
                {
                    BattleUI.Instance.GameEnd.newAllTimeRank = int.Parse((string)data["atr"]);
                    BattleUI.Instance.GameEnd.newWeeklyRank = int.Parse((string)data["lwr"]);
                    BattleUI.Instance.GameEnd.newDailyRank = int.Parse((string)data["ldr"]);
                    BattleUI.Instance.GameEnd.newRating = float.Parse((string)data["rating"]);
                    BattleUI.Instance.GameEnd.newRatingRank = int.Parse((string)data["ratingrank"]);
                    Player.Local.AllTimePoints = int.Parse((string)data["atp"]);
                    Player.Local.WeeklyPoints = int.Parse((string)data["lwp"]);
                    Player.Local.DailyPoints = int.Parse((string)data["ldp"]);
                }
            }
        }

        // Detaching and clearing lets NetworkPoll send its next tracked request. In local games
        // roundPoll is null and this is skipped.
        if (this.roundPoll != null)
        {
            this.roundPoll.OnComplete -= OnServerResponse;
            this.roundPoll = null;
        }
    }

    /// <summary>
    /// Resets the statics a later battle depends on. Clearing RoundsSoFar lets a new local game Add
    /// its pid and round keys.
    /// </summary>
    private void OnDestroy()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        Battle.IsChallenge = false;
        Battle.Instance = null;
        Battle.LocalShipData = null;
        Battle.RoundsSoFar.Clear();

        if (this.roundPoll != null)
            this.roundPoll.OnComplete -= OnServerResponse;
    }

    /// <summary>
    /// Once either game-end panel is visible, the music fades by one volume unit per second, so
    /// full volume goes silent in about one second.
    /// </summary>
    private void Update()
    {
        this.Timer -= Time.deltaTime;
        if (GetComponent<AudioSource>().volume > 0 && BattleUI.Instance != null)
        {
            if (BattleUI.Instance.GameEnd.gameObject.activeInHierarchy ||
                BattleUI.Instance.GameEnd2.gameObject.activeInHierarchy)
            {
                GetComponent<AudioSource>().volume -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Weapon damage before defences are applied: base stat times 0.8 times the map and obstruction
    /// modifier, plus the first strike bonus, then scaled by range. The shot is measured from the
    /// attacker's planned MovementTarget if it has one, otherwise from its current position.
    /// </summary>
    public static float AttackDamage(Battle_Ship.Weapon weapon, Battle_Ship attacker, Battle_Ship defender, ref int flags)
    {
        float laserModifier = 1.0f;
        float cannonModifier = 1.0f;
        float missileModifier = 1.0f;

        // Map bonuses: maps 1 to 3 give +10% to one weapon, maps 4 to 6 give +15% to two weapons,
        // and map 7 gives +15% to all three.
        if (Battle.Map == 1)
            laserModifier += 0.1f;
        else if (Battle.Map == 2)
            cannonModifier += 0.1f;
        else if (Battle.Map == 3)
            missileModifier += 0.1f;
        else if (Battle.Map == 4)
        {
            laserModifier += 0.15f;
            cannonModifier += 0.15f;
        }
        else if (Battle.Map == 5)
        {
            laserModifier += 0.15f;
            missileModifier += 0.15f;
        }
        else if (Battle.Map == 6)
        {
            missileModifier += 0.15f;
            cannonModifier += 0.15f;
        }
        else if (Battle.Map == 7)
        {
            laserModifier += 0.15f;
            cannonModifier += 0.15f;
            missileModifier += 0.15f;
        }

        Vector3 point = attacker.MovementTarget.HasValue ? attacker.MovementTarget.Value : attacker.transform.position;
        Vector3 direction = (defender.transform.position - point).normalized;

        Ray ray = new Ray(point, direction);
        RaycastHit hit;

        // Each weapon is blocked by one obstacle layer: asteroids block cannons, nebulae block
        // lasers and gas clouds block missiles.
        LayerMask layer = 0;

        if (weapon == Battle_Ship.Weapon.Cannon)
            layer = layer |= 1 << LayerMask.NameToLayer("ObstacleAsteroid");

        if (weapon == Battle_Ship.Weapon.Laser)
            layer = layer |= 1 << LayerMask.NameToLayer("ObstacleNebula");

        if (weapon == Battle_Ship.Weapon.Missile)
            layer = layer |= 1 << LayerMask.NameToLayer("ObstacleGasCloud");

        // An obstacle of the weapon's layer between the firing point and the defender costs 0.5 of
        // the modifier. For example, a laser on map 1 drops from 1.1 to 0.6.
        if (Physics.Raycast(ray, out hit, (defender.transform.position - point).magnitude, layer))
        {
            laserModifier -= 0.5f;
            cannonModifier -= 0.5f;
            missileModifier -= 0.5f;
            flags |= (int)Battle.DamageFlags.Obstructed;
        }
        else
        {
            // Without a blocking hit, firing from inside a matching obstacle also costs 0.5, once
            // for each overlapping obstacle that contains the point.
            if (Battle_Arena.Instance != null)
            {
                foreach (GameObject obstacle in Battle_Arena.Instance.obstacles)
                {
                    if (Utilities.IsInsideSimple(obstacle.GetComponent<Collider>(), point))
                    {
                        if (obstacle.layer == LayerMask.NameToLayer("ObstacleAsteroid") && weapon == Battle_Ship.Weapon.Cannon)
                        {
                            cannonModifier -= 0.5f;
                            flags |= (int)Battle.DamageFlags.Obstructed;
                        }
                        if (obstacle.layer == LayerMask.NameToLayer("ObstacleNebula") && weapon == Battle_Ship.Weapon.Laser)
                        {
                            laserModifier -= 0.5f;
                            flags |= (int)Battle.DamageFlags.Obstructed;
                        }
                        if (obstacle.layer == LayerMask.NameToLayer("ObstacleGasCloud") && weapon == Battle_Ship.Weapon.Missile)
                        {
                            missileModifier -= 0.5f;
                            flags |= (int)Battle.DamageFlags.Obstructed;
                        }
                    }
                }
            }
        }

        // Example: Laser 100 on map 1, unobstructed, gives 100 × 0.8 × 1.1 = 88.
        float result = 0;
        if (weapon == Battle_Ship.Weapon.Laser)
            result = attacker.ShipData.Laser * 0.8f * laserModifier;
        else if (weapon == Battle_Ship.Weapon.Cannon)
            result = attacker.ShipData.Cannon * 0.8f * cannonModifier;
        else
            result = attacker.ShipData.Missile * 0.8f * missileModifier;

        // Continuing the example: a ship holding the first strike bonus turns 88 into 96.8.
        if (Battle.Instance != null)
        {
           if (attacker == Battle.Instance.LocalShip && Battle.firstStrikeBonus)
               result += result * 0.10f;
           else if (attacker == Battle.Instance.HostileShip && !Battle.firstStrikeBonus)
               result += result * 0.10f;
        }

        int refRange = weapon == Battle_Ship.Weapon.Laser ? Battle.LaserOptimum : (weapon == Battle_Ship.Weapon.Cannon ? Battle.CannonOptimum : Battle.MissileOptimum);

        float effectiveness = 1.0f;
        float distance = (point - defender.transform.position).magnitude;

        // Lasers closer than their optimum get the full ×1.25 and skip the deviation rule. At
        // distance 400, 96.8 becomes 121.
        if (distance < Battle.LaserOptimum && weapon == Battle_Ship.Weapon.Laser)
        {
            result *= 1.0f + Battle.EffectivenessMultiplier;
            flags |= (int)Battle.DamageFlags.RangeBoosted;
        }
        else
        {
            // Inside the window, the bonus shrinks linearly with deviation. A cannon at 1100 has
            // deviation 400, so effectiveness is 1 + 0.25 × 0.5 = 1.125.
            float deviation = Mathf.Abs(refRange - distance);
            if (deviation <= Battle.OptimumApplicationRange)
            {
                effectiveness = 1.0f + Battle.EffectivenessMultiplier * (1.0f - deviation / Battle.OptimumApplicationRange);
                flags |= (int)Battle.DamageFlags.RangeBoosted;
            }
            else
            {
                // Past the window, damage is divided by deviation over 800, capped at 1.6, so it
                // never falls below 0.625. A missile at 100 has deviation 2150, which gives 2.69,
                // capped to 1.6, so effectiveness is 0.625.
                float multiplier = deviation / Battle.OptimumApplicationRange;
                if (multiplier > 1.6f)
                    multiplier = 1.6f;

                effectiveness = 1.0f / multiplier;
                flags |= (int)Battle.DamageFlags.RangeReduced;
            }
            result *= effectiveness;
        }

        return result;
    }

    /// <summary>
    /// Applies one attacker's planned weapon and optional airstrike to the defender. The matching
    /// defence on the side facing the attacker absorbs damage first, the rest reduces
    /// HullIntegrity, and the results go to the defender's animator. A withdrawing attacker does
    /// nothing.
    /// </summary>
    public static void ProcessRound(Battle_Ship attacker, Battle_Ship defender)
    {
        if (attacker.Withdrawing)
            return;

        float laserModifier = 1.0f;
        float cannonModifier = 1.0f;
        float missileModifier = 1.0f;

        // These map bonuses apply to airstrikes only, +15% on maps 1 to 3. Weapon bonuses come
        // from AttackDamage.
        if (Battle.Map == 1)
            laserModifier += 0.15f;
        else if (Battle.Map == 2)
            cannonModifier += 0.15f;
        else if (Battle.Map == 3)
            missileModifier += 0.15f;

        Vector3 attackerPos = attacker.transform.position;
        Vector3 defenderPos = defender.transform.position;
        Vector3 defenderFront = defender.transform.forward;

        int flags = 0;

        // flags collects the obstruction and range bits from AttackDamage.
        float defaultAttack = Battle.AttackDamage(attacker.NextAttack, attacker, defender, ref flags);
        Vector3 angleVector = attackerPos - defenderPos;

        // Vector3.Angle gives 0 to 180 degrees from the defender's nose. The cross product with up
        // is the defender's right vector, so an attacker on the left is mapped to 180 to 360
        // degrees.
        float angle = Vector3.Angle(defenderFront, angleVector.normalized);
        Vector3 cross = Vector3.Cross(Vector3.up, defenderFront);

        if (Vector3.Dot(cross, angleVector.normalized) < 0)
            angle = 360 - angle;

        // Part 0 is the front, part 1 the rear. An attacker dead ahead is at 0 and hits part 0;
        // one straight behind is at 180 and hits part 1.
        int part = 0;
        if (angle >= 90 && angle <= 270) // From the back.
            part = 1;
        
        // The unreduced value is kept so the share that got through can be reported.
        float fullDefaultAttack = defaultAttack;

        // A defence absorbs only if it matches the weapon, was chosen as NextDefence, still has
        // strength on that side, and the defender is not withdrawing. For example, an attack of 50
        // against shield 30 leaves 20 damage and the shield at 0. An attack of 20 against shield
        // 30 leaves -10 damage and the shield at 10.
        if (attacker.NextAttack == Battle_Ship.Weapon.Laser)
        {
            if (defender.ShieldStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.Shield && !defender.Withdrawing)
            {
                float damage = defaultAttack;
                defaultAttack -= defender.ShieldStrength[part];
                defender.ShieldStrength[part] -= damage;

                if (defender.ShieldStrength[part] < 0)
                    defender.ShieldStrength[part] = 0;
            }
        }
        else if (attacker.NextAttack == Battle_Ship.Weapon.Cannon)
        {
            if (defender.ArmourStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.Armour && !defender.Withdrawing)
            {
                float damage = defaultAttack;
                defaultAttack -= defender.ArmourStrength[part];
                defender.ArmourStrength[part] -= damage;

                if (defender.ArmourStrength[part] < 0)
                    defender.ArmourStrength[part] = 0;
            }
        }
        else if (attacker.NextAttack == Battle_Ship.Weapon.Missile)
        {
            if (defender.PointDefenseStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.PointDefense && !defender.Withdrawing)
            {
                float damage = defaultAttack;
                defaultAttack -= defender.PointDefenseStrength[part];
                defender.PointDefenseStrength[part] -= damage;

                if (defender.PointDefenseStrength[part] < 0)
                    defender.PointDefenseStrength[part] = 0;
            }
        }

        // Airstrike base is a quarter of the attacker's three weapon stats added together. For
        // example, 100 + 80 + 60 gives 60.
        float defaultAirstrike = (float)(attacker.ShipData.Laser + attacker.ShipData.Cannon + attacker.ShipData.Missile) * 0.25f;
        float fullAirstrike = defaultAirstrike;

        // The airstrike meets the same side's defence after the main attack has already drained
        // it, so a defence emptied by the weapon lets the full airstrike through.
        if (attacker.PerformsAirstrike)
        {
            if (attacker.NextAirstrike == Battle_Ship.Weapon.Laser)
            {
                defaultAirstrike *= laserModifier;
                fullAirstrike = defaultAirstrike;

                if (defender.ShieldStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.Shield && !defender.Withdrawing)
                {
                    float damage = defaultAirstrike;
                    defaultAirstrike -= defender.ShieldStrength[part];
                    defender.ShieldStrength[part] -= damage;

                    if (defender.ShieldStrength[part] < 0)
                        defender.ShieldStrength[part] = 0;
                }
            }
            else if (attacker.NextAirstrike == Battle_Ship.Weapon.Cannon)
            {
                defaultAirstrike *= cannonModifier;
                fullAirstrike = defaultAirstrike;

                if (defender.ArmourStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.Armour && !defender.Withdrawing)
                {
                    float damage = defaultAirstrike;
                    defaultAirstrike -= defender.ArmourStrength[part];
                    defender.ArmourStrength[part] -= damage;

                    if (defender.ArmourStrength[part] < 0)
                        defender.ArmourStrength[part] = 0;
                }
            }
            else if (attacker.NextAirstrike == Battle_Ship.Weapon.Missile)
            {
                defaultAirstrike *= missileModifier;
                fullAirstrike = defaultAirstrike;
                if (defender.PointDefenseStrength[part] > 0 && defender.NextDefence == Battle_Ship.Defence.PointDefense && !defender.Withdrawing)
                {
                    float damage = defaultAirstrike;
                    defaultAirstrike -= defender.PointDefenseStrength[part];
                    defender.PointDefenseStrength[part] -= damage;

                    if (defender.PointDefenseStrength[part] < 0)
                        defender.PointDefenseStrength[part] = 0;
                }
            }
        }

        Battle_ShipAnimator animator = defender.GetComponent<Battle_ShipAnimator>();

        // Only positive damage reduces hull. A fully absorbed attack is clamped to zero for the
        // animator.
        if (defaultAttack > 0)
        {
            defender.HullIntegrity -= defaultAttack;
        }
        else if (defaultAttack < 0)
            defaultAttack = 0;

        // Reports the fraction of the weapon's damage that got through, from 0 to 1. For example,
        // 20 of 50 gives 0.4. A zero base gives 0.
        if (fullDefaultAttack == 0)
        {
            animator.ShipDamagePercent = 0;
        }
        else
        {
            animator.ShipDamagePercent = (defaultAttack / fullDefaultAttack);
        }

            if (animator.ShipDamagePercent < 0)
                animator.ShipDamagePercent = 0;
        
        if (animator.ShipDamagePercent > 100)
            animator.ShipDamagePercent = 100;

        // Absolute damage dealt, after clamping, for the animator to display.
        animator.ShipDamageValue = defaultAttack;

        // Airstrike damage is applied and reported to the animator the same way as weapon damage,
        // as a share of the modified airstrike value.
        if (attacker.PerformsAirstrike)
        {
            if (defaultAirstrike > 0)
                defender.HullIntegrity -= defaultAirstrike;
            else if (defaultAirstrike < 0)
                defaultAirstrike = 0;

            animator.AirstrikeDamagePercent = (defaultAirstrike / fullAirstrike);

            if (animator.AirstrikeDamagePercent < 0)
                animator.AirstrikeDamagePercent = 0;

            if (animator.AirstrikeDamagePercent > 100)
                animator.AirstrikeDamagePercent = 100;

            animator.AirstrikeDamageValue = defaultAirstrike;
        }
    }
}
