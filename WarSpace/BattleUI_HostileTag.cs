/*
 * Shows the scanned or unscanned info panel for the hostile ship and sells scans through a popup.
 * Start wires the three defence toggles to `RefreshAvailability` and the scan button to open
 * `ScanPopup`; when that popup closes with Ok, `OnScanClosed` marks the local ship as scanning,
 * deducts one scan and refreshes the UI. `RefreshUI` runs on enable and after a scan, showing the
 * header, the defence-segment display and, once scanned, distance, damage estimates and defence
 * percentages.
 */
using UnityEngine;

public class BattleUI_HostileTag : MonoBehaviour
{
    public UIToggle shield;
    public UIToggle armour;
    public UIToggle pointDefense;
    public UILabel shieldDefenseLabel;
    public UILabel armourDefenseLabel;
    public UILabel pointDefenseLabel;
    public UILabel laserDamageEstimate;
    public UILabel cannonDamageEstimate;
    public UILabel missileDamageEstimate;
    public UILabel noAbilities;

    public GameObject unscanned; // GameObject containing our unscanned UI stuff
    public GameObject scanned; // GameObject containing our scanned UI stuff
    /// <summary>
    /// Opens the purchase popup; the actual scan happens in `OnScanClosed`.
    /// </summary>
    public UIButton scanButton; // Actually performs a scan on the hostile ship

    public UILabel distanceLabel;
    public UILabel shipHeader;

    public BattleUI_ScanPopup ScanPopup;

    void Awake()
    {
        
    }

	// Use this for initialization
	void Start ()
    {
        EventDelegate.Add(shield.onChange, RefreshAvailability);
        EventDelegate.Add(armour.onChange, RefreshAvailability);
        EventDelegate.Add(pointDefense.onChange, RefreshAvailability);

        UIEventListener.Get(scanButton.gameObject).onClick += OnScanClick;

        ScanPopup.GetComponent<MenuUI_Popup>().OnPopupClosed += OnScanClosed;
	}

    private void OnScanClick(GameObject obj)
    {
        // Display a cute little window that displays the price in Eonars needed to scan the ship
        ScanPopup.gameObject.SetActive(true);
    }

    private void OnScanClosed()
    {
        // Detect if the player decided to purchase a scan, if not, stop

        Battle_Ship ship = Battle.Instance.LocalShip;

        // Acts only on an Ok close and only once per battle, since `PerformsScan` stays true
        // afterwards.
        if(ScanPopup.GetComponent<MenuUI_Popup>().Result == MenuUI_Popup.CloseReason.Ok && !ship.PerformsScan)
        {
            Battle.Instance.LocalShip.PerformsScan = true;

            // Spends from the player's own scan count first, then from the ship's; if both are
            // zero the scan is still granted without a deduction.
            if(Player.Local.Scans > 0)
            {
                Player.Local.Scans--;

                if (Player.Local.Scans < 0) // Because someone really managed to get a negative amount
                    Player.Local.Scans = 0;

                Utilities.SyncParameter(Player.Local, "Scans", Player.Local.Scans.ToString());
            }
            else if (ship.ShipData.Scans > 0)
            {
                ship.ShipData.Scans--;

                if (ship.ShipData.Scans < 0) // Because someone really managed to get a negative amount
                    ship.ShipData.Scans = 0;

                Utilities.SyncParameter(ship.ShipData, "Scans", ship.ShipData.Scans.ToString());
            }

            BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical:[FFFFFF] Scan reports coming in, Sir.");
            RefreshUI();

            // Refresh SELF Support UI
            BattleUI.Instance.Abilities.RefreshUI();
        }
    }

    private void RefreshAvailability()
    {
        foreach(Battle_DefenceThird dT in Battle.Instance.HostileShip.DefenseThirds)
        {
            // The toggles act as one choice: shield wins if on, otherwise armour, otherwise point
            // defence.
            dT.defense = shield.value ? Battle_Ship.Defence.Shield : armour.value ? Battle_Ship.Defence.Armour : Battle_Ship.Defence.PointDefense;

            // Defence segments stay hidden until the local ship has scanned.
            dT.gameObject.SetActive(Battle.Instance.LocalShip.PerformsScan);

            if(Battle.Instance.LocalShip.PerformsScan)
                dT.Refresh();
        }
    }

    public void RefreshUI()
    {
        Battle_Ship hostile = Battle.Instance.HostileShip;
        Battle_Ship local = Battle.Instance.LocalShip;

        // Ships lighter than `FrigateWeight` get neither panel and see the `noAbilities` label
        // instead.
        scanned.SetActive(local.PerformsScan && (local.ShipData.Weight >= Utilities.FrigateWeight));
        unscanned.SetActive(!local.PerformsScan && (local.ShipData.Weight >= Utilities.FrigateWeight));

        noAbilities.gameObject.SetActive((local.ShipData.Weight < Utilities.FrigateWeight));

        shipHeader.text = Battle.HostileShipData.Name;
        // Example: a 120t hostile reads "Name, 120t " followed by its weight class.
        shipHeader.text += ", " + Battle.HostileShipData.Weight + "t " + Utilities.WeightToClass(hostile.ShipData.Weight);

        RefreshAvailability(); // Damage / defense display

        if (!local.PerformsScan)
            return;

        // Distance in m, from ship's centers

        float dist = ((Battle.Instance.LocalShip.transform.position - Battle.Instance.HostileShip.transform.position).magnitude);
        // Straight-line distance between the two ship transforms, rounded to whole metres.
        distanceLabel.text = dist.ToString("0") + "m";

        if (local.PerformsScan)
        {
            // Estimates are 80% of the hostile's listed weapon values.
            float laserDamage = (Battle.Instance.HostileShip.ShipData.Laser * 0.8f);
            float cannonDamage = (Battle.Instance.HostileShip.ShipData.Cannon * 0.8f);
            float missileDamage = (Battle.Instance.HostileShip.ShipData.Missile * 0.8f);

            if (local.PerformsScan)
            {
                // Values under 10 keep one decimal; example: laser 12 gives 9.6 shown as "9.6",
                // cannon 20 gives 16 shown as "16".
                laserDamageEstimate.text = (laserDamage < 10f ? laserDamage.ToString("0.0") : laserDamage.ToString("0"));
                cannonDamageEstimate.text = (cannonDamage < 10f ? cannonDamage.ToString("0.0") : cannonDamage.ToString("0"));
                missileDamageEstimate.text = (missileDamage < 10f ? missileDamage.ToString("0.0") : missileDamage.ToString("0"));
            }
            else
            {
                laserDamageEstimate.text = "?";
                cannonDamageEstimate.text = "?";
                missileDamageEstimate.text = "?";
            }
            
            // Combine the front and rear strength's together for a full-ship view instead of $segments

            float shield = (hostile.ShieldStrength[0] + hostile.ShieldStrength[1]);
            // The two stored segments are summed and divided by twice the listed maximum; example:
            // 30 and 50 against a maximum of 50 gives 80/100, shown as "80%".
            shieldDefenseLabel.text = (local.PerformsScan ? (shield / (hostile.ShipData.Shield * 2)).ToString("0%") : "?");

            float armour = (hostile.ArmourStrength[0] + hostile.ArmourStrength[1]);
            armourDefenseLabel.text = (local.PerformsScan ? (armour / (hostile.ShipData.Armour * 2)).ToString("0%") : "?");

            float pointDefense = (hostile.PointDefenseStrength[0] + hostile.PointDefenseStrength[1]);
            pointDefenseLabel.text = (local.PerformsScan ? (pointDefense / (hostile.ShipData.PD * 2)).ToString("0%") : "?");
        }
        else
        {
            shipHeader.text = Battle.HostileShipData.Name;
        }
    }

    void OnEnable()
    {
        // Refreshes each time the tag is shown, so scan state and distance are current.
        RefreshUI();
    }
}
