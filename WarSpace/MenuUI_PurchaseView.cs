/*
 * Lets the player pick a hull in the 3D preview, name it and take a new ship into the slot given
 * by SlotIndex. HandleShipChange decides whether each hull is free, locked behind an achievement
 * or sold as a premium store product. It also records the popup the purchase button should open
 * instead of buying. Free hulls go straight to a "16" runtime request. Premium hulls pass through
 * the elite popup and a store purchase before the same request, and their buyer gets extra Eonars
 * and consumables on success.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class MenuUI_PurchaseView : MonoBehaviour
{
    public MenuUI_Ships Ships;
    public MenuUI_Purchase3d Purchase3d;
    public UIButton back;
    public UIButton next;
    public UIButton purchaseButton;
    public UIButton randomName;
    public UIInput shipNameInput;
    public UISprite lockedSprite;
    public UILabel hullNameLabel;
    public UILabel lockedLabel;
    public MenuUI_Popup dailyRequired;
    public MenuUI_Popup weeklyRequired;
    public MenuUI_Popup allTimeRequired;
    public MenuUI_Popup commanderRequired;
    public MenuUI_Popup captainRequired;
    public MenuUI_Popup eliteBundlePopup;
    public MenuUI_Popup purchaseSuccess;
    public MenuUI_Popup purchaseFailure;
    public UILabel shipBlurb;
    /// <summary>
    /// HandleShipChange sets this for locked or premium hulls. While it is non-null, the purchase
    /// button opens this popup instead of sending a request.
    /// </summary>
    MenuUI_Popup popupToShowForSelectionPurchase;
    public UILabel purchaseText;
    public int SlotIndex;

    void Start()
    {
        UIEventListener.Get(back.gameObject).onClick += delegate {
            int ind = Purchase3d.SelectedShipIndex - 1;
            Purchase3d.SelectedShipIndex = ind < 0 ? Purchase3d.ShipMeshes.Count - 1 : ind;
            next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
            back.isEnabled = Purchase3d.SelectedShipIndex > 0;
            HandleShipChange();
        };
        UIEventListener.Get(next.gameObject).onClick += delegate {
            int ind = (Purchase3d.SelectedShipIndex + 1) % Purchase3d.ShipMeshes.Count;
            Purchase3d.SelectedShipIndex = ind;
            next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
            back.isEnabled = Purchase3d.SelectedShipIndex > 0;
            HandleShipChange();
        };
        UIEventListener.Get(purchaseButton.gameObject).onClick += delegate {
            // Names shorter than 3 characters are rejected before any lock check or request.
            if (shipNameInput.value.Length < 3)
            {
                MenuUI.Instance.GenericPrompt.Title.text = "Invalid Name";
                MenuUI.Instance.GenericPrompt.Detail.text = "The ship name that you have chosen is not allowed.";
                MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
				return;
            }

            if (popupToShowForSelectionPurchase != null)
            {
                popupToShowForSelectionPurchase.gameObject.SetActive(true);
				return;
            }
            
            var data = new Dictionary<string, object>();
            data.Add("f", "16");   // New Ship
            data.Add("SlotIndex", SlotIndex);
            data.Add("Name", shipNameInput.value);
            data.Add("HullIndex", Purchase3d.SelectedShipIndex);
            // The arrows and purchase button stay off until OnPurchaseComplete turns them back on,
            // which blocks a second request while this one is pending.
            Request req = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
            req.OnComplete += OnPurchaseComplete;

            purchaseButton.isEnabled = false;
            next.isEnabled = false;
            back.isEnabled = false;
        };
        UIEventListener.Get(randomName.gameObject).onClick += delegate
        {
            // The upper bound of the int Random.Range is exclusive, so any index into the default
            // name list can be picked and none runs past the end.
            shipNameInput.value = Utilities.DefaultShipNames[UnityEngine.Random.Range(0, Utilities.DefaultShipNames.Length)];
        };

        shipNameInput.value = Utilities.DefaultShipNames[UnityEngine.Random.Range(0, Utilities.DefaultShipNames.Length)];
        eliteBundlePopup.OnPopupClosed += OnElitePopupClosed;

        // First-time players see guide 1, which OnDisable closes.
        if (Player.Local.BattlesPlayed == 0) MenuUI.Instance.Guides.ShowGuide(1);
    }

    void OnElitePopupClosed()
    {
        if (eliteBundlePopup.Result == MenuUI_Popup.CloseReason.Ok)
        {
            // Premium hulls come after index 9, so hull 10 maps to "premiumship1" and hull 11 to
            // "premiumship2".
            string product = "premiumship" + (Purchase3d.SelectedShipIndex - 9);
            purchaseButton.isEnabled = false;
            Purchaser.Instance.PurchaseItem(product, OnPurchaseResult);
        }
    }

    void OnPurchaseResult(string product, Purchaser.PurchaseResult result)
    {
        if (result == Purchaser.PurchaseResult.Success)
        {
            // Reads the single character after the 11-character prefix and adds 9 back to get the
            // hull, so "premiumship1" requests hull 10. The number also goes in the request Tag,
            // which lets the completion handler consume the matching product.
            int i = int.Parse(product.Substring(11, 1)); // 11 : "premiumship"
            
            var data = new Dictionary<string, object>();
            data.Add("f", "16");   // New Ship
            data.Add("SlotIndex", SlotIndex);
            data.Add("Name", shipNameInput.value);
            data.Add("HullIndex", i + 9);
            Request req = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
            req.Tag = i;
            req.OnComplete += OnPurchasePremiumComplete;

            purchaseButton.isEnabled = false;
            next.isEnabled = false;
            back.isEnabled = false;
        }

        if (result == Purchaser.PurchaseResult.Error)
        {
            purchaseFailure.gameObject.SetActive(true);
        }
        else if (result == Purchaser.PurchaseResult.Violation)
        {
            Purchaser.Instance.PurchaseViolation.gameObject.SetActive(true);
        }
        
        // Runs for every result, so the purchase button ends enabled even just after the success
        // branch disabled it. The arrows stay off until the ship request completes.
        purchaseButton.isEnabled = true;
    }

    /// <summary>
    /// On success this adds 50 Eonars and consumes the store product through Google IAB. It calls
    /// OnPurchaseComplete before touching the selected ship, because that call stores the new ship
    /// and makes it the selected one. The consumable counts below therefore land on the new premium
    /// ship, and each is synced as its own parameter.
    /// </summary>
    void OnPurchasePremiumComplete()
    {
        if (Request.current.successful)
        {
            Player.Local.Salvage += 50; 
            
            MenuUI.Instance.NotifyEonarChange(true);
            
            purchaseSuccess.gameObject.SetActive(true);
            
            Prime31.GoogleIAB.consumeProduct("premiumship" + ((int)Request.current.Tag).ToString());
            
            OnPurchaseComplete();
            
            Debug.Log("selected ship name: " + Player.Local.Ships[Player.Local.SelectedShipIndex].Name);
            var selectedShip = Player.Local.Ships[Player.Local.SelectedShipIndex];
            selectedShip.Scans = 10;
            selectedShip.Airstrikes = 10;
            selectedShip.DReg = 50;
            selectedShip.MJumps = 15;
            selectedShip.Disruptors = 10;
            selectedShip.Rbots = 50;
            Utilities.SyncParameter(selectedShip, "Scans", selectedShip.Scans);
            Utilities.SyncParameter(selectedShip, "Airstrikes", selectedShip.Airstrikes);
            Utilities.SyncParameter(selectedShip, "DReg", selectedShip.DReg);
            Utilities.SyncParameter(selectedShip, "MJumps", selectedShip.MJumps);
            Utilities.SyncParameter(selectedShip, "Disruptors", selectedShip.Disruptors);
            Utilities.SyncParameter(selectedShip, "Rbots", selectedShip.Rbots);

            gameObject.SetActive(false);
            MenuUI.Instance.ShipSlots.gameObject.SetActive(true);
        }
    }

    void OnPurchaseComplete()
    {
        purchaseButton.isEnabled = true;
        // The buttons come back before the success check, so a failed request leaves the screen
        // usable.
        next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
        back.isEnabled = Purchase3d.SelectedShipIndex > 0;
        
        Request req = Request.current;
        if (!req.successful)
            return;
        // The ship is built from the server response and placed at the slot index the response
        // gives. It is then selected and saved locally.
        var ship = new Ship();
        Utilities.SyncData(ship, req.Response);
        Player.Local.Ships[ship.SlotIndex] = ship;
        Player.Local.SelectedShipIndex = ship.SlotIndex;
        Utilities.SaveState(Player.Local, "local");
        MenuUI.Instance.BottomBar.SyncAchievements();
            
        gameObject.SetActive(false);
        MenuUI.Instance.ShipSlots.gameObject.SetActive(true);
    }

    void HandleShipChange()
    {
        // Each call starts unlocked, with the lock sprite and no gating popup. Hulls 5 to 9 are
        // gated on achievements 3 to 7; an unearned one shows its requirement popup. Hulls above 9
        // show the store price and enable the button only if the product is available.
        bool locked = false;
        popupToShowForSelectionPurchase = null;
        lockedLabel.text = "Locked!";
        hullNameLabel.text = Utilities.HullIndexName(Purchase3d.SelectedShipIndex);
        lockedSprite.spriteName = "lock";
        
        if (Purchase3d.SelectedShipIndex == (2+3))
        {
            if (Achievements.AllAchievements[3].Achieved == null)
            {
                locked = true;
                popupToShowForSelectionPurchase = dailyRequired;
                purchaseText.text = "Show\nRequirements";
            }
        }
        else if (Purchase3d.SelectedShipIndex == (3+3))
        {
            if (Achievements.AllAchievements[4].Achieved == null)
            {
                locked = true;
                popupToShowForSelectionPurchase = weeklyRequired;
                purchaseText.text = "Show\nRequirements";
            }
        }
        else if (Purchase3d.SelectedShipIndex == (4+3))
        {
            if (Achievements.AllAchievements[5].Achieved == null)
            {
                locked = true;
                popupToShowForSelectionPurchase = allTimeRequired;
                purchaseText.text = "Show\nRequirements";
            }
        }
        else if (Purchase3d.SelectedShipIndex == (5+3))
        {
            if (Achievements.AllAchievements[6].Achieved == null)
            {
                locked = true;
                popupToShowForSelectionPurchase = commanderRequired;
                purchaseText.text = "Show\nRequirements";
            }
        }
        else if (Purchase3d.SelectedShipIndex == (6+3))
        {
            if (Achievements.AllAchievements[7].Achieved == null)
            {
                locked = true;
                popupToShowForSelectionPurchase = captainRequired;
                purchaseText.text = "Show\nRequirements";
            }
        }

        if (!locked)
        {
            if (Purchase3d.SelectedShipIndex > (6+3))
            {
                lockedSprite.spriteName = "shop-01";
                locked = true;
                popupToShowForSelectionPurchase = eliteBundlePopup;
                string product = ("premiumship" + (Purchase3d.SelectedShipIndex - 9));
                lockedLabel.text = Purchaser.Instance.GetProductPrice(product);
                purchaseButton.isEnabled = Purchaser.Instance.ProductAvailability(product);
                if (purchaseButton.isEnabled) purchaseText.text = "Purchase\nMe";
                else purchaseText.text = "Currently\nUnavailable";
            }
            else
            {
                locked = false;
                purchaseButton.isEnabled = true;
                purchaseText.text = "Take\nCommand!";
            }
        }

        shipBlurb.text = Utilities.ShipBlurb(Purchase3d.SelectedShipIndex);
        
        lockedSprite.gameObject.SetActive(locked);
        if (locked) 
        {
            // The scale is reset before ScaleFrom, so each change animates from 0.01 up to full
            // size over half a second rather than from wherever an earlier tween stopped.
            lockedSprite.transform.localScale = Vector3.one;
            iTween.ScaleFrom(lockedSprite.gameObject, new Vector3(0.01f, 0.01f, 1f), 0.5f);
        }
    }

    void OnEnable()
    {
        // Each opening starts at the first hull and recomputes the lock state and the arrows.
        Purchase3d.SelectedShipIndex = 0;
        HandleShipChange();
        Purchase3d.gameObject.SetActive(true);
        next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
        back.isEnabled = Purchase3d.SelectedShipIndex > 0;
    }
    
    void OnDisable()
    {
        if (Purchase3d != null && Purchase3d.gameObject != null) Purchase3d.gameObject.SetActive(false);
        MenuUI.Instance.Guides.CloseGuide();
    }
}
