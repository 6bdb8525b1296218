/*
 * Runs the screen for buying extra shipyard slots, either as an in-app product or for 500 or 1,000
 * Eonars taken from Player.Local.Salvage, and lets the player page through a 3D ship preview.
 * Enabling the screen takes over the shared preview camera's viewport and depth and adds the "3d
 * NGUI" layer to the UI camera. Disabling it hands these back, so OnDisable relies on OnEnable
 * having stored the old viewport corners. Both buy paths end in OnPurchaseResult, which raises
 * ShipyardSlots, syncs it and shows the outcome popup.
 */
using UnityEngine;
using Prime31;

public class MenuUI_PurchaseShipyardSlot : MonoBehaviour
{
    public UIButton eonarsBuy;
    public UIButton purchaseBuy;
    public UIButton cancel;
    public UIButton back;
    public UIButton next;
    public UIButton backToSlotsPurchase;
    public UIButton previewShipsBtn;
    public UILabel eonarsCost;
    public MenuUI_Popup PurchaseFail;
    public MenuUI_Popup PurchaseSuccess;
    public UILabel purchaseCost;
    public UILabel availability;
    public Transform viewportTopLeft;
    public Transform viewportBottomRight;
    public MenuUI_Purchase3d Purchase3d;
    public GameObject purchase3dCamera;
    public UILabel bonuses;
    public GameObject purchaseSlot;
    public GameObject previewShips;

    /// <summary>
    /// Viewport corners the preview camera had before OnEnable replaced them: element 0 is topLeft
    /// and element 1 is bottomRight. OnDisable puts them back.
    /// </summary>
    Transform[] oldTransform = new Transform[2];

    void Start()
    {
        UIEventListener.Get(purchaseBuy.gameObject).onClick += Purchase;
        UIEventListener.Get(eonarsBuy.gameObject).onClick += PurchaseWithEonars;
        UIEventListener.Get(backToSlotsPurchase.gameObject).onClick += OnBackClick;
        UIEventListener.Get(previewShipsBtn.gameObject).onClick += OnPreviewClick;
        // Subscribed here and removed in OnDestroy, so store product changes refresh prices and
        // buttons for as long as this object lives.
        Purchaser.Instance.OnProductListChanged += HandleOnProductListChanged;
        UIEventListener.Get(back.gameObject).onClick += delegate {
            int ind = Purchase3d.SelectedShipIndex - 1;
            Purchase3d.SelectedShipIndex = ind < 0 ? Purchase3d.ShipMeshes.Count - 1 : ind;
            next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
            back.isEnabled = Purchase3d.SelectedShipIndex > 0;
			UpdateText();
        };
        UIEventListener.Get(next.gameObject).onClick += delegate {
            // The modulo wraps forward past the end: with 12 meshes, index 11 gives 0. The next
            // two lines enable each arrow only when there is a ship further in its direction.
            int ind = (Purchase3d.SelectedShipIndex  + 1) % Purchase3d.ShipMeshes.Count;
            Purchase3d.SelectedShipIndex = ind;
            next.isEnabled = Purchase3d.SelectedShipIndex < Purchase3d.ShipMeshes.Count - 1;
            back.isEnabled = Purchase3d.SelectedShipIndex > 0;
            UpdateText();
        };
    }

	/// <summary>
	/// Hulls 0 to 4 are free and hulls above 9 are in-app purchases. Hulls 5 to 9 each need the
	/// achievement at the ship index minus two, so hull 5 uses achievement 3 and hull 9 uses
	/// achievement 7. A null Achieved means that achievement is not yet earned.
	/// </summary>
	void UpdateText(){
		bonuses.text = Utilities.ShipBonuses(Purchase3d.SelectedShipIndex);
		if(Purchase3d.SelectedShipIndex > 9){
			availability.text = "[66FF66]Available as In-App Purchase";
		}else if(Purchase3d.SelectedShipIndex < 5){
			availability.text = "[66FF66]Available for Free";
		}else if(Purchase3d.SelectedShipIndex == 5){
			if(Achievements.AllAchievements[3].Achieved == null){
				availability.text = "[FF8888]Requires Achievement:\n" + Achievements.AllAchievements[3].Title;
			}else{
                availability.text = "[66FF66]Available for Free";			
            }
		}else if(Purchase3d.SelectedShipIndex == 6){
			if(Achievements.AllAchievements[4].Achieved == null){
				availability.text = "[FF8888]Requires Achievement:\n" + Achievements.AllAchievements[4].Title;
			}else{
                availability.text = "[66FF66]Available for Free";			
            }
		}else if(Purchase3d.SelectedShipIndex == 7){
			if(Achievements.AllAchievements[5].Achieved == null){
				availability.text = "[FF8888]Requires Achievement:\n" + Achievements.AllAchievements[5].Title;
			}else{
                availability.text = "[66FF66]Available for Free";			
            }
		}else if(Purchase3d.SelectedShipIndex == 8){
			if(Achievements.AllAchievements[6].Achieved == null){
				availability.text = "[FF8888]Requires Achievement:\n" + Achievements.AllAchievements[6].Title;
			}else{
                availability.text = "[66FF66]Available for Free";			
            }
		}else if(Purchase3d.SelectedShipIndex == 9){
			if(Achievements.AllAchievements[7].Achieved == null){
				availability.text = "[FF8888]Requires Achievement:\n" + Achievements.AllAchievements[7].Title;
			}else{
                availability.text = "[66FF66]Available for Free";			
            }
		}
	}
	
	void OnPreviewClick(GameObject obj){
		purchaseSlot.gameObject.SetActive(false);
		previewShips.gameObject.SetActive(true);
	}
	
	void OnBackClick(GameObject obj){
		purchaseSlot.gameObject.SetActive(true);
		previewShips.gameObject.SetActive(false);
	}
	
    void OnEnable()
    {
        Purchase3d.gameObject.SetActive(true);
        purchaseSlot.gameObject.SetActive(true);
		previewShips.gameObject.SetActive(false);
        cancel.isEnabled = true;
        HandleOnProductListChanged();

        UIViewport vp = purchase3dCamera.GetComponent<UIViewport>();
        // The camera's current corners are stored before it is pointed at this screen's viewport
        // transforms, so that OnDisable can restore them.
        oldTransform[0] = vp.topLeft;
        oldTransform[1] = vp.bottomRight;
        vp.topLeft = viewportTopLeft;
        vp.bottomRight = viewportBottomRight;
        purchase3dCamera.GetComponent<Camera>().depth = 5f;

        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        // Sets only the bit for the "3d NGUI" layer in the UI camera's culling mask so the 3D ship
        // is drawn. OnDisable clears just that bit and leaves the other layers as they were.
        cam.cullingMask |= (1 << LayerMask.NameToLayer("3d NGUI"));
		UpdateText();
    }
    
    void OnDisable()
    {
        Purchase3d.gameObject.SetActive(false);
        purchase3dCamera.GetComponent<Camera>().depth = 1f;

        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        cam.cullingMask &= ~(1 << LayerMask.NameToLayer("3d NGUI"));
        UIViewport vp = purchase3dCamera.GetComponent<UIViewport>();
        vp.topLeft = oldTransform[0];
        vp.bottomRight = oldTransform[1];
    }

    void OnDestroy()
    {
        Purchaser.Instance.OnProductListChanged -= HandleOnProductListChanged;
    }

    /// <summary>
    /// Fills the price labels for the next slot: with one slot owned that is slot 2 at 500 Eonars,
    /// otherwise slot 3 at 1,000. RefreshButtonAppearance runs at the end and overwrites the two
    /// enabled states set here.
    /// </summary>
    void HandleOnProductListChanged()
    {
        eonarsBuy.isEnabled = Player.Local.ShipyardSlots < 3 && (Purchaser.Instance.ProductAvailability("shipyardslot2") && Purchaser.Instance.ProductAvailability("shipyardslot3"));
        purchaseBuy.isEnabled = Player.Local.ShipyardSlots < 3 && (Purchaser.Instance.ProductAvailability("shipyardslot2") && Purchaser.Instance.ProductAvailability("shipyardslot3"));
        
        if (Player.Local.ShipyardSlots == 1)
        {
            eonarsCost.text = "500";
            purchaseCost.text = Purchaser.Instance.GetProductPrice("shipyardslot2");
        }
        else
        {
            eonarsCost.text = "1,000";
            purchaseCost.text = Purchaser.Instance.GetProductPrice("shipyardslot3");
        }

        RefreshButtonAppearance();
    }

    /// <summary>
    /// The Eonar button needs the shipyardslot2 product available and enough Salvage. For example,
    /// 700 covers the 500 charge with one slot owned but not the 1,000 charge with two. The store
    /// button depends only on availability.
    /// </summary>
    void RefreshButtonAppearance()
    {
        bool productAvailable = true;
        bool canafford = true;

        productAvailable = Purchaser.Instance.ProductAvailability("shipyardslot2");
        int charge = Player.Local.ShipyardSlots == 1 ? 500 : 1000;
        canafford = Player.Local.Salvage >= charge;
        eonarsBuy.isEnabled = canafford && productAvailable;
        purchaseBuy.isEnabled = productAvailable;
    }

    /// <summary>
    /// The store product asked for follows the current count. At any count other than 1 or 2, no
    /// purchase is started.
    /// </summary>
    void Purchase(GameObject obj)
    {
        purchaseBuy.isEnabled = false;
        eonarsBuy.isEnabled = false;
        RefreshButtonAppearance();

        if (Player.Local.ShipyardSlots == 1)
        {
            Purchaser.Instance.PurchaseItem("shipyardslot2", OnPurchaseResult);
        }
        else if (Player.Local.ShipyardSlots == 2)
        {
            Purchaser.Instance.PurchaseItem("shipyardslot3", OnPurchaseResult);
        }
    }

    void PurchaseWithEonars(GameObject obj)
    {
        purchaseBuy.isEnabled = false;
        eonarsBuy.isEnabled = false;

        // The charge is read before OnPurchaseResult raises ShipyardSlots, so it prices the slot
        // being bought. With one slot owned, 500 is subtracted even though the count is already 2
        // at that point.
        int charge = Player.Local.ShipyardSlots == 1 ? 500 : 1000;
        RefreshButtonAppearance();

        if (Player.Local.ShipyardSlots == 1)
        {
            // The Eonar path calls the store result handler directly with Success, so the slot is
            // granted and synced the same way as a store purchase.
            OnPurchaseResult("shipyardslot2", Purchaser.PurchaseResult.Success);
            Player.Local.Salvage -= charge;
        }
        else if (Player.Local.ShipyardSlots == 2)
        {
            OnPurchaseResult("shipyardslot3", Purchaser.PurchaseResult.Success);
            Player.Local.Salvage -= charge;
        }

        // State is saved and the Eonar display notified even when the count was neither 1 nor 2
        // and nothing was charged.
        Utilities.SaveState(Player.Local, "local");
        MenuUI.Instance.NotifyEonarChange(false);
    }

    void OnPurchaseResult(string product, Purchaser.PurchaseResult result)
    {
        // Closes this screen's own popup with an Ok result before the outcome popup appears. This
        // step is skipped when the screen is already inactive.
        if (gameObject.activeInHierarchy)
        {
            GetComponent<MenuUI_Popup>().Result = MenuUI_Popup.CloseReason.Ok;
            GetComponent<MenuUI_Popup>().Close();
        }

        if (result == Purchaser.PurchaseResult.Success)
        {
            if (product == "shipyardslot2")
            {
                // The count is only ever raised, so a slot 2 result while 3 slots are owned leaves
                // the count at 3.
                if (Player.Local.ShipyardSlots < 2)
                {
                    Player.Local.ShipyardSlots = 2;
                }
            }
            else if (product == "shipyardslot3")
            {
                if (Player.Local.ShipyardSlots < 3)
                {
                    Player.Local.ShipyardSlots = 3;
                }
            }

            Utilities.SyncParameter(Player.Local, "ShipyardSlots", Player.Local.ShipyardSlots);

            PurchaseSuccess.gameObject.SetActive(true);
        }
        else if (result == Purchaser.PurchaseResult.Error)
        {
            PurchaseFail.gameObject.SetActive(true);
        }
        else if (result == Purchaser.PurchaseResult.Violation)
        {
            Purchaser.Instance.PurchaseViolation.gameObject.SetActive(true);
        }

        // Cancel is re-enabled and the buttons refreshed for every result, including ones not
        // matched above.
        cancel.isEnabled = true;
        RefreshButtonAppearance();
    }
}
