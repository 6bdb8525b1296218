/*
 * Runs the shipyard screen that lists the local player's ship slots. Start wires each slot's
 * buttons and toggle to the click handlers. OnEnable shows the 3D ship display, hides the other
 * views and schedules RefreshUI for the end of the frame. RefreshUI puts each slot into one of
 * three states (occupied, empty but owned, or locked) based on Player.Local.Ships and
 * ShipyardSlots. The handlers then send the player to the purchase view, the slot purchase popup
 * or the configure view. Closing the slot popup triggers another delayed refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuUI_ShipSlots : MonoBehaviour
{
    /* Static instance properties */
    // none
    
    /* Instance inspector properties */
    public MenuUI_Popup PurchaseShipyardSlotPopup;
    public MenuUI_Ships3d Ships3d;
    public MenuUI_Play3d Play3d;
    
    public GameObject configureView;
    public MenuUI_PurchaseView purchaseShipView;
    public GameObject[] Slots;
    public Transform[] ViewportsTl;
    public Transform[] ViewportsBr;
    
    /* Static properties */
    // none

    /* Instance variables */
    // none
    
    /* Delegates, events */
    // none
    
    /* Constructors and singleton access */
    // none
    
    /* Wrappers to expose inspector properties */
    // none
    
    /* Unity lifecycle methods*/
    void Start() {
        
        // Child objects are found by exact name, so renaming them in the slot hierarchy makes
        // FindChild return null and the setup fails when the result is used.
        foreach (GameObject slot in Slots) {
            UIButton buyButton = slot.transform.FindChild("Button - Purchase Ship").GetComponent<UIButton>();
            UIButton slotButton = slot.transform.FindChild("Button - Purchase Slot").GetComponent<UIButton>();
            EventDelegate.Add(buyButton.onClick, OnPurchaseShipClick);
            EventDelegate.Add(slotButton.onClick, OnPurchaseSlotClick);
            // The slot itself is also a button, and its toggle reports selection changes. Each
            // shared handler works out which slot raised the event by comparing against the Slots
            // array.
            EventDelegate.Add(slot.GetComponent<UIButton>().onClick, OnShipSlotClick);
            EventDelegate.Add(Utilities.GetComponentInChildren<UIToggle>(slot).onChange, OnShipSelectionToggle);
        }
        
        PurchaseShipyardSlotPopup.OnPopupClosed += PurchaseShipyardSlotPopup_OnPopupClosed;
        
        // Guide 0 appears only for a player with no battles played whose first slot is empty.
        // OnEnable instead shows guide 3 once that first slot holds a ship.
        if (Player.Local.BattlesPlayed == 0 && Player.Local.Ships[0] == null) {
            MenuUI.Instance.Guides.ShowGuide(0);
        }
    }
    
    void PurchaseShipyardSlotPopup_OnPopupClosed() 
    {
        StartCoroutine("DelayedRefresh"); // the purchase closes the popup before it counts the new slot
    }

    void OnDisable() {
        // Leaving this screen also hides the 3D ships and closes any open guide.
        Ships3d.gameObject.SetActive(false);
        MenuUI.Instance.Guides.CloseGuide();
    }
    
    void OnEnable() {
        Ships3d.gameObject.SetActive(true);
        Play3d.gameObject.SetActive(false);
        configureView.SetActive(false);
        purchaseShipView.gameObject.SetActive(false);
        StartCoroutine("DelayedRefresh");
        
        
        if (Player.Local.BattlesPlayed == 0 && Player.Local.Ships[0] != null) {
            MenuUI.Instance.Guides.ShowGuide(3);
        }
    }
    
    IEnumerator DelayedRefresh() {
        yield return new WaitForEndOfFrame();
        RefreshUI();
    }

    /* Public methods */
    public void RefreshUI() {
        
        // Player.Local.Ships and Ships3d.Ships are indexed with every slot index, so both must
        // hold at least Slots.Length entries.
        for (int i=0; i<Slots.Length; i++) {
            Ship ship = Player.Local.Ships[i];
            
            ToggleExtender ext = Utilities.GetComponentInChildren<ToggleExtender>(Slots[i]);
            UILabel nameLabel      = Slots[i].transform.FindChild("Label - Ship Name").GetComponent<UILabel>();
            UIProgressBar progress = Utilities.GetComponentInChildren<UIProgressBar>(Slots[i]);
            UILabel progressLabel  = Utilities.GetComponentInChildren<UILabel>(progress.gameObject);
            UISprite slotIcon      = Slots[i].transform.FindChild("Icon - Slot State").GetComponent<UISprite>();
            UISprite battleIcon    = Slots[i].transform.FindChild("Icon - In Battle").GetComponent<UISprite>();
            UIButton buyButton     = Slots[i].transform.FindChild("Button - Purchase Ship").GetComponent<UIButton>();
            UIButton slotButton    = Slots[i].transform.FindChild("Button - Purchase Slot").GetComponent<UIButton>();
            
            // Toggles and Buttons
            
            if (ship != null) {
                // Visible
                buyButton.gameObject.SetActive(false);
                // Occupied slot: both purchase buttons are hidden, and the selection toggle and
                // weight progress bar are shown.
                slotButton.gameObject.SetActive(false);
                ext.gameObject.SetActive(true);
                progress.gameObject.SetActive(true);
                
                // State
                ext.toggle.value = (i == Player.Local.SelectedShipIndex);
                // Only the slot at SelectedShipIndex has its toggle on, and the info text follows
                // the toggle's value.
                ext.info.text = (ext.toggle.value) ? "Selected for Battle" : "Not Selected";
            } else if (i < Player.Local.ShipyardSlots) {
                // Visible
                buyButton.gameObject.SetActive(true);
                // Empty owned slot: only the ship purchase button is shown. Indices count from 0,
                // so with 3 shipyard slots, indices 0 to 2 are owned and 3 onward are locked.
                slotButton.gameObject.SetActive(false);
                ext.gameObject.SetActive(false);
                progress.gameObject.SetActive(false);
                
            } else {
                // Locked slot: only the slot purchase button is shown.
                buyButton.gameObject.SetActive(false);
                slotButton.gameObject.SetActive(true);
                ext.gameObject.SetActive(false);
                progress.gameObject.SetActive(false);
            }
            
            if (ship != null) {
                nameLabel.text = ship.Name;
                
                int nextClass = Utilities.NextWeight(ship.Weight);
                int weightStep = Utilities.WeightStep(ship.Weight);
                int weightBottom = Utilities.WeightBottom(ship.Weight);
                
                // Fraction of the way through the current weight class. For example, if
                // WeightBottom returned 100 and WeightStep returned 50, a weight of 125 would fill
                // the bar to 0.5.
                progress.value = (float) (ship.Weight - weightBottom) / (float) weightStep;
                
                // A next threshold above DreadnoughtWeight means there is no further class, so the
                // label reads "to Maximum" instead of naming a class.
                if (nextClass > Utilities.DreadnoughtWeight) {
                    progressLabel.text = ship.Weight + "/" + nextClass + " to Maximum";
                } else {
                    progressLabel.text = ship.Weight + "/" + nextClass + " to " + Utilities.WeightToClass(nextClass);
                }
            } else {
                // Empty slots are named by whether they are owned or locked, and their bar is
                // cleared.
                nameLabel.text = (i < Player.Local.ShipyardSlots) ? "Empty Slot" : "Unlock Slot";
                progressLabel.text = "-";
                progress.value = 0f;

            }
            
            // Each slot's 3D model is shown only while the slot holds a ship.
            Ships3d.Ships[i].SetActive(ship != null);
            slotIcon.gameObject.SetActive(ship == null);
            // activeInHierarchy also requires the slot itself to be active, so the sprite is
            // updated only for slots that are visible.
            if (slotIcon.gameObject.activeInHierarchy) {
                slotIcon.spriteName = (i < Player.Local.ShipyardSlots) ? "ship" : "lock";
            }
            
            battleIcon.gameObject.SetActive(ship != null && ship.IsInBattle);
            if (battleIcon.gameObject.activeInHierarchy) {
                // The scale is reset and running tweens are stopped first, so repeated refreshes
                // neither stack ping-pong tweens nor leave the icon frozen at a mid-tween size.
                battleIcon.transform.localScale = Vector3.one;
                iTween.Stop(battleIcon.gameObject);
                if (ship.WaitingForLocalPlayer) {
                    // While WaitingForLocalPlayer is set, the icon pulses between half size and
                    // full size and is tinted red.
                    iTween.ScaleFrom(battleIcon.gameObject, iTween.Hash(
                        "scale",new Vector3(0.5f,0.5f,0.5f),
                        "easetype",iTween.EaseType.easeInOutSine,
                        "looptype",iTween.LoopType.pingPong)
                    );
                    battleIcon.GetComponent<UISprite>().color = new Color(1f,0.3f, 0.3f,0.85f);
                } else {
                    // Other battles get a steady orange icon.
                    battleIcon.GetComponent<UISprite>().color = new Color(1f,0.7f, 0.2f,0.85f);
                }
            }
        }
    }
    
    /* Private Methods */
    // none
    
    /* Coroutines */

    /* Static methods */
    // none
    
    /* Event handling */
    public void OnShipSlotClick() {
        for (int i=0; i<Slots.Length; i++) {
            // UIButton.current is the button that raised this click, so it identifies the clicked
            // slot.
            if (UIButton.current.gameObject == Slots[i]) {
                // An empty owned slot opens the purchase view for that index, and a locked slot
                // opens the popup. Both paths return, so the configure view never opens for an
                // empty slot.
                if (Player.Local.Ships[i] == null) {
                    if (i < Player.Local.ShipyardSlots) {
                        purchaseShipView.SlotIndex = i;  
                        gameObject.SetActive(false);
                        purchaseShipView.gameObject.SetActive(true);
                    } else {
                        PurchaseShipyardSlotPopup.gameObject.SetActive(true);
                    }
                    return;
                } else {
                    // For an occupied slot, its toggle is turned on, the index is stored as the
                    // selection and the menu is notified.
                    ToggleExtender tooggle = Utilities.GetComponentInChildren<ToggleExtender>(Slots[i]);
                    tooggle.toggle.value = true;
                    Player.Local.SelectedShipIndex = i;
                    MenuUI.Instance.NotifyShipChange();
                }
            }
        }
        
        // Reached after an occupied slot is selected, and swaps this screen for the configure
        // view.
        gameObject.SetActive(false);
        configureView.gameObject.SetActive(true);
    }
    
    public void OnShipSelectionToggle() {
        for (int i=0; i<Slots.Length; i++) {
            // onChange fires when a toggle turns on and when it turns off. Requiring value to be
            // true means only the newly selected toggle writes SelectedShipIndex.
            if (UIToggle.current.gameObject == Utilities.GetComponentInChildren<UIToggle>(Slots[i]).gameObject && UIToggle.current.value) {
                Player.Local.SelectedShipIndex = i;
                MenuUI.Instance.NotifyShipChange();
            }
        }
    }
    
    public void OnPurchaseShipClick() {
        for (int i=0; i<Slots.Length; i++) {
            // Matches the clicked button against each slot's purchase button, found by name, and
            // stops at the first match.
            if (UIButton.current.gameObject == Slots[i].transform.FindChild("Button - Purchase Ship").gameObject) {
                purchaseShipView.SlotIndex = i;
                gameObject.SetActive(false);
                purchaseShipView.gameObject.SetActive(true);
                break;
            }
        }
    }
    
    public void OnPurchaseSlotClick() {
        // The same popup serves every locked slot and receives no index. The new slot count is
        // picked up by the delayed refresh that runs after the popup closes.
        PurchaseShipyardSlotPopup.gameObject.SetActive(true);
    }
}
