/*
 * Shows a pre-battle intro that compares the two ships' rating and universal rank, alongside map
 * name and weapon bonus, avatars, and ship names and classes. Awake sets the map text and avatars
 * and subscribes to picture events on Battle.Instance. Start fills the labels, leaves only the
 * local container and the title visible, and starts AnimateRanks, which switches panels on at
 * fixed intervals without slide tweens. PrepareForBattle, called from outside, hides the whole
 * comparison and runs a countdown on battleStartLabel in ArrivalIntro, which ends by deactivating
 * this object.
 */
using System.Collections;
using UnityEngine;

public class BattleUI_Arrival2 : MonoBehaviour {
    public UILabel localShipName;
    public UILabel hostileShipName;
    public GameObject localPlayerContainer;
    public UISprite localPlayerSprite;
    public UILabel localPlayerName;
    public UILabel localPlayerRating;
    public UILabel localPlayerRank;
    public UILabel waitForJoin;
    public GameObject hostilePlayerContainer;
    public UISprite hostilePlayerSprite;
    public UILabel hostilePlayerName;
    public UILabel hostilePlayerRating;
    public UILabel hostilePlayerRank;
    public GameObject RatingsContainer;
    public GameObject RanksContainer;
    public GameObject BattleTitle;
    public UILabel weaponEffect;
    public UILabel battleName;
    public AudioClip countdown;
    public AudioClip alarms;

    public UILabel ratingLabel;
    public UILabel rankLabel;
    public UILabel vsLabel;
    public UILabel battleStartLabel;

    /// <summary>
    /// Map index 0 to 8 picks the battle name and weapon bonus text; any other value leaves both
    /// labels unchanged.
    /// </summary>
    void Awake () {
        Battle.Instance.ReceiveHostilePlayerPicture += OnReceiveHostilePlayerPicture;
        Battle.Instance.ReceiveLocalPlayerPicture += OnReceiveLocalPlayerPicture;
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
        // Avatars first fall back to the atlas sprite. The two calls at the end switch to a
        // picture texture that Battle.Instance already holds, and later events do the same when a
        // picture arrives.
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
    /// Once a hostile texture exists, replaces the sprite with the UITexture on the same object; a
    /// null texture keeps the sprite.
    /// </summary>
    private void OnReceiveHostilePlayerPicture () {
        if (Battle.Instance.HostilePlayerFacebookTexture != null) {
            hostilePlayerSprite.enabled = false;
            hostilePlayerSprite.gameObject.GetComponent<UITexture>().enabled = true;
            hostilePlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.HostilePlayerFacebookTexture;
        }
    }

    /// <summary>
    /// Same swap for the local avatar.
    /// </summary>
    private void OnReceiveLocalPlayerPicture () {
        if (Battle.Instance.LocalPlayerFacebookTexture != null) {
            localPlayerSprite.enabled = false;
            localPlayerSprite.gameObject.GetComponent<UITexture>().enabled = true;
            localPlayerSprite.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.LocalPlayerFacebookTexture;
        }
    }

    /// <summary>
    /// Ratings and ranks come from each ship's ShipData on Battle.Instance. A value of 0 shows "-".
    /// Otherwise the rating has no decimals (1523.6 shows as 1524) and the rank gets its
    /// Utilities.Ordinal text, with no color comparison between sides.
    /// </summary>
    void Start () {
        localPlayerName.text = "You";
        if (Battle.Instance.LocalShip.ShipData.Rating == 0) {
            localPlayerRating.text = "-";
        } else {
            localPlayerRating.text = Battle.Instance.LocalShip.ShipData.Rating.ToString("0");
        }
        if (Battle.Instance.LocalShip.ShipData.UniversalRank == 0) {
            localPlayerRank.text = "-";
        } else { 
            localPlayerRank.text = Battle.Instance.LocalShip.ShipData.UniversalRank + Utilities.Ordinal(Battle.Instance.LocalShip.ShipData.UniversalRank);
        }
        
        hostilePlayerName.text = Battle.HostilePlayerData.Username;
        // The title scale is reset so that ScaleFrom in AnimateRanks ends at full size.
        BattleTitle.transform.localScale = new Vector3(1, 1, 1);
        RanksContainer.SetActive(false);
        RatingsContainer.SetActive(false);
        ratingLabel.gameObject.SetActive(false);
        rankLabel.gameObject.SetActive(false);
        vsLabel.gameObject.SetActive(false);
        // Only the local side starts visible; the hostile container, vsLabel and the rating and
        // rank panels wait for AnimateRanks.
        localPlayerContainer.gameObject.SetActive(true);
        hostilePlayerContainer.gameObject.SetActive(false);

        if (Battle.Instance.HostileShip.ShipData.Rating == 0) {
            hostilePlayerRating.text = "-";
        } else {
            hostilePlayerRating.text = Battle.Instance.HostileShip.ShipData.Rating.ToString("0");
        }
        if (Battle.Instance.HostileShip.ShipData.UniversalRank == 0) {
            hostilePlayerRank.text = "-";
        } else { 
            hostilePlayerRank.text = Battle.Instance.HostileShip.ShipData.UniversalRank + Utilities.Ordinal(Battle.Instance.HostileShip.ShipData.UniversalRank);
        }

        localShipName.text = Battle.LocalShipData.Name + " : " + Utilities.WeightToClass(Battle.LocalShipData.Weight);
        hostileShipName.text = Battle.HostileShipData.Name + " : " + Utilities.WeightToClass(Battle.HostileShipData.Weight);
        StartCoroutine("AnimateRanks");
    }

    /// <summary>
    /// From the coroutine start: the title grows over 1.5 s, vsLabel appears at 1 s, the hostile
    /// container at 2 s and the rating label at 4 s. The ratings follow at 5 s, the rank label at 7
    /// s and the ranks at 8 s. The last 2 s wait only delays the end of the coroutine.
    /// </summary>
    IEnumerator AnimateRanks () {
        iTween.ScaleFrom(BattleTitle, new Vector3(0.1f, 0.1f, 1), 1.5f);
        yield return new WaitForSeconds(1f);
        vsLabel.gameObject.SetActive(true);

        yield return new WaitForSeconds(1f);
        hostilePlayerContainer.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        ratingLabel.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        RatingsContainer.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        rankLabel.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        RanksContainer.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Hides every comparison panel, both containers, the title and the waiting label before the
    /// countdown, so battleStartLabel is what remains in view. It does not stop AnimateRanks, which
    /// can still switch panels back on if it is running.
    /// </summary>
    public void PrepareForBattle () {
        RanksContainer.SetActive(false);
        RatingsContainer.SetActive(false);
        ratingLabel.gameObject.SetActive(false);
        rankLabel.gameObject.SetActive(false);
        vsLabel.gameObject.SetActive(false);

        localPlayerContainer.gameObject.SetActive(false);
        hostilePlayerContainer.gameObject.SetActive(false);
        BattleTitle.gameObject.SetActive(false);
        waitForJoin.gameObject.SetActive(false);
        RatingsContainer.gameObject.SetActive(false);
        RanksContainer.SetActive(false);
        ratingLabel.gameObject.SetActive(false);
        rankLabel.gameObject.SetActive(false);
        StartCoroutine("ArrivalIntro");
    }

    /// <summary>
    /// Countdown: a 1.5 s opening message, then 3, 2 and 1 a second apart, each with a sound, then
    /// "Battle Stations!" with the alarm. Deactivation follows 1.5 s later, 6 s after the start,
    /// and also stops this object's coroutines.
    /// </summary>
    IEnumerator ArrivalIntro () {
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        float ar = cam.aspect;


        battleStartLabel.text = "Prepare for\nBattle";
        yield return new WaitForSeconds(1.5f);
        NGUITools.PlaySound(countdown);
        battleStartLabel.text = "3";
        yield return new WaitForSeconds(1f);
        battleStartLabel.text = "2";
        NGUITools.PlaySound(countdown);
        yield return new WaitForSeconds(1f);
        battleStartLabel.text = "1";
        NGUITools.PlaySound(countdown);
        yield return new WaitForSeconds(1f);

        battleStartLabel.text = "Battle Stations!";
        NGUITools.PlaySound(alarms);
        yield return new WaitForSeconds(1.5f);
        gameObject.SetActive(false);
    }
    
}
