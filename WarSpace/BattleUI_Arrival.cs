/*
 * Shows the pre-battle intro screen that compares the local player with the opponent: map name and
 * weapon bonus, avatars, ship names and classes, rating, and all-time, weekly and daily ranks.
 * Awake fills the map text and avatars, and it subscribes to picture events on Battle.Instance so
 * that a picture arriving later replaces the sprite. Start fills all the text, hides every panel
 * and launches AnimateRanks, which reveals the panels on a timed sequence. An outside caller later
 * invokes PrepareForBattle, which runs the countdown in ArrivalIntro and ends by deactivating this
 * object. All data comes from shared static state on Player.Local and Battle, which Awake
 * dereferences at once.
 */
using System.Collections;
using UnityEngine;

public class BattleUI_Arrival : MonoBehaviour {
    public UILabel vsLabel;
    public UILabel localShipName;
    public UILabel hostileShipName;
    public GameObject localPlayerContainer;
    public UISprite localPlayerSprite;
    public UILabel localPlayerName;
    public UILabel localPlayerAllTime;
    public UILabel localPlayerWeekly;
    public UILabel localPlayerDaily;
    public UILabel localPlayerRating;
    public UILabel waitForJoin;
    public GameObject hostilePlayerContainer;
    public UISprite hostilePlayerSprite;
    public UILabel hostilePlayerName;
    public UILabel hostilePlayerAllTime;
    public UILabel hostilePlayerWeekly;
    public UILabel hostilePlayerDaily;
    public UILabel hostilePlayerRating;
    public Player HostilePlayerData;
    public GameObject RanksContainer;
    public GameObject AllTime;
    public GameObject Weekly;
    public GameObject Daily;
    public GameObject BattleTitle;
    public UILabel ranksTitleLabel;
    public UILabel weaponEffect;
    public UILabel battleName;
    public AudioClip countdown;
    public AudioClip alarms;

    /// <summary>
    /// Runs before Start. It subscribes first so that a picture arriving at any later moment swaps
    /// the avatar. Map values other than 0 to 8 leave battleName and weaponEffect with whatever
    /// text they already held.
    /// </summary>
    void Awake () {
        Battle.Instance.ReceiveHostilePlayerPicture += OnReceiveHostilePlayerPicture;
        Battle.Instance.ReceiveLocalPlayerPicture += OnReceiveLocalPlayerPicture;
        // This texture is cleared again further down, so the hostile picture ends up shown only
        // through OnReceiveHostilePlayerPicture.
        hostilePlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.HostilePlayerFacebookTexture;
        if (Battle.Map == 0) {
            battleName.text = "Battle at Wolf 359";
            weaponEffect.text = "Normal Weapon Damage";
        } else if (Battle.Map == 1) {
            battleName.text = "Battle in the Mutara Nebula";
            weaponEffect.text = "Lasers are 10% more effective";
        } else if (Battle.Map == 2) {
            battleName.text = "Edge of the Neutral Zone";
            weaponEffect.text = "Cannons are 10% more effective";
        } else if (Battle.Map == 3) {
            battleName.text = "Battle at Nelvana II";
            weaponEffect.text = "Missiles are 10% more effective";
        } else if (Battle.Map == 4) {
            battleName.text = "Delta Quadrant";
            weaponEffect.text = "Lasers and Cannons gain 15% bonus";
        } else if (Battle.Map == 5) {
            battleName.text = "Into the Delta Quadrant";
            weaponEffect.text = "Lasers and Missiles gain 15% bonus";
        } else if (Battle.Map == 6) {
            battleName.text = "The Bassen Rift";
            weaponEffect.text = "Cannons and Missiles gain 15% bonus";
        } else if (Battle.Map == 7) {
            battleName.text = "Battle at Void Expanse";
            weaponEffect.text = "All weapons gain 15% bonus";
        } else if (Battle.Map == 8) {
            battleName.text = "Battle Alpha Centauri";
            weaponEffect.text = "Normal Weapon Damage";
        }
        // Each avatar first falls back to its named atlas sprite, with the UITexture on the same
        // object disabled and emptied. The two calls at the end then switch to a picture texture
        // that Battle.Instance already holds, which covers pictures that arrived before the
        // subscription.
        localPlayerSprite.spriteName = Player.Local.SpriteName;
        localPlayerSprite.enabled = true;
        localPlayerSprite.gameObject.GetComponent<UITexture>().enabled = false;
        localPlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = null;
        hostilePlayerSprite.spriteName = Battle.HostilePlayerData.SpriteName;
        hostilePlayerSprite.enabled = true;
        hostilePlayerSprite.gameObject.GetComponent<UITexture>().enabled = false;
        hostilePlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = null;
        OnReceiveHostilePlayerPicture();
        OnReceiveLocalPlayerPicture();
    }

    /// <summary>
    /// Serves both as the event handler and as the initial check. When a hostile picture texture
    /// exists, it hides the sprite and shows the UITexture instead. A null texture leaves the
    /// sprite fallback in place, so a later event can still switch it.
    /// </summary>
    private void OnReceiveHostilePlayerPicture () {
        if (Battle.Instance.HostilePlayerFacebookTexture != null) {
            hostilePlayerSprite.enabled = false;
            hostilePlayerSprite.gameObject.GetComponent<UITexture>().enabled = true;
            hostilePlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.HostilePlayerFacebookTexture;
        }
    }

    /// <summary>
    /// Same swap for the local avatar, driven by LocalPlayerFacebookTexture.
    /// </summary>
    private void OnReceiveLocalPlayerPicture () {
        if (Battle.Instance.LocalPlayerFacebookTexture != null) {
            localPlayerSprite.enabled = false;
            localPlayerSprite.gameObject.GetComponent<UITexture>().enabled = true;
            localPlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.LocalPlayerFacebookTexture;
        }
    }

    /// <summary>
    /// Every text is filled before the panels are hidden, so the labels already hold their values
    /// when AnimateRanks reactivates them.
    /// </summary>
    void Start () {
        localPlayerName.text = "You";
        // A rank of 0 means no rank and is shown as "-". For example, AllTimeRank 12 shows "12".
        localPlayerAllTime.text = (Player.Local.AllTimeRank == 0) ? "-" : Player.Local.AllTimeRank.ToString();
        localPlayerWeekly.text = (Player.Local.WeeklyRank == 0) ? "-" : Player.Local.WeeklyRank.ToString();
        localPlayerDaily.text = (Player.Local.DailyRank == 0) ? "-" : Player.Local.DailyRank.ToString();
        // Rank 0 shows "Unrated". Otherwise the rating is printed with no decimals (1523.6 becomes
        // "1524"), followed by the rank and its Utilities.Ordinal text inside an NGUI color tag.
        // The local rank takes [77FF77] when its number is lower than the opponent's or the
        // opponent is unrated, and [FF7777] otherwise. For example, local 3 against hostile 10
        // gets [77FF77], while against hostile 2 or against another 3 it gets [FF7777].
        if (Player.Local.Rank == 0) {
            localPlayerRating.text = "Unrated";
        } else { 
            localPlayerRating.text = Player.Local.Rating.ToString("0");
            if (Player.Local.Rank < Battle.HostilePlayerData.Rank || Battle.HostilePlayerData.Rank == 0) {
                localPlayerRating.text += " [77FF77](" + Player.Local.Rank + Utilities.Ordinal(Player.Local.Rank) + ")";
            } else {
                localPlayerRating.text += " [FF7777](" + Player.Local.Rank + Utilities.Ordinal(Player.Local.Rank) + ")";
            }
        }
        hostilePlayerName.text = Battle.HostilePlayerData.Username;
        hostilePlayerAllTime.text = (Battle.HostilePlayerData.AllTimeRank == 0) ? "-" : Battle.HostilePlayerData.AllTimeRank.ToString();
        hostilePlayerWeekly.text = (Battle.HostilePlayerData.WeeklyRank == 0) ? "-" : Battle.HostilePlayerData.WeeklyRank.ToString();
        hostilePlayerDaily.text = (Battle.HostilePlayerData.DailyRank == 0) ? "-" : Battle.HostilePlayerData.DailyRank.ToString();
        // The title scale is reset to full size because AnimateRanks uses ScaleFrom, which tweens
        // from 0.1 back to the current scale; a leftover small scale would become the end point.
        BattleTitle.transform.localScale = new Vector3(1, 1, 1);
        // All rank panels, value labels and both player containers start hidden; AnimateRanks
        // switches them on one by one.
        ranksTitleLabel.gameObject.SetActive(false);
        RanksContainer.SetActive(false);
        AllTime.SetActive(false);
        Weekly.SetActive(false);
        Daily.SetActive(false);
        localPlayerContainer.gameObject.SetActive(false);
        localPlayerAllTime.gameObject.SetActive(false);
        localPlayerWeekly.gameObject.SetActive(false);
        localPlayerDaily.gameObject.SetActive(false);
        hostilePlayerContainer.gameObject.SetActive(false);
        hostilePlayerAllTime.gameObject.SetActive(false);
        hostilePlayerWeekly.gameObject.SetActive(false);
        hostilePlayerDaily.gameObject.SetActive(false);
        // Mirrors the local rule: the hostile rank takes [77FF77] when its number is lower than
        // the local one or the local player is unrated. As a result the two sides never both get
        // [77FF77], and on a tie both get [FF7777].
        if (Battle.HostilePlayerData.Rank == 0) {
            hostilePlayerRating.text = "Unrated";
        } else { 
            hostilePlayerRating.text = Battle.HostilePlayerData.Rating.ToString("0");
            if (Player.Local.Rank > Battle.HostilePlayerData.Rank || Player.Local.Rank == 0) {
                hostilePlayerRating.text += " [77FF77](" + Battle.HostilePlayerData.Rank + Utilities.Ordinal(Battle.HostilePlayerData.Rank) + ")";
            } else {
                hostilePlayerRating.text += " [FF7777](" + Battle.HostilePlayerData.Rank + Utilities.Ordinal(Battle.HostilePlayerData.Rank) + ")";
            }
        }
        // Each ship label is the ship name, " : ", and the class text that Utilities.WeightToClass
        // returns for that ship's weight.
        localShipName.text = Battle.LocalShipData.Name + " : " + Utilities.WeightToClass(Battle.LocalShipData.Weight);
        hostileShipName.text = Battle.HostileShipData.Name + " : " + Utilities.WeightToClass(Battle.HostileShipData.Weight);
        // Started by name, so StopCoroutine("AnimateRanks") can stop it.
        StartCoroutine("AnimateRanks");
    }

    /// <summary>
    /// Timeline from the coroutine start: the title grows for 1.5 s. The local container slides in
    /// at 2 s, vsLabel at 3.5 s and the hostile container at 5 s, each over 0.5 s. The ranks
    /// container appears at 5.5 s, its title and all-time row at 6 s and the all-time values at 7
    /// s. The weekly row follows at 9 s with its values at 10 s, and the daily row at 12 s with its
    /// values at 13 s.
    /// </summary>
    IEnumerator AnimateRanks () {
        // The two players are captured once so the delay comparisons below read the same objects
        // throughout.
        Player me = Player.Local;
        Player nme = Battle.HostilePlayerData;
        iTween.ScaleFrom(BattleTitle, new Vector3(0.1f, 0.1f, 1), 1.5f);
        yield return new WaitForSeconds(1f);
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        float ar = cam.aspect;
        // Off-screen offset in UI units. With an aspect of about 1.778 (16:9) it is 1280, so each
        // container starts 1280 units to the left or right of its resting place.
        float screenWidth = 720 * ar;
        
        // MoveFrom with islocal starts the object at the given local position and tweens it back
        // to where it currently stands, keeping its own y.
        iTween.MoveFrom(localPlayerContainer, iTween.Hash("islocal", true,
                                          "position", new Vector3 (-screenWidth, localPlayerContainer.transform.localPosition.y, 0),
                                          "easetype", iTween.EaseType.linear,
                                          "delay", 1f,
                                          "time", 0.5f
                                          ));
        // vsLabel starts 1.5 screen heights above its place; this value comes from Screen.height
        // in pixels rather than from screenWidth.
        iTween.MoveFrom(vsLabel.gameObject, iTween.Hash("islocal", true,
                                          "position", new Vector3 (0, Screen.height * 1.5f, 0),
                                          "easetype", iTween.EaseType.linear,
                                          "delay", 2.5f,
                                          "time", 0.5f
                                          ));
        iTween.MoveFrom(hostilePlayerContainer, iTween.Hash("islocal", true,
                                          "position", new Vector3 (screenWidth, hostilePlayerContainer.transform.localPosition.y, 0),
                                          "easetype", iTween.EaseType.linear,
                                          "delay", 4f,
                                          "time", 0.5f
                                          ));
        localPlayerContainer.gameObject.SetActive(true);
        hostilePlayerContainer.gameObject.SetActive(true);
        // Waits until 5.5 s, just after the hostile container's slide ends.
        yield return new WaitForSeconds(4.5f);
        RanksContainer.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        ranksTitleLabel.gameObject.SetActive(true);
        AllTime.SetActive(true);
        // Each row label grows from 1% scale over 1 s, and the coroutine waits that second before
        // revealing the row's values.
        iTween.ScaleFrom(AllTime.gameObject, new Vector3(0.01f,0.01f,1), 1f);
        yield return new WaitForSeconds(1f);
        localPlayerAllTime.gameObject.SetActive(true);
        // The delay compares rank numbers: the side with the lower number, including a side with
        // rank 0, waits 0.5 s, while the other side slides at once, and both slide at once on a
        // tie. For example, local 4 against hostile 9 gives local 0.5 and hostile 0; local 0
        // against hostile 5 also gives local 0.5 and hostile 0. Because the literals 0 and 0.5 are
        // mixed, the boxed value is a double.
        iTween.MoveFrom(localPlayerAllTime.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (-screenWidth, localPlayerAllTime.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (me.AllTimeRank > nme.AllTimeRank) ? 0 : (me.AllTimeRank < nme.AllTimeRank) ? 0.5 : 0
                                                             ));
        hostilePlayerAllTime.gameObject.SetActive(true);
        iTween.MoveFrom(hostilePlayerAllTime.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (screenWidth, hostilePlayerAllTime.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (nme.AllTimeRank > me.AllTimeRank) ? 0 : (nme.AllTimeRank < me.AllTimeRank) ? 0.5 : 0
                                                             ));
        yield return new WaitForSeconds(2f);
        Weekly.SetActive(true);
        iTween.ScaleFrom(Weekly.gameObject, new Vector3(0.01f,0.01f,1), 1f);
        yield return new WaitForSeconds(1f);
        localPlayerWeekly.gameObject.SetActive(true);
        // Same delay rule as the all-time row, applied to WeeklyRank.
        iTween.MoveFrom(localPlayerWeekly.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (-screenWidth, localPlayerWeekly.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (me.WeeklyRank > nme.WeeklyRank) ? 0 : (me.WeeklyRank < nme.WeeklyRank) ? 0.5 : 0
                                                             ));
        hostilePlayerWeekly.gameObject.SetActive(true);
        iTween.MoveFrom(hostilePlayerWeekly.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (screenWidth, hostilePlayerWeekly.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (nme.WeeklyRank > me.WeeklyRank) ? 0 : (nme.WeeklyRank < me.WeeklyRank) ? 0.5 : 0
                                                             ));
        yield return new WaitForSeconds(2f);
        Daily.SetActive(true);
        iTween.ScaleFrom(Daily.gameObject, new Vector3(0.01f,0.01f,1), 1f);
        yield return new WaitForSeconds(1f);
        localPlayerDaily.gameObject.SetActive(true);
        // Same delay rule applied to DailyRank. The coroutine ends after queuing this tween, about
        // 13 s in.
        iTween.MoveFrom(localPlayerDaily.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (-screenWidth, localPlayerDaily.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (me.DailyRank > nme.DailyRank) ? 0 : (me.DailyRank < nme.DailyRank) ? 0.5 : 0
                                                             ));
        hostilePlayerDaily.gameObject.SetActive(true);
        iTween.MoveFrom(hostilePlayerDaily.gameObject, iTween.Hash("islocal", true,
                                                             "position", new Vector3 (screenWidth, hostilePlayerDaily.transform.localPosition.y, 0),
                                                             "easetype", iTween.EaseType.linear,
                                                             "time", 0.5f,
                                                             "delay", (nme.DailyRank > me.DailyRank) ? 0 : (nme.DailyRank < me.DailyRank) ? 0.5 : 0
                                                             ));
    }

    /// <summary>
    /// Public entry point that ends the waiting state: it hides waitForJoin and starts the
    /// countdown. It does not stop AnimateRanks.
    /// </summary>
    public void PrepareForBattle () {
        waitForJoin.gameObject.SetActive(false);
        StartCoroutine("ArrivalIntro");
    }

    /// <summary>
    /// Shows "Prepare for Battle" for 1 s, then 3, 2 and 1 a second apart, each with the countdown
    /// sound. At 4 s it slides both containers off to the sides at y 0 and shrinks the ranks
    /// container after a 1 s delay over 0.5 s, while "Battle Stations!" shows with the alarm. At
    /// 5.5 s it deactivates this GameObject, which also stops its coroutines.
    /// </summary>
    IEnumerator ArrivalIntro () {
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        float ar = cam.aspect;
        float screenWidth = 720 * ar;

        vsLabel.text = "Prepare for\nBattle";
        yield return new WaitForSeconds(1f);
        NGUITools.PlaySound(countdown);
        vsLabel.text = "3";
        yield return new WaitForSeconds(1f);
        vsLabel.text = "2";
        NGUITools.PlaySound(countdown);
        yield return new WaitForSeconds(1f);
        vsLabel.text = "1";
        NGUITools.PlaySound(countdown);
        yield return new WaitForSeconds(1f);
        // Neither MoveTo call passes a time, so iTween's default duration applies.
        iTween.MoveTo(localPlayerContainer, iTween.Hash("islocal", true,
                                                       "position", new Vector3 (-screenWidth, 0, 0),
                                                       "easetype", iTween.EaseType.linear
                                                       ));
        iTween.MoveTo(hostilePlayerContainer, iTween.Hash("islocal", true,
                                                        "position", new Vector3 (screenWidth, 0, 0),
                                                        "easetype", iTween.EaseType.linear
                                                        ));
        iTween.ScaleTo(RanksContainer, iTween.Hash("scale", new Vector3(0.01f,0.01f,1),
                                                  "delay", 1f,
                                                  "time", 0.5f
                                                  ));
        vsLabel.text = "Battle Stations!";
        NGUITools.PlaySound(alarms);
        yield return new WaitForSeconds(1.5f);
        gameObject.SetActive(false);
    }
    
}
